/*
 * Carries download progress and download results; only DownloadBytesProgress computes anything,
 * deriving a completion fraction and a finished flag from its two byte counts.
 */
namespace AttendMobile.Downloader
{
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
        {
            Filename = fileName;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public int TotalBytes { get; private set; }
        public int BytesReceived { get; private set; }
        /// <summary>
        /// A 0-to-1 fraction, not a percentage: 512 of 2048 bytes gives 0.25. A zero total yields
        /// NaN or infinity from float division.
        /// </summary>
        public float PercentComplete => ((float)BytesReceived / (float)TotalBytes);
        public string Filename { get; private set; }
        /// <summary>
        /// True only when the two counts are exactly equal.
        /// </summary>
        public bool IsFinished => BytesReceived == TotalBytes;
    }

    public class ExtractRes
    {
        public int mobileUiVer { get; set; }
        public string brandingTintColor { get; set; }
    }

    public class DownloadRes
    {
        public int receivedBytes { get; set; }
        public int totalBytes { get; set; }
        public bool success { get; set; }
        public int mobileUiVer { get; set; }
        public string brandingTintColor { get; set; }
    }
}
