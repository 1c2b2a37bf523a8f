// Stands in for Android.Media: audio attributes for a notification channel's sound, and EXIF
// orientation reading (done with SkiaSharp's codec).
using SkiaSharp;

namespace Android.Media
{
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public enum AudioUsageKind { Unknown = 0, Media = 1, Alarm = 4, Notification = 5 }

    public class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes(AudioContentType contentType, AudioUsageKind usage)
        {
            ContentType = contentType;
            Usage = usage;
        }

        public AudioContentType ContentType { get; }
        public AudioUsageKind Usage { get; }

        public class Builder : Java.Lang.Object
        {
            AudioContentType contentType;
            AudioUsageKind usage;

            public Builder SetContentType(AudioContentType value) { contentType = value; return this; }
            public Builder SetUsage(AudioUsageKind value) { usage = value; return this; }
            public AudioAttributes Build() => new(contentType, usage);
        }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly string orientation;

        /// <summary>Reads the image's EXIF orientation; throws when the file cannot be read.</summary>
        public ExifInterface(string filename)
        {
            ArgumentNullException.ThrowIfNull(filename);
            if (!File.Exists(filename)) throw new FileNotFoundException("No such file", filename);
            using var stream = File.OpenRead(filename);
            using var codec = SKCodec.Create(stream);
            // SKEncodedOrigin's values are the EXIF orientation codes 1..8.
            if (codec != null) orientation = ((int)codec.EncodedOrigin).ToString();
        }

        /// <summary>The tag's value as text, or null when the tag is absent or not read.</summary>
        public string GetAttribute(string tag) => tag == TagOrientation ? orientation : null;
    }
}
