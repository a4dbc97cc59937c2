/*
 * Stores an RGBA colour as four bytes. Every int constructor clamps each component to 0..255
 * before the byte cast, and the other constructors and factories route through it. The colour
 * converts implicitly to OpenTK's Color4, and the named colours are new values built on each get.
 */
using System;
using OpenTK;
using OpenTK.Graphics;

namespace DortaZa
{
    /// <summary> An RGBA colour of bytes, as sprites, text, lights and the drawer use it. </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            // Clamping keeps out-of-range values from wrapping in the cast: 300 becomes 255 and -5
            // becomes 0, where an unchecked cast of 300 would give 44. The Vector3 constructor
            // relies on this too: 0.5 rounds to 128, and 1.2 gives 306, clamped to 255.
            R = (byte)Clamp(r);
            G = (byte)Clamp(g);
            B = (byte)Clamp(b);
            A = (byte)Clamp(a);
        }

        /// <summary> The colour with another alpha. </summary>
        public Color(Color color, int a) : this(color.R, color.G, color.B, a) { }

        /// <summary> From 0..1 components, with full alpha. </summary>
        public Color(Vector3 color)
            : this((int)(color.X * 255 + 0.5f), (int)(color.Y * 255 + 0.5f), (int)(color.Z * 255 + 0.5f), 255) { }

        private static int Clamp(int v)
        {
            return Math.Max(0, Math.Min(255, v));
        }

        /// <summary> Takes straight alpha and multiplies it into the colour channels. </summary>
        public static Color FromNonPremultiplied(int r, int g, int b, int a)
        {
            // Integer division truncates: r 200 with a 128 gives 200*128/255 = 100, and an a of 0
            // makes every channel 0.
            return new Color(r * a / 255, g * a / 255, b * a / 255, a);
        }

        /// <summary>
        /// Alpha comes first in the arguments and is moved last for the constructor.
        /// </summary>
        public static Color FromArgb(int a, int r, int g, int b)
        {
            return new Color(r, g, b, a);
        }

        public static implicit operator Color4(Color c)
        {
            // The fields are bytes, so Color4's byte overload is chosen, which scales each channel
            // to a 0..1 float.
            return new Color4(c.R, c.G, c.B, c.A);
        }

        /// <summary>
        /// Transparent is the only named colour with alpha 0; all others use the three-argument
        /// constructor and so have alpha 255.
        /// </summary>
        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        /// <summary>
        /// Green is half intensity; Lime is the full-intensity green.
        /// </summary>
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color AliceBlue { get { return new Color(240, 248, 255); } }
        public static Color BlanchedAlmond { get { return new Color(255, 235, 205); } }
        public static Color Chocolate { get { return new Color(210, 105, 30); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color DarkKhaki { get { return new Color(189, 183, 107); } }
        public static Color DarkSeaGreen { get { return new Color(143, 188, 143); } }
        public static Color DarkTurquoise { get { return new Color(0, 206, 209); } }
        public static Color ForestGreen { get { return new Color(34, 139, 34); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color LightSkyBlue { get { return new Color(135, 206, 250); } }
        public static Color LightSteelBlue { get { return new Color(176, 196, 222); } }
        public static Color LightYellow { get { return new Color(255, 255, 224); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color LimeGreen { get { return new Color(50, 205, 50); } }
        public static Color MediumOrchid { get { return new Color(186, 85, 211); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color PaleGoldenrod { get { return new Color(238, 232, 170); } }
        public static Color PaleVioletRed { get { return new Color(219, 112, 147); } }
        public static Color PapayaWhip { get { return new Color(255, 239, 213); } }
        public static Color Pink { get { return new Color(255, 192, 203); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Teal { get { return new Color(0, 128, 128); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245); } }
    }
}
