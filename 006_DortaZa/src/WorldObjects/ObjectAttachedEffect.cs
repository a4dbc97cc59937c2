/*
 * Plays a sprite animation that follows another world object, drawn at that object's position plus
 * a fixed offset. A non-looping effect ends when its time runs out; a looping one keeps running
 * until Stop or SetPlaytime sets the time to zero or less. The constructor subscribes to the
 * target's Destroyed event so the effect stops with it, and OnDestroy removes that subscription.
 * The effect has no physics body, shadows or light, and its size follows the current sprite frame.
 */
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace DortaZa.WorldObjects
{
    public class ObjectAttachedEffect : WorldObject
    {
		private RectangleF size;

		private int layer;
		private WorldObject attachTo;
		private Sprite sprite;
		private Vector2 offset;
		private bool looping;
		private int ttl;
		private int evntClbk;

		public string SpriteName
		{
			get;
			private set;
		}

		public override ShadowShape[] Shadows
		{
			get { return null; }
		}

		public override Body PhysicsBody
		{
			get { return null; }
		}

		public override Color SpriteColor
		{
			get { return Color.White; }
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
			get
			{
				return layer;
			}
		}

		public override Vector2 Position
		{
			get { return attachTo.Position + offset; }
			// Writes are ignored, since the position is always derived from the attached object.
			set {}
		}

		public override Sprite Sprite
		{
			get { return sprite; }
		}

		public Vector2 Offset
		{
			get { return offset; }
		}

		public bool Looping
		{
			get { return looping; }
		}

		public WorldObject AttachedTo
		{
			get { return attachTo; }
		}

		public ObjectAttachedEffect(WorldObject attachTo, Vector2 offset, string spriteName, Sprite sprite, bool looping, int layer)
		{
			this.attachTo = attachTo;
			this.sprite = sprite;
			this.layer = layer;
			this.looping = looping;
			this.offset = offset;
			this.SpriteName = spriteName;

			size = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
			if (sprite != null)
			{
				// Only the part of the animation still left counts: a sprite 1000 long already at
				// time 400 gives a ttl of 600.
				ttl = sprite.Length - sprite.Time;
				sprite.Update(0);

				size.X = sprite.Origin.X * sprite.Scale;
				size.Y = sprite.Origin.Y * sprite.Scale;
				size.Width = sprite.Frame.Width * sprite.Scale;
				size.Height = sprite.Frame.Height * sprite.Scale;
			}
			else
				ttl = 100;

			evntClbk = attachTo.AddEventCallback(WorldObjectEvent.Destroyed, (obj) => { this.Stop(); });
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

		protected override void OnDestroy(WorldNodeLeaf worldNode)
		{
			attachTo.RemoveEventCallback(evntClbk);
			base.OnDestroy(worldNode);
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			// Looping effects never count down, so only Stop or SetPlaytime can end them.
			if (!looping) ttl -= ms;
			if (ttl > 0)
			{
				// The size is recomputed only when the sprite reports a change, not every frame.
				if(Sprite != null && Sprite.Update(ms))
				{
		            size.X = Sprite.Origin.X * Sprite.Scale;
			        size.Y = Sprite.Origin.Y * Sprite.Scale;
			        size.Width = Sprite.Frame.Width * Sprite.Scale;
			        size.Height = Sprite.Frame.Height * Sprite.Scale;
			    }
				return false;
			}
			// True signals the effect is finished; false while it still runs.
			return true;
		}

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
