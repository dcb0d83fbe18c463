// Stand-in for Android.Graphics: Color, and Bitmap/BitmapFactory decoding, scaling and writing
// images through SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Image;

        internal Bitmap(SKBitmap image)
        {
            Image = image;
        }

        public int Width => Image.Width;
        public int Height => Image.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Image.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        public void Recycle()
        {
            Image.Dispose();
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKData data = Image.Encode(format.Format, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>
        /// Only Jpeg and Png exist in this stub, unlike Android, whose CompressFormat also has
        /// Webp.
        /// </summary>
        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            internal readonly SKEncodedImageFormat Format;

            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            SKBitmap image = SKBitmap.Decode(new MemoryStream(data, offset, length));
            return image == null ? null : new Bitmap(image);
        }
    }
}
