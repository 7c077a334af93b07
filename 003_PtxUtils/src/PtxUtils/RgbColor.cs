/*
 * Packs a colour into one int laid out as ARGB, and reads each channel back by shifting and
 * masking.
 */
using System;

namespace PtxUtils
{
    /// <summary>
    /// Wrap a mix of System.Drawing.Color and Xamarin.Forms.Color.
    /// This is a lowest common denominator implementation supporting the widest set of features common to both.
    /// </summary>
    public struct RgbColor
    {
        /// <summary>
        /// Bits 24 to 31 hold alpha, 16 to 23 red, 8 to 15 green and 0 to 7 blue.
        /// </summary>
        private readonly int value;

        public RgbColor(int red, int green, int blue, int alpha = 0xFF)
        {
            if (red < 0 || red > 0xFF)
                throw new ArgumentOutOfRangeException("red");
            if (green < 0 || green > 0xFF)
                throw new ArgumentOutOfRangeException("green");
            if (blue < 0 || blue > 0xFF)
                throw new ArgumentOutOfRangeException("blue");
            if (alpha < 0 || alpha > 0xFF)
                throw new ArgumentOutOfRangeException("alpha");

            // E.g. red 0x12, green 0x34 and blue 0x56 with the default alpha 0xFF give 0xFF123456,
            // which is negative as an int because alpha fills the sign bit.
            value = (alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF);
        }

        public RgbColor(int rgb, int alpha)
        {
            if (alpha < 0 || alpha > 0xFF)
                throw new ArgumentOutOfRangeException("alpha");
            if (rgb < 0 || rgb > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("rgb");
            // Here rgb already holds red, green and blue in its low 24 bits, so only alpha is
            // shifted in.
            value = (alpha & 0xFF) << 24 | rgb;
        }

        public RgbColor(int argb)
        {
            // This constructor does no range checking, so any int is taken as-is.
            value = argb;
        }

        public int ARGB
        {
            get { return value; }
        }

        public byte R
        {
            get { return (byte)((value >> 16) & 0xFF); }
        }

        public byte G
        {
            get { return (byte)((value >> 8) & 0xFF); }
        }

        public byte B
        {
            get { return (byte)((value) & 0xFF); }
        }

        public byte A
        {
            // Masking after the shift strips the sign extension that >> brings in for negative
            // values, so an alpha of 0xFF reads back as 255.
            get { return (byte)((value >> 24) & 0xFF ); }
        }

    }
}
