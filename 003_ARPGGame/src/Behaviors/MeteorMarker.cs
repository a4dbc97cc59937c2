/*
 * A ground marker shown at a meteor's target. It draws an animated sprite on layer 101, keeps its
 * bounds in step with the current frame, and asks to be removed after 1200 ms. That matches the
 * time a Meteor takes to reach the same spot. It has no physics body, shadow or light of its own.
 */
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;
using OpenTK;

namespace ARPGGame.Behaviors
{
    public class MeteorMarker : WorldObject
    {
        private RectangleF size;
        private int layer;
        private Vector2 pos;
        private Sprite sprite;
        private int life;

        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return null; }
        }

        public override DortaZa.Color SpriteColor
        {
            get { return DortaZa.Color.White; }
        }

        public override Light Light
        {
            get { return null; }
        }

        public override RectangleF Size
        {
            get { return size; }
        }

        public override RectangleF Bounds
        {
            get { return size; }
        }

        public override int Layer
        {
            get { return layer; }
        }

        public override Vector2 Position
        {
            get { return pos; }
            set { pos = value; }
        }

        public override Sprite Sprite
        {
            get { return sprite; }
        }

        public MeteorMarker( Vector2 pos, Sprite sprite )
        {
            this.pos = pos;
            this.sprite = sprite;
            // 1200 ms equals a Meteor's flight time, so the marker disappears as the meteor lands.
            life = 1200;
            layer = 101;
            // The sprite is updated with zero elapsed time before its origin and frame are read
            // for the bounds.
            sprite.Update(0);
            size = new RectangleF(0f, 0f, 0, 0);
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = sprite.Frame.Width * sprite.Scale;
            size.Height = sprite.Frame.Height * sprite.Scale;
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // The bounds are recomputed only when the sprite's Update returns true.
            if (Sprite.Update(ms))
            {
                size.X = Sprite.Origin.X * Sprite.Scale;
                size.Y = Sprite.Origin.Y * Sprite.Scale;
                size.Width = Sprite.Frame.Width * Sprite.Scale;
                size.Height = Sprite.Frame.Height * Sprite.Scale;
            }
            life -= ms;
            // Returns true once the 1200 ms have run out, and false before that.
            return life <= 0;
        }
    }
}
