/*
 * Holds a beam made of a body sprite plus start and end sprites, placed by Configure with a
 * position, unit direction and length. Each Update advances all three sprites and keeps the beam
 * alive until Active is cleared. This class does no drawing of its own; Direction and Length are
 * exposed to whatever reads it. Size and Bounds are a fixed 1 by 1 rectangle no matter how long
 * the beam is.
 */
using System.Drawing;
using ARPGGame.Behaviors.HitEffects;
using FarseerPhysics.Dynamics;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players.Priest
{
    class PriestBeam : WorldObject
    {
        public readonly Sprite StartSprite, EndSprite;
        private RectangleF _sz;
        private Sprite _sprite;
        public bool Active;

        public override Vector2 Position { get; set; }
        public override RectangleF Size { get { return _sz; } }
        public override RectangleF Bounds { get { return _sz; } }
        public override Sprite Sprite { get { return _sprite; } }
        public override DortaZa.Color SpriteColor { get { return DortaZa.Color.White; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        /// <summary>
        /// Fixed layer value of 100000.
        /// </summary>
        public override int Layer { get { return 100*1000; } }

        public override void Activate() { }
        public override void Deactivate() { }
        public override void Dispose() { }
        public Vector2 Direction { get; private set; }
        public float Length { get; private set; }

        public PriestBeam(Sprite spr, Sprite start, Sprite end)
        {
            StartSprite = start;
            EndSprite = end;
            _sprite = spr;
            _sz = new RectangleF(0, 0, 1f, 1f);
            // Starts active; clearing Active makes the next Update return true.
            Active = true;
        }

        /// <summary>
        /// Sets where the beam starts, which way it points and how far it reaches; Update doesn't
        /// change these.
        /// </summary>
        public void Configure(Vector2 pos, Vector2 dir, float length)
        {
            Position = pos;
            Direction = dir;
            Length = length;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            Sprite.Update(ms);
            StartSprite.Update(ms);
            EndSprite.Update(ms);
            // Returns true only after Active has been set to false.
            return !Active;
        }
    }
}
