// Stands in for the video transcoder library's entry point and listener; the work is handed on to
// the ffmpeg and ffprobe programs, run in the background.
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Com.Otaliastudios.Transcoder.Strategy;

namespace Com.Otaliastudios.Transcoder
{
    /// <summary>
    /// Builder collects one source path, the optional video and audio strategies and a listener,
    /// and Transcode runs an FfmpegRun on a pool task. The run checks that the file exists, asks
    /// ffprobe for the display size and duration, builds an ffmpeg command from the strategies, and
    /// turns ffmpeg's out_time_us lines into rising progress. It keeps the last twenty error lines,
    /// then tells the listener whether the run completed or failed.
    /// </summary>
    public interface ITranscoderListener
    {
        /// <summary>
        /// This stub never calls OnTranscodeCanceled and has no way to cancel a job, unlike the
        /// library, whose transcode can be cancelled and then reports through this method.
        /// </summary>
        void OnTranscodeCanceled();
        void OnTranscodeCompleted(int successCode);
        void OnTranscodeFailed(Java.Lang.Throwable exception);
        void OnTranscodeProgress(double progress);
    }

    public static class Transcoder
    {
        /// <summary>Result code passed to OnTranscodeCompleted when the output was written.</summary>
        public const int SuccessTranscoded = 0;

        public static TranscoderOptions.Builder Into(string outPath) => new(outPath);
    }

    /// <summary>A running transcode; Completion ends after the listener has been told the outcome.</summary>
    public sealed class TranscodeJob
    {
        internal TranscodeJob(Task completion) { Completion = completion; }
        public Task Completion { get; }
    }

    public sealed class TranscoderOptions
    {
        public sealed class Builder
        {
            readonly string outPath;
            string source;
            DefaultVideoStrategy video;
            DefaultAudioStrategy audio;
            ITranscoderListener listener;

            internal Builder(string outPath)
            {
                this.outPath = string.IsNullOrEmpty(outPath) ? throw new ArgumentException("An output path is needed", nameof(outPath)) : outPath;
            }

            public Builder AddDataSource(string path)
            {
                // A second data source throws here, unlike the library, which accepts several
                // sources and joins them one after another.
                if (source != null) throw new InvalidOperationException("Only one data source is supported");
                source = path ?? throw new ArgumentNullException(nameof(path));
                return this;
            }

            public Builder SetVideoTrackStrategy(DefaultVideoStrategy strategy) { video = strategy; return this; }
            public Builder SetAudioTrackStrategy(DefaultAudioStrategy strategy) { audio = strategy; return this; }
            public Builder SetListener(ITranscoderListener value) { listener = value; return this; }

            /// <summary>Starts the transcode in the background; the listener hears progress and the outcome.</summary>
            public TranscodeJob Transcode()
            {
                if (source == null) throw new InvalidOperationException("No data source was added");
                var run = new FfmpegRun(source, outPath, video, audio, listener);
                // One pool task from start to end, so the phone counts the whole transcode as work.
                return new TranscodeJob(Task.Run(() => run.Run().GetAwaiter().GetResult()));
            }
        }
    }

    sealed class FfmpegRun
    {
        const int StderrLines = 20;

        readonly string source, outPath;
        readonly DefaultVideoStrategy video;
        readonly DefaultAudioStrategy audio;
        readonly ITranscoderListener listener;
        readonly Queue<string> stderrTail = new();
        double lastProgress = -1;

        public FfmpegRun(string source, string outPath, DefaultVideoStrategy video, DefaultAudioStrategy audio, ITranscoderListener listener)
        {
            this.source = source;
            this.outPath = outPath;
            this.video = video;
            this.audio = audio;
            this.listener = listener;
        }

        public async Task Run()
        {
            int exitCode;
            try
            {
                if (!File.Exists(source)) throw new FileNotFoundException("No such data source", source);
                var probe = await Probe();
                exitCode = await Encode(probe);
            }
            catch (Exception ex)
            {
                listener?.OnTranscodeFailed(new Java.Lang.Throwable(ex.Message, ex));
                return;
            }

            if (exitCode == 0)
            {
                if (lastProgress < 1) listener?.OnTranscodeProgress(1);
                // This stub reports SuccessTranscoded for every zero exit, unlike the library,
                // which can also report a separate result code when no transcoding was needed.
                listener?.OnTranscodeCompleted(Transcoder.SuccessTranscoded);
            }
            else
            {
                string tail;
                lock (stderrTail) tail = string.Join("\n", stderrTail);
                listener?.OnTranscodeFailed(new Java.Lang.Throwable($"ffmpeg exited with code {exitCode}: {tail}"));
            }
        }

        record ProbeResult(int Width, int Height, bool HasVideo, double DurationSeconds);

