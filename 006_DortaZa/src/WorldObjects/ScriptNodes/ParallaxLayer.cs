using System.Linq;
using System.Text;
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary> A Parallax Layer, which is a sprite that scrolls at a differing
    /// speed to the rest of the world. </summary>
    public class ParallaxLayer
    {
        /// <summary> The sprite currently being scrolled. </summary>
        public readonly Sprite Sprite;
        private string spriteRes;

        /// <summary> The layer the sprite is on. </summary>
        public readonly int Layer;
        /// <summary> The parallax speed. 1.0 = speed of world. </summary>
        public readonly Vector2 Parallax;
        /// <summary> The scroll rate. </summary>
        public readonly Vector2 Scroll;

        /// <summary> The time this layer has lived. </summary>
        public int Time;
        /// <summary> The alpha of this layer. </summary>
        public float Alpha;
        /// <summary>
        /// The sign of fadeTime selects the phase: positive means fading in, negative means fading
        /// out, and zero means fully shown.
        /// </summary>
        private int fadeTime;
        private int maxFadeTime;

        /// <summary> Serializes a ParallaxLayer into an SValue. </summary>
        public static SValue Serialize(ParallaxLayer layer)
        {
            SObject data = new SObject();
            data.Set("sprite", layer.spriteRes);
            data.Set("layer", layer.Layer);
            data.Set("time", layer.Time);
            data.Set("fade-time", layer.fadeTime);
            data.Set("max-fade-time", layer.maxFadeTime);
            data.Set("x-parallax", (float)layer.Parallax.X);
            data.Set("y-parallax", (float)layer.Parallax.Y);
            data.Set("x-scroll", (float)layer.Scroll.X);
            data.Set("y-scroll", (float)layer.Scroll.Y);

            return data;
        }

        /// <summary> Deserializes a ParallaxLayer from an SValue. </summary>
        public static ParallaxLayer Deserialize(ResourceBank res, SValue data)
        {
            SObject obj = data.GetObject();
            if (obj == null)
                return null;
            string spriteRes = obj.Get("sprite").GetString();
            Vector2 parallax = new Vector2(obj.Get("x-parallax").GetFloat(), obj.Get("y-parallax").GetFloat());
            Vector2 scroll = new Vector2(obj.Get("x-scroll").GetFloat(), obj.Get("y-scroll").GetFloat());

            // The fade-in is passed as 0 here and the saved fade state is restored afterwards, so
            // a load resumes partway through a fade.
            ParallaxLayer l = new ParallaxLayer(res.GetResource<Sprite>(spriteRes),
                spriteRes, obj.Get("layer").GetInteger(), 0, parallax, scroll);
            l.Time = obj.Get("time").GetInteger();
            l.fadeTime = obj.Get("fade-time").GetInteger();
            l.maxFadeTime = obj.Get("max-fade-time").GetInteger();
            // With no fade in progress the layer is fully shown, so Alpha is set to 1 here.
            if (l.fadeTime == 0)
                l.Alpha = 1.0f;
            return l;
        }

        /// <summary> Creates a new ParallaxLayer. </summary>
        public ParallaxLayer(Sprite sprite, string spriteRes, int layer, int fadeIn,
            Vector2 parallax, Vector2 scroll)
        {
            this.Sprite = sprite;
            this.spriteRes = spriteRes;
            this.Layer = layer;
            this.Parallax = parallax;
            this.Scroll = scroll;

            this.maxFadeTime = fadeIn;
            this.fadeTime = maxFadeTime;
            if (fadeTime == 0)
                this.Alpha = 1.0f;
        }

        /// <summary> Updates the parallax layer by a number of milliseconds. </summary>
        public bool Update(int ms)
        {
            // Update sprite time.
            Sprite.Update(ms);

            // Update parallax time.
            Time += ms;
            if (fadeTime > 0)
            {
                fadeTime -= ms;
                // For example, with maxFadeTime 1000 and fadeTime 250 left, Alpha is 0.75.
                Alpha = 1 - (float)fadeTime / (float)maxFadeTime;
                if (fadeTime <= 0)
                {
                    fadeTime = 0;
                    Alpha = 1.0f;
                }
            }
            else if (fadeTime < 0)
            {
                fadeTime += ms;
                // Both values are negative while fading out, so Alpha falls from 1 towards 0. For
                // example, -250 / -1000 gives 0.25.
                Alpha = (float)fadeTime / (float)maxFadeTime;
                if (fadeTime >= 0)
                {
                    fadeTime = 0;
                    Alpha = 1.0f;

                    // Done with fading out, remove parallax layer.
                    return false;
                }
            }
            return true;
        }

        /// <summary> Computes the offset of this parallax layer, given a position
        /// for the camera. </summary>
        public Vector2 GetOffset(Vector2 camPos)
        {
            float x = camPos.X * Parallax.X;
            float y = camPos.Y * Parallax.Y;
            // Parallax 1 cancels the camera movement. Scroll is in units per second, because Time
            // is in milliseconds.
            return Scroll * (float)Time / 1000.0f + new Vector2(x, y) - camPos;
        }

        /// <summary> Stops the parallax layer and fades it out over a number of
        /// milliseconds. </summary>
        public void Stop(int time)
        {
            // The time is clamped to at least 1 ms, so the divide in Update never has a zero
            // denominator and the fade-out branch is still entered.
            if (time <= 0)
                time = 1;
            maxFadeTime = -time;
            fadeTime = maxFadeTime;
        }
    }
}
