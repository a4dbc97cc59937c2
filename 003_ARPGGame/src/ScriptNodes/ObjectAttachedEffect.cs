/*
 * Implements a sprite effect that follows another world object at a fixed offset and plays either
 * once or in a loop. Its position is read from the target on every access, so it needs no movement
 * logic of its own. A Remove-event callback on the target stops the effect when the target is
 * removed. OnDestroy unregisters that callback using the stored handle.
 */
using FarseerPhysics.Dynamics;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;
using OpenTK;

namespace ARPGGame.ScriptNodes
{
    public class ObjectAttachedEffect : DortaZa.WorldObjects.WorldObject
    {
        RectangleF size;
        int layer;
        
        WorldObject attachTo;
        DortaZa.Sprite sprite;
        Vector2 offset;
        bool looping;

        int ttl;

        /// <summary>
        /// Handle returned by AddEventCallback, kept so that OnDestroy can unregister this exact
        /// callback.
        /// </summary>
        int evntClbk;
        
        public override DortaZa.ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return size; } }
        public override int Layer { get { return layer; } }
        public override Vector2 Position { get { return attachTo.Position + offset; } set { } }
        public override DortaZa.Sprite Sprite { get { return sprite; } }
        public Vector2 Offset { get { return offset; } }
        public bool Looping { get { return looping; } }


        public string SpriteName { get; private set; }
        public WorldObject AttachedTo { get { return attachTo; } }

        public ObjectAttachedEffect(WorldObject attachTo, Vector2 offset, string spriteName, DortaZa.Sprite sprite, bool looping, int layer)
        {
            this.attachTo = attachTo;
            this.sprite = sprite;
            this.layer = layer;
            this.looping = looping;
            this.offset = offset;

            // Lifetime starts as the sprite's unplayed time, the same rule Particle uses.
            ttl = sprite.Length - sprite.Time;
            SpriteName = spriteName;

            sprite.Update(0);

            size = new RectangleF(0, 0, 0, 0);
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = sprite.Frame.Width * sprite.Scale;
            size.Height = sprite.Frame.Height * sprite.Scale;

            // Stopping here lets the effect end on its next Update instead of outliving its
            // target.
            evntClbk = this.attachTo.AddEventCallback(WorldObjectEvent.Remove, (WorldObject a) => {
                Stop();
            });

        }

        public override void Activate() { }

        public override void Deactivate() { }

        public override void Dispose() { }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Unregistering prevents the target from later calling Stop on an effect that has
            // already been destroyed.
            attachTo.RemoveEventCallback(evntClbk);

            base.OnDestroy(worldNode);
        }

        public override bool Update(int ms, DortaZa.WorldNodeLeaf worldNode)
        {
            // Looping effects never count down, so they end only through Stop or a SetPlaytime
            // value of zero or less.
            if (!looping)
                ttl -= ms;
            if (ttl > 0)
            {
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

        /// <summary>
        /// Replaces the remaining lifetime: SetPlaytime(500) on a non-looping effect ends it after
        /// 500 ms of updates.
        /// </summary>
        public void SetPlaytime(int ms)
        {
            ttl = ms;
        }

        public void Stop()
        {
            ttl = 0;
        }
    }
}
