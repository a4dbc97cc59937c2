/*
 * Stores a light's offset, a multiply range and an add range, three colors for each range, and an
 * optional texture, and can build one from a parsed SObject definition. Colors are kept as Vector3
 * values from 0 to 1.
 */
using System;
using System.Text;
using DortaZa.Drawing;
using OpenTK;
using System.Drawing;

namespace DortaZa.WorldObjects
{
    public class Light
    {
        public Vector2 Offset { get; private set; }
        public float MulRange { get; set; }
        public float AddRange { get; set; }
        public Vector3 MulColor1 { get; set; }
        public Vector3 MulColor2 { get; set; }
        public Vector3 MulColor3 { get; set; }
        public Vector3 AddColor1 { get; set; }
        public Vector3 AddColor2 { get; set; }
        public Vector3 AddColor3 { get; set; }
        public Texture2D Texture;

        public Light(Vector2 offset, float mRange, Color mColor1, Color mColor2, Color mColor3, float aRange, Color aColor1, Color aColor2, Color aColor3)
        {
            this.Offset = offset;
            this.MulRange = mRange;
            this.AddRange = aRange;
            this.MulColor1 = GetColor(mColor1);
            this.MulColor2 = GetColor(mColor2);
            this.MulColor3 = GetColor(mColor3);
            this.AddColor1 = GetColor(aColor1);
            this.AddColor2 = GetColor(aColor2);
            this.AddColor3 = GetColor(aColor3);
        }

        /// <summary>
        /// Scales each 0-255 channel to 0-1 and drops alpha; (255, 51, 0) becomes (1, 0.2, 0).
        /// </summary>
        private static Vector3 GetColor(Color c)
        {
            return new Vector3(c.R / 255f, c.G / 255f, c.B / 255f);
        }

        /// <summary>
        /// Reads origin-x and origin-y separately, then lets a Vector2 "origin" replace both. A
        /// range and its three colors are read only when that range key is present; otherwise the
        /// range stays 0 and the colors stay white. The texture is loaded through resBank when one
        /// is named.
        /// </summary>
        public static Light LoadLight(SObject light, ResourceBank resBank)
        {
            Vector2 offset = new Vector2(0, 0);
            SValue value = light.Get("origin-x");
            if (value.IsNull() == false)
            {
                offset.X = value.GetFloat();
            }

            value = light.Get("origin-y");
            if (value.IsNull() == false)
            {
                offset.Y = value.GetFloat();
            }

            value = light.Get("origin");
            // The check is on the value's type rather than on null, so an "origin" that is not a
            // Vector2 is ignored.
            if (value.Type == SValueType.Vector2)
            {
                offset = value.GetVector2();
            }

            float addRange = 0;
            float mulRange = 0;
            Color add1 = Color.White;
            Color add2 = Color.White;
            Color add3 = Color.White;
            Color mul1 = Color.White;
            Color mul2 = Color.White;
            Color mul3 = Color.White;

            value = light.Get("add-range");
            if (!value.IsNull())
            {
                addRange = value.GetFloat();
                add1 = ResourceBank.ParseColor(light.Get("add-color1").GetString());
                add2 = ResourceBank.ParseColor(light.Get("add-color2").GetString());
                add3 = ResourceBank.ParseColor(light.Get("add-color3").GetString());
            }
            value = light.Get("mul-range");
            if (!value.IsNull())
            {
                mulRange = value.GetFloat();
                mul1 = ResourceBank.ParseColor(light.Get("mul-color1").GetString());
                mul2 = ResourceBank.ParseColor(light.Get("mul-color2").GetString());
                mul3 = ResourceBank.ParseColor(light.Get("mul-color3").GetString());
            }

            Light result = new Light(offset, mulRange, mul1, mul2, mul3, addRange, add1, add2, add3);
            value = light.Get("texture");
            if (!value.IsNull())
            {
                result.Texture = resBank.LoadTexture(value.GetString());
            }

            return result;
        }
    }
}
