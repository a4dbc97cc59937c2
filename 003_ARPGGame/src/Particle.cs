/*
 * Defines a short-lived sprite particle that drifts in a straight line and reports itself finished
 * once its sprite's remaining play time has elapsed. The constructor fixes the start position,
 * velocity, sprite, layer and tint. Update advances position, animation and lifetime together.
 * Shadows, physics body and light are always null, and the position setter discards values, so
 * only Update moves the particle.
 */
using FarseerPhysics.Dynamics;
using System.Drawing;
using DortaZa;
using Color = DortaZa.Color;
using DortaZa.WorldObjects;
using OpenTK;

namespace ARPGGame
{
    class Particle : DortaZa.WorldObjects.WorldObject
    {
        Color color;
        Vector2 pos, dir;
        RectangleF size;
        int layer;
        DortaZa.Sprite sprite;
        int ttl;

        public override DortaZa.ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override Color SpriteColor { get { return color; } }
        public override Vector2 Position { get { return pos; } set { } }
        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return size; } }
        public override int Layer { get { return layer; } }
        public override DortaZa.Sprite Sprite { get { return sprite; } }

        public Particle(Vector2 pos, Vector2 dir, DortaZa.Sprite sprite, int layer)
            : this(pos, dir, sprite, layer, Color.White)
        {
        }
        public Particle(Vector2 pos, Vector2 dir, DortaZa.Sprite sprite, int layer, Color color)
        {
            this.color = color;
            this.pos = pos;
            this.dir = dir;
            this.sprite = sprite;
            this.layer = layer;

            // Lifetime is the sprite's unplayed time: a sprite of length 1000 already at time 200
            // gives a ttl of 800 ms.
            ttl = sprite.Length - sprite.Time;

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

        public void Stop()
        {
            ttl = 0;
        }

        public override bool Update(int ms, DortaZa.WorldNodeLeaf worldNode)
        {
            // Velocity is in units per 250 ms, so dir (4, 0) over a 125 ms frame moves X by 2.
            pos.X += dir.X * ms / 250f;
            pos.Y += dir.Y * ms / 250f;

            ttl -= ms;
            // Returning true signals that the particle has expired. Stop sets ttl to zero so that
            // the next call returns true.
            if (ttl > 0)
            {
                // Bounds are recomputed only when Sprite.Update returns true, which keeps Size in
                // step with the current frame's origin and dimensions.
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
    }
}
