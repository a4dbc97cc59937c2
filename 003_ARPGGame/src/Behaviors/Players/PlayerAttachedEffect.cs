/*
 * Shows a sprite that follows another world object's position for a limited time. The lifetime
 * starts at one play of the sprite, can be replaced by SetPlaytime or ended by Stop, and Update
 * returns true once it runs out. Size and Bounds come from the sprite's origin, frame and scale,
 * recomputed whenever the sprite's update reports true.
 */
using ARPGGame.Behaviors.HitEffects;
using FarseerPhysics.Dynamics;
using OpenTK;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players
{
    public class PlayerAttachedEffect : WorldObject
    {
        private RectangleF size;
        private int layer;
        private WorldObject attachTo;
        private Sprite sprite;
        private int ttl;

        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override DortaZa.Color SpriteColor { get { return DortaZa.Color.White; } }
        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return size; } }
        public override int Layer { get { return layer; } }
        /// <summary>
        /// Reads the target's position every time, and the setter ignores assignments, so the
        /// effect can't be moved apart from its target.
        /// </summary>
        public override Vector2 Position { get { return attachTo.Position; } set { } }
        public override Sprite Sprite { get { return sprite; } }

        public PlayerAttachedEffect(WorldObject attachTo, Sprite sprite, int layer)
        {
            this.attachTo = attachTo;
            this.sprite = sprite;
            this.layer = layer;

            // Default lifetime is one play of the sprite's animation.
            this.ttl = sprite.Length;
            // Zero-time update before the frame is read for the size.
            sprite.Update(0);
            size = new RectangleF(0, 0, 0, 0);
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = sprite.Frame.Width * sprite.Scale;
            size.Height = sprite.Frame.Height * sprite.Scale;
        }

        public override void Activate() { }
        public override void Deactivate() { }
        public override void Dispose() { }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            ttl -= ms;
            // Stop sets ttl to 0, so the next update drops it to or below zero and returns true;
            // ttl 10 with ms 16 gives -6 and expires.
            if (ttl > 0)
            {
                // Size is recomputed only when the sprite's update returns true.
                if (Sprite.Update(ms))
                {
                    size.X = Sprite.Origin.X * Sprite.Scale;
                    size.Y = Sprite.Origin.Y * Sprite.Scale;
                    size.Width = Sprite.Frame.Width * Sprite.Scale;
                    size.Height = Sprite.Frame.Height * Sprite.Scale;
                }
                return false;
            }

            return true;
        }

        public void SetPlaytime(int ms) { ttl = ms; }

        public void Stop() { ttl = 0; }
    }
}
