// The phone's side of MAUI Essentials, which has no implementation on plain net10.0: preferences
// in a JSON file, the app's folders under DEVICE_DATA, a network that is always there, the app's
// build, an Android device, the media picker (files handed in with :pick) and the launcher.
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Device;

class FilePreferences : IPreferences
{
    readonly string _file;
    readonly Dictionary<string, string> _values;

    public FilePreferences(string file)
    {
        _file = file;
        _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
    }

    static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

    void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(_values));

    public bool ContainsKey(string key, string sharedName = null) { lock (_values) return _values.ContainsKey(Key(key, sharedName)); }

    public void Remove(string key, string sharedName = null) { lock (_values) { _values.Remove(Key(key, sharedName)); Save(); } }

    public void Clear(string sharedName = null)
    {
        lock (_values)
        {
            foreach (var k in _values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                _values.Remove(k);
            Save();
        }
    }

    /// <summary>
    /// Any type JSON can serialize is stored here, and a null value is stored as JSON null instead
    /// of removing the key; MAUI supports only a fixed set of types and removes the key on null.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (_values) { _values[Key(key, sharedName)] = JsonSerializer.Serialize(value); Save(); }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        lock (_values)
            return _values.TryGetValue(Key(key, sharedName), out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
    }
}

class DeviceFileSystem : IFileSystem
{
    public DeviceFileSystem(string root)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
    }

    public string AppDataDirectory { get; }
    public string CacheDirectory { get; }
    /// <summary>
    /// Package files come from the program's base directory here, not from the app package's assets
    /// as on Android.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

class DeviceConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    /// <summary>
    /// Handlers are dropped, so unlike MAUI this never reports a change of connectivity.
    /// </summary>
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
}

class DeviceAppInfo : IAppInfo
{
    public DeviceAppInfo(string build) { BuildString = build; }
    public string PackageName => "attendmobile.app";
    public string Name => "AttendMobile";
    public string VersionString => "5.0.1";
    public Version Version => new(5, 0, 1);
    public string BuildString { get; }
    /// <summary>
    /// Does nothing here; MAUI opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

class DeviceDeviceInfo : IDeviceInfo
{
    public string Model => "Stand-in";
    public string Manufacturer => "Stand-in";
    public string Name => "phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>Hands back the file named by the last :pick, once; with none, the pick is cancelled.</summary>
class DeviceMediaPicker : IMediaPicker
{
    public string NextPick;

    FileResult Take()
    {
        var file = NextPick;
        NextPick = null;
        return file == null ? null : PickedFile.Of(Path.GetFullPath(file));
    }

    public bool IsCaptureSupported => false;
    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());
    /// <summary>
    /// A pick yields at most one file here, whereas MAUI lets the user choose several.
    /// </summary>
    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(Take() is { } f ? new List<FileResult> { f } : new List<FileResult>());
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => PickPhotosAsync(options);
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
}

/// <summary>
/// A picked file the app can read: Essentials has no reading of a file off a device, so a subclass
/// made at run time gives its internal PlatformOpenReadAsync.
/// </summary>
public static class PickedFile
{
    static readonly Type Made = Make();
    public static FileResult Of(string path) => (FileResult)Activator.CreateInstance(Made, path);
    public static Task<Stream> Open(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

    static Type Make()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PickedFiles"), AssemblyBuilderAccess.Run);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }), new object[] { typeof(FileBase).Assembly.GetName().Name }));
        var type = assembly.DefineDynamicModule("PickedFiles").DefineType("PickedFile", TypeAttributes.Public, typeof(FileResult));
        var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) }).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor(new[] { typeof(string) })); il.Emit(OpCodes.Ret);
        var baseOpen = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        var open = type.DefineMethod(baseOpen.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = open.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Call, typeof(PickedFile).GetMethod(nameof(Open))); il.Emit(OpCodes.Ret);
        type.DefineMethodOverride(open, baseOpen);
        return type.CreateType();
    }
}

class DeviceLauncher : ILauncher
{
    readonly Action<string> _out;
    public DeviceLauncher(Action<string> output) { _out = output; }
    /// <summary>
    /// Every URI counts as openable, and opening only writes an OPEN line to the output; MAUI asks
    /// the platform and starts another app.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { _out("OPEN " + uri); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { _out("OPEN " + request.File.FullPath); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

static class Essentials
{
    /// <summary>Installs each stand-in through the class's own internal setter.</summary>
    public static void Install(Type holder, string setter, object implementation) =>
        holder.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
}
