using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using System.Linq;

namespace AttendMobile;

public class NotificationPermission : Permissions.BasePlatformPermission
{
#if ANDROID
  /// <summary>
  /// POST_NOTIFICATIONS is a runtime permission, so it must be asked for while the app runs.
  /// </summary>
  public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
    new List<(string androidPermission, bool isRuntime)>
    {
      ("android.permission.POST_NOTIFICATIONS", true)
    }.ToArray();
#else
  /// <summary>
  /// Off Android, showing notifications needs no runtime permission.
  /// </summary>
  public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

  public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
#endif
}
