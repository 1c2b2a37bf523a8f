// Stands in for the video transcoder library's track strategies and resizers (what size, bit rate,
// frame rate and key-frame spacing the output gets).
using Com.Otaliastudios.Transcoder.Strategy.Size;

namespace Com.Otaliastudios.Transcoder.Strategy
{
    public sealed class DefaultVideoStrategy
    {
        DefaultVideoStrategy(IReadOnlyList<IResizer> resizers, long bitRate, int frameRate, float keyFrameInterval)
        {
            Resizers = resizers;
            BitRate = bitRate;
            FrameRate = frameRate;
            KeyFrameInterval = keyFrameInterval;
        }

        public IReadOnlyList<IResizer> Resizers { get; }
        /// <summary>Video bit rate in bit/s; 0 leaves it to the encoder.</summary>
        public long BitRate { get; }
        /// <summary>Output frames per second; 0 keeps the source's.</summary>
        public int FrameRate { get; }
        /// <summary>Seconds between key frames; 0 leaves it to the encoder.</summary>
        public float KeyFrameInterval { get; }

        /// <summary>Applies the resizers in order to a (display) size; the result has even sides.</summary>
        public (int Width, int Height) OutputSize(int width, int height)
        {
            foreach (var resizer in Resizers) (width, height) = resizer.GetOutputSize(width, height);
            return (Math.Max(2, width / 2 * 2), Math.Max(2, height / 2 * 2));
        }

        public sealed class Builder
        {
            readonly List<IResizer> resizers = new();
            long bitRate;
            int frameRate;
            float keyFrameInterval;

            public Builder AddResizer(IResizer resizer)
            {
                resizers.Add(resizer ?? throw new ArgumentNullException(nameof(resizer)));
                return this;
            }

            public Builder BitRate(long bitsPerSecond) { bitRate = bitsPerSecond; return this; }
            public Builder FrameRate(int fps) { frameRate = fps; return this; }
            public Builder KeyFrameInterval(float seconds) { keyFrameInterval = seconds; return this; }
            public DefaultVideoStrategy Build() => new(resizers.ToList(), bitRate, frameRate, keyFrameInterval);
        }
    }

    public sealed class DefaultAudioStrategy
    {
        DefaultAudioStrategy(int sampleRate, long bitRate)
        {
            SampleRate = sampleRate;
            BitRate = bitRate;
        }

        /// <summary>Output sample rate in Hz; 0 keeps the source's.</summary>
        public int SampleRate { get; }
        /// <summary>Audio bit rate in bit/s; 0 leaves it to the encoder.</summary>
        public long BitRate { get; }

        public sealed class Builder
        {
            int sampleRate;
            long bitRate;

            public Builder SampleRate(int hz) { sampleRate = hz; return this; }
            public Builder BitRate(long bitsPerSecond) { bitRate = bitsPerSecond; return this; }
            public DefaultAudioStrategy Build() => new(sampleRate, bitRate);
        }
    }
}

namespace Com.Otaliastudios.Transcoder.Strategy.Size
{
    public interface IResizer
    {
        (int Width, int Height) GetOutputSize(int width, int height);
    }

    /// <summary>Shrinks (never enlarges), keeping the aspect, so the shorter side is at most
    /// atMostMinor and the longer at most atMostMajor.</summary>
    public sealed class AtMostResizer : IResizer
    {
        readonly int atMostMinor, atMostMajor;

        public AtMostResizer(int atMostMinor, int atMostMajor)
        {
            if (atMostMinor <= 0 || atMostMajor <= 0) throw new ArgumentOutOfRangeException(nameof(atMostMinor));
            this.atMostMinor = Math.Min(atMostMinor, atMostMajor);
            this.atMostMajor = Math.Max(atMostMinor, atMostMajor);
        }

        public (int Width, int Height) GetOutputSize(int width, int height)
        {
            double minor = Math.Min(width, height), major = Math.Max(width, height);
            double scale = Math.Min(1.0, Math.Min(atMostMinor / minor, atMostMajor / major));
            return ((int)Math.Round(width * scale), (int)Math.Round(height * scale));
        }
    }

    /// <summary>An exact size given as (minor, major): the shorter side of the input gets the
    /// smaller of the two.</summary>
    public sealed class ExactResizer : IResizer
    {
        readonly int minor, major;

        public ExactResizer(int first, int second)
        {
            if (first <= 0 || second <= 0) throw new ArgumentOutOfRangeException(nameof(first));
            minor = Math.Min(first, second);
            major = Math.Max(first, second);
        }

        public (int Width, int Height) GetOutputSize(int width, int height) =>
            width <= height ? (minor, major) : (major, minor);
    }
}
