namespace AttendMobile.PlatformUtils
{
    /// <summary>
    /// Shrinks a video to an mp4 stream, reporting progress as a percentage.
    /// </summary>
    public interface IVideoTranscoder
    {
        Task<Stream> TranscodeVideoAsync(string sourceVideoPath, Action<double> videoProgress);
    }
}
