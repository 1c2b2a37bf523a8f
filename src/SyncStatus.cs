namespace AttendMobile
{
    /// <summary>
    /// Sync state a page gives a record it creates; the values are those of Constants.SYNC_*.
    /// </summary>
    public static class SyncStatus
    {
        public const int New = Constants.SYNC_DIRTY;
    }
}
