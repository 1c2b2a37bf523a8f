/*
 * Reward is a plain shape with no SQLite attributes. It names a reinforcer with its usage type and
 * reminder text, whether it was got, optional routine and activity ids with their names, and
 * civalue and cirvalue.
 */
using System;
using Microsoft.Maui.Devices.Sensors;
using System.Diagnostics.Contracts;
using SQLite;

namespace AttendMobile.Models;

public class Reward
{
    public string reinforcer { get; set; }
    public int usageType { get; set; }
    public string reminderText { get; set; }
    public bool got {  get; set; }
    public Guid? activityId { get; set; }
    public Guid? routineId { get; set; }
    public string activity { get; set; }
    public string routine { get; set; }
    public int? civalue { get; set; }
    public decimal cirvalue { get; set; }
}
