/*
 * Holds a color as four float channels, normally in 0..1. It can be built from floats, from
 * integers in 0..255, or from another color with its alpha scaled, and it offers linear blending
 * and a set of named constants.
 */
using System;

namespace Noodles
{
    public struct Color
    {
        public float R;
        public float G;
        public float B;
        public float Alpha;

        /// <summary>
        /// Multiplies the alpha instead of replacing it: a color at 0.5 alpha given alpha 0.5 ends
        /// at 0.25.
        /// </summary>
        public Color(Color color, float alpha)
        {
            R = color.R;
            G = color.G;
            B = color.B;
            Alpha = color.Alpha * alpha;
        }

        /// <summary>
        /// Float channels are stored as given, with no clamping.
        /// </summary>
        public Color(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
            Alpha = 1.0f;
        }
        public Color(float r, float g, float b, float alpha)
        {
            R = r;
            G = g;
            B = b;
            Alpha = alpha;
        }
        /// <summary>
        /// Each channel is divided by 255 and clamped, so 128 gives about 0.502 and 300 gives 1.0.
        /// </summary>
        public Color(int r, int g, int b)
        {
            R = Math.Clamp((float)r / 255.0f, 0.0f, 1.0f);
            G = Math.Clamp((float)g / 255.0f, 0.0f, 1.0f);
            B = Math.Clamp((float)b / 255.0f, 0.0f, 1.0f);
            Alpha = 1.0f;
        }

        public Color(int r, int g, int b, int alpha)
        {
            R = Math.Clamp((float)r / 255.0f, 0.0f, 1.0f);
            G = Math.Clamp((float)g / 255.0f, 0.0f, 1.0f);
            B = Math.Clamp((float)b / 255.0f, 0.0f, 1.0f);
            Alpha = Math.Clamp((float)alpha / 255.0f, 0.0f, 1.0f);
        }

        /// <summary>
        /// amt is clamped first, so values outside 0..1 return one of the two end colors; black to
        /// white at 0.25 gives 0.25 in each color channel, and alpha stays 1.
        /// </summary>
        public static Color Lerp(Color value1, Color value2, float amt)
        {
            amt = Noodles.Math.Clamp(amt, 0.0f, 1.0f);
            
            float resR, resG, resB, resA;
            resR = value1.R + (value2.R - value1.R) * amt;
            resG = value1.G + (value2.G - value1.G) * amt;
            resB = value1.B + (value2.B - value1.B) * amt;
            resA = value1.Alpha + (value2.Alpha - value1.Alpha) * amt;

            return new Color(resR, resG, resB, resA);
        }

        public static readonly Color White = new Color(1.0f, 1.0f, 1.0f);
        public static readonly Color Black = new Color(0.0f, 0.0f, 0.0f);
        public static readonly Color Red = new Color(1.0f, 0.0f, 0.0f);
        public static readonly Color Green = new Color(0.0f, 1.0f, 0.0f);
        public static readonly Color Blue = new Color(0.0f, 0.0f, 1.0f);
        public static readonly Color Yellow = new Color(1.0f, 1.0f, 0.0f);
        public static readonly Color Magenta = new Color(1.0f, 0.0f, 1.0f);
        public static readonly Color Cyan = new Color(0.0f, 1.0f, 1.0f);
        
        public static readonly Color CornflowerBlue = new Color(0.39f, 0.58f, 0.92f);
    }
}
