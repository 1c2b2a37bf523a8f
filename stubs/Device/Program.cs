// The phone stand-in's start: SERVER_URL points the app at the backend, DEVICE_DATA holds the
// phone's files (default ./device-data), PUSH a tapped notification that starts the app cold.
// Reads the console contract's commands from standard input.
using Device;

var data = Environment.GetEnvironmentVariable("DEVICE_DATA") ?? "device-data";
var phone = Phone.Start(Path.GetFullPath(data), Console.WriteLine, push: Environment.GetEnvironmentVariable("PUSH"));
string line;
while ((line = Console.ReadLine()) != null && phone.Command(line)) { }

namespace System.Runtime.CompilerServices
{
    /// <summary>Read by the runtime: lets the made subclass above override an internal member.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    class IgnoresAccessChecksToAttribute : Attribute { public IgnoresAccessChecksToAttribute(string assemblyName) { } }
}
