namespace WPFToothSelectionControlv2.Utils.ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using WindowsMediaColor = System.Windows.Media.Color;

    /// <summary>
    /// Tints bitmaps to a colour. Each pixel keeps its alpha; its lightness, less the offset, is
    /// added to every channel of the colour, so a pixel as light as the offset takes the colour
    /// itself and lighter or darker pixels keep their light and shade around it.
    /// </summary>
    public static class BitmapFilter
    {
        private static int _defaultOffset = 150;

        public static void SetDefaultOffset(int offset)
        {
            _defaultOffset = offset;
        }

        public static Bitmap Color(Bitmap bitmap, WindowsMediaColor color)
        {
            return Color(bitmap, color, _defaultOffset);
        }

        /// <summary>
        /// Returns a new bitmap; the one given is left as it is.
        /// </summary>
        public static Bitmap Color(Bitmap bitmap, WindowsMediaColor color, int offset)
        {
            var area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            BitmapData source = bitmap.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData target = result.LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Both are locked as 32 bpp of the same width, so they share the stride. The bytes
                // of a pixel are blue, green, red, alpha.
                var pixels = new byte[source.Stride * source.Height];
                Marshal.Copy(source.Scan0, pixels, 0, pixels.Length);
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    int lightness = (pixels[i + 2] * 299 + pixels[i + 1] * 587 + pixels[i] * 114) / 1000;
                    Color3S16 shade = Color3S16.FromScalar((short)(lightness - offset));
                    var tinted = new Color3S16(color.R + shade.R, color.G + shade.G, color.B + shade.B);
                    pixels[i + 2] = Clamp(tinted.R);
                    pixels[i + 1] = Clamp(tinted.G);
                    pixels[i] = Clamp(tinted.B);
                }
                Marshal.Copy(pixels, 0, target.Scan0, pixels.Length);
            }
            finally
            {
                bitmap.UnlockBits(source);
                result.UnlockBits(target);
            }
            return result;
        }

        private static byte Clamp(short value)
        {
            return (byte)Math.Clamp(value, (short)0, (short)255);
        }
    }
}
