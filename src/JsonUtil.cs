/*
 * Escapes a string for embedding inside a single-quoted literal.
 */
namespace AttendMobile
{
	public static class JsonUtil
	{
		public static string SafeJson(string jsonString)
		{
			// Backslashes are doubled first, so the backslash added before each quote is not
			// doubled again.
			return jsonString.Replace(@"\", @"\\").Replace(@"'", @"\'");
		}
	}
}
