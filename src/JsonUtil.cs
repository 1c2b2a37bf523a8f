namespace AttendMobile
{
	public static class JsonUtil
	{
		/// <summary>
		/// Escapes backslashes before quotes, so the backslashes added for quotes are not doubled
		/// again.
		/// </summary>
		public static string SafeJson(this string jsonString)
		{
			return jsonString.Replace(@"\", @"\\").Replace(@"'", @"\'");
		}
	}
}
