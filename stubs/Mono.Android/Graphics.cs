// Stand-in for Android.Graphics and Android.Graphics.Drawables (Xamarin.Android), on SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        Color(uint argb) { this.argb = unchecked((int)argb); }
        public static Color Red => new Color(0xFFFF0000);
        public static implicit operator int(Color color) => color.argb;
    }

    public sealed class Bitmap
    {
        readonly SKBitmap bitmap;

        internal Bitmap(SKBitmap bitmap) { this.bitmap = bitmap; }

        public enum CompressFormat { Jpeg }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        // Packed ARGB, as Android gives it.
        public int GetPixel(int x, int y) => unchecked((int)(uint)bitmap.GetPixel(x, y));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = bitmap.Encode(Enum.Parse<SKEncodedImageFormat>(format.ToString()), quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }
    }

    public static class BitmapFactory
    {
        // GIF, PNG or JPEG; null for bytes that don't decode.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                var bitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
                return bitmap == null ? null : new Bitmap(bitmap);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
        public abstract int IntrinsicWidth { get; }
        public abstract int IntrinsicHeight { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        /// <summary>
        /// Gives the bitmap's plain pixel size, whereas Android's BitmapDrawable scales it by the
        /// bitmap's and the screen's densities.
        /// </summary>
        public override int IntrinsicWidth => Bitmap.Width;
        public override int IntrinsicHeight => Bitmap.Height;
    }
}
