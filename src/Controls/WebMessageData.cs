/*
 * Pairs a method name string with an untyped payload object.
 */
using System.Text.Json;

namespace AttendMobile.Controls
{
    public class WebMessageData
    {
        public string Method { get; set; }
        public object Data { get; set; }
    }
}
