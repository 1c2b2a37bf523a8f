/*
 * Static logging and error entry points, each taking a message and optionally an area label.
 */
namespace AttendMobile
{
    public static class AbConsole
    {
		public static void Log(string area, string message)
		{
		}

		public static void Log(string message)
		{
		}

		public static void Error(string message)
		{
		}

		public static void Error(string area, string message)
		{
		}
	}
}
