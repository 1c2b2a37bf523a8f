/*
 * Transcodes a source video into a temporary MP4 with the Otaliastudios Transcoder library and
 * returns the result as an in-memory stream. Along the way it reports progress and deletes the
 * temporary file. A private listener session bridges the library's callbacks to async code. A
 * one-permit SemaphoreSlim is taken before transcoding starts and released by whichever callback
 * ends the job. A stored error is rethrown after that release, so failures and cancellations
 * surface as exceptions from TranscodeVideoAsync.
 */
using System.IO;
using Java.Lang;
using Exception = System.Exception;
using Math = System.Math;
using Com.Otaliastudios.Transcoder;
using Com.Otaliastudios.Transcoder.Strategy;
using Com.Otaliastudios.Transcoder.Strategy.Size;
using Thread = System.Threading.Thread;

namespace AttendMobile.PlatformUtils
{
    public class VideoTranscoder : IVideoTranscoder
    {
        public async Task<Stream> TranscodeVideoAsync(string sourceVideoPath, Action<double> videoProgress)
        {
            var transcodeSession = new TranscodeSession(sourceVideoPath);
            // GetRandomFileName returns a name like "abcd1234.xyz". Splitting on '.' keeps the
            // base, and the extension is replaced with .mp4.
            var outputFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName().Split('.')[0] + ".mp4");
            transcodeSession.OutputPath = outputFilePath;
            transcodeSession.videoProgress = videoProgress;

            // Returns only after a completion, failure or cancel callback. A failure is thrown
            // here, before the temporary file is read.
            await transcodeSession.ExportTaskAsync();

            // The whole MP4 is buffered in memory so that the temporary file can be deleted before
            // the stream is returned.
            var output = new MemoryStream();
            using (Stream source = File.OpenRead(outputFilePath))
            {
                await source.CopyToAsync(output);
            }

            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }

            // Rewinds the stream so callers read from the first byte.
            output.Seek(0, SeekOrigin.Begin);
            return output;
        }


        /// <summary>
        /// Derives from Java.Lang.Object so that it can be handed to the Java library as its
        /// ITranscoderListener.
        /// </summary>
        class TranscodeSession : Java.Lang.Object, ITranscoderListener
        {
            string _assetPath;
            /// <summary>
            /// Starts with one permit. ExportTaskAsync takes it and then waits for a second one,
            /// which only a callback supplies.
            /// </summary>
            SemaphoreSlim _semaphore;
            Exception _error;
            public Action<double> videoProgress;

            public string OutputPath { get; set; }

            public TranscodeSession(string assetPath)
            {
                _assetPath = assetPath;
                _semaphore = new SemaphoreSlim(1);
            }

            public async Task ExportTaskAsync()
            {
                // Limits video with AtMostResizer(720, 720), a bitrate of 4096 * 1000 = 4,096,000
                // bits per second, 30 frames per second and a key frame interval of 3.
                var videoStrategy = new DefaultVideoStrategy.Builder()
                    .AddResizer(new AtMostResizer(720, 720))
                    .BitRate(4096 * 1000)
                    .FrameRate(30)
                    .KeyFrameInterval(3f)
                    .Build();
                var exactVideoStrategy = new DefaultVideoStrategy.Builder()
                    .AddResizer(new ExactResizer(720, 1280))
                    .BitRate(4096 * 1000)
                    .FrameRate(40)
                    .KeyFrameInterval(3f)
                    .Build();
                // Audio is set to 44,100 Hz at 96 * 1000 = 96,000 bits per second.
                var audioStrategy = new DefaultAudioStrategy.Builder()
                    .SampleRate(44100)
                    .BitRate(96 * 1000)
                    .Build();

                // Consumes the initial permit, so the wait after Transcode has nothing to acquire
                // until a callback releases one.
                await _semaphore.WaitAsync();

                // Transcode starts the job and returns straight away. Results arrive through this
                // object's listener callbacks.
                Transcoder.Into(OutputPath)
                          .AddDataSource(_assetPath)
                          .SetVideoTrackStrategy(videoStrategy)
                          .SetAudioTrackStrategy(audioStrategy)
                          .SetListener(this)
                          .Transcode();
                // Completed, failed and canceled all release the permit, so this returns in every
                // case; a failure or cancel is then thrown to the caller.
                await _semaphore.WaitAsync();
                if (_error != null) throw _error;
            }

            public void OnTranscodeCanceled()
            {
                // Cancellation is stored as an exception so that it is rethrown exactly like a
                // failure.
                _error = new OperationCanceledException("The transcode was canceled");
                _semaphore.Release();
            }

            public void OnTranscodeCompleted(int successCode)
            {
                _semaphore.Release();
            }

            public void OnTranscodeFailed(Throwable exception)
            {
                // In the Android binding, Java Throwable derives from System.Exception, so it can
                // be stored and rethrown as it is.
                _error = exception;
                _semaphore.Release();
            }

            public void OnTranscodeProgress(double progress)
            {
                // The library reports a fraction from 0 to 1, so 0.42 becomes 42. videoProgress is
                // invoked without a null check.
                videoProgress(progress * 100);
            }
        }
    }
}