        /// <summary>Display size (rotation applied) of the first video stream and the duration.</summary>
        async Task<ProbeResult> Probe()
        {
            var psi = Start("ffprobe", "-v", "error", "-print_format", "json", "-show_format", "-show_streams", source);
            using var process = Process.Start(psi);
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
                throw new InvalidDataException($"ffprobe could not read the data source: {(await stderr).Trim()}");

            using var json = JsonDocument.Parse(await stdout);
            var root = json.RootElement;
            double duration = 0;
            if (root.TryGetProperty("format", out var format) && format.TryGetProperty("duration", out var d))
                double.TryParse(d.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out duration);

            if (root.TryGetProperty("streams", out var streams))
            {
                foreach (var stream in streams.EnumerateArray())
                {
                    if (stream.GetProperty("codec_type").GetString() != "video") continue;
                    int width = stream.GetProperty("width").GetInt32(), height = stream.GetProperty("height").GetInt32();
                    if (Math.Abs(Rotation(stream)) % 180 == 90) (width, height) = (height, width);
                    return new ProbeResult(width, height, true, duration);
                }
            }
            return new ProbeResult(0, 0, false, duration);
        }

        static int Rotation(JsonElement stream)
        {
            if (stream.TryGetProperty("side_data_list", out var sideData))
            {
                foreach (var item in sideData.EnumerateArray())
                    if (item.TryGetProperty("rotation", out var r) && r.ValueKind == JsonValueKind.Number) return (int)r.GetDouble();
            }
            if (stream.TryGetProperty("tags", out var tags) && tags.TryGetProperty("rotate", out var rotate)
                && int.TryParse(rotate.GetString(), out var degrees)) return degrees;
            return 0;
        }

        async Task<int> Encode(ProbeResult probe)
        {
            var args = new List<string> { "-hide_banner", "-nostdin", "-y", "-i", source, "-map", "0:v:0?", "-map", "0:a:0?" };
            if (probe.HasVideo)
            {
                args.AddRange(["-c:v", "libx264", "-preset", "veryfast", "-pix_fmt", "yuv420p"]);
                if (video != null)
                {
                    var (width, height) = video.OutputSize(probe.Width, probe.Height);
                    args.AddRange(["-vf", $"scale={width}:{height}"]);
                    if (video.FrameRate > 0) args.AddRange(["-r", video.FrameRate.ToString(CultureInfo.InvariantCulture)]);
                    if (video.BitRate > 0) args.AddRange(["-b:v", video.BitRate.ToString(CultureInfo.InvariantCulture)]);
                    if (video.KeyFrameInterval > 0)
                        args.AddRange(["-force_key_frames", $"expr:gte(t,n_forced*{video.KeyFrameInterval.ToString(CultureInfo.InvariantCulture)})"]);
                }
                else
                {
                    args.AddRange(["-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2"]);
                }
            }
            args.AddRange(["-c:a", "aac"]);
            if (audio != null)
            {
                if (audio.SampleRate > 0) args.AddRange(["-ar", audio.SampleRate.ToString(CultureInfo.InvariantCulture)]);
                if (audio.BitRate > 0) args.AddRange(["-b:a", audio.BitRate.ToString(CultureInfo.InvariantCulture)]);
            }
            args.AddRange(["-movflags", "+faststart", "-f", "mp4", "-progress", "pipe:1", "-nostats", outPath]);

            using var process = Process.Start(Start("ffmpeg", args.ToArray()));
            var errors = Task.Run(async () =>
            {
                string line;
                while ((line = await process.StandardError.ReadLineAsync()) != null)
                {
                    lock (stderrTail)
                    {
                        stderrTail.Enqueue(line);
                        if (stderrTail.Count > StderrLines) stderrTail.Dequeue();
                    }
                }
            });

            try
            {
                await ReadProgress(process, probe.DurationSeconds);
            }
            finally
            {
                // A listener that throws must not leave ffmpeg running.
                if (!process.HasExited) process.Kill();
            }
            await errors;
            await process.WaitForExitAsync();
            return process.ExitCode;
        }

        async Task ReadProgress(Process process, double durationSeconds)
        {
            string progressLine;
            while ((progressLine = await process.StandardOutput.ReadLineAsync()) != null)
            {
                // -progress writes key=value lines; out_time_us is the encoded position in microseconds.
                if (durationSeconds > 0 && progressLine.StartsWith("out_time_us=", StringComparison.Ordinal)
                    && long.TryParse(progressLine.AsSpan("out_time_us=".Length), out var micros) && micros >= 0)
                {
                    double progress = Math.Clamp(micros / (durationSeconds * 1_000_000), 0, 1);
                    if (progress > lastProgress)
                    {
                        lastProgress = progress;
                        listener?.OnTranscodeProgress(progress);
                    }
                }
            }
        }

        static ProcessStartInfo Start(string program, params string[] args)
        {
            var psi = new ProcessStartInfo(program)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = false,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            foreach (var arg in args) psi.ArgumentList.Add(arg);
            return psi;
        }
    }
}
