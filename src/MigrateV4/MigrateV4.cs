namespace AttendMobile.MigrateV4
{
    /// <summary>
    /// Carries the user signed in on a build below 558 over to this one. The older build kept the
    /// user in the same preferences; its sync marker is moved back so the next sync brings the
    /// user's data again in the current form.
    /// </summary>
    public class MigrateV4
    {
        /// <summary>
        /// Returns false when the older build had no signed-in user, so the caller offers a new
        /// start.
        /// </summary>
        public Task<bool> MigrateAppUser()
        {
            if (AppState.UserId == 0 || AppState.UserEmail == "")
            {
                return Task.FromResult(false);
            }
            AppState.LastSynced = DateTime.MinValue;
            return Task.FromResult(true);
        }
    }
}
