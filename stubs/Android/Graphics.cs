// Stands in for Android.Graphics bitmaps: decode, scale, rotate by a matrix and JPEG-encode,
// all handed on to SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels) { this.pixels = pixels; }

        internal SKBitmap Pixels => pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;
        public bool IsRecycled => pixels == null;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            ArgumentNullException.ThrowIfNull(src);
            if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
            var info = new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType);
            var scaled = src.Pixels.Resize(info, Sampling(filter))
                ?? throw new InvalidOperationException("Scaling failed");
            return new Bitmap(scaled);
        }

        /// <summary>
        /// The (x, y, width, height) part of the source drawn through the matrix; the result is the
        /// bounding box of the transformed part.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            ArgumentNullException.ThrowIfNull(source);
            var src = source.Pixels;
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > src.Width || y + height > src.Height)
                throw new ArgumentException("The rectangle must lie within the source bitmap");

            var transform = m?.Value ?? SKMatrix.Identity;
            var bounds = transform.MapRect(SKRect.Create(width, height));
            int outWidth = Math.Max(1, (int)Math.Round(bounds.Width));
            int outHeight = Math.Max(1, (int)Math.Round(bounds.Height));

            var result = new SKBitmap(new SKImageInfo(outWidth, outHeight, src.ColorType, src.AlphaType));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(src))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(in transform);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), Sampling(filter));
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            var encoded = format switch
            {
                CompressFormat.Png => SKEncodedImageFormat.Png,
                CompressFormat.Webp => SKEncodedImageFormat.Webp,
                _ => SKEncodedImageFormat.Jpeg,
            };
            // The stub clamps quality into 0..100, unlike Android, which throws
            // IllegalArgumentException for a quality outside that range.
            using var data = Pixels.Encode(encoded, Math.Clamp(quality, 0, 100));
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        protected override void Dispose(bool disposing) => Recycle();

        static SKSamplingOptions Sampling(bool filter) =>
            filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object { }

        /// <summary>Decodes an encoded image (no EXIF rotation applied); null when it can't be decoded.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            ArgumentNullException.ThrowIfNull(data);
            // The opts argument is ignored in this stub, unlike Android, which honors decode
            // options such as inSampleSize.
            using var encoded = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length));
            using var codec = SKCodec.Create(encoded);
            if (codec == null) return null;
            var decoded = SKBitmap.Decode(codec);
            return decoded == null ? null : new Bitmap(decoded);
        }
    }

    /// <summary>A 2-D transform; Pre* calls apply the new step before the existing ones.</summary>
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool PreRotate(float degrees)
        {
            Value = SKMatrix.Concat(Value, SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }
}
