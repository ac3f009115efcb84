/*
 * Holds an immutable set of signed 16-bit red, green and blue values, made from shorts, from
 * narrowed ints, or from one scalar repeated in every channel.
 */
namespace WPFToothSelectionControlv2.Utils.ImageProcessing
{
    using System.Numerics;
    using System.Windows;
    using System.Windows.Media;
    using SysColor = System.Windows.Media.Color;
    using WindowsMediaColor = System.Windows.Media.Color;

    internal readonly struct Color3S16
    {
        public readonly short R;
        public readonly short G;
        public readonly short B;

        public Color3S16(short r, short g, short b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }

        /// <summary>
        /// Each cast keeps only the low 16 bits in an unchecked context, so 40000 becomes -25536.
        /// </summary>
        public Color3S16(int r, int g, int b)
        {
            this.R = (short)r;
            this.G = (short)g;
            this.B = (short)b;
        }

        public static Color3S16 FromScalar(short value) => new Color3S16(value, value, value);
    }
}
