/*
 * Plays a sprite animation once at a fixed world position, with an optional light, and reports
 * itself finished when the time runs out. Its size follows the current sprite frame, and it has no
 * physics body or shadows.
 */
using System.Drawing;

using OpenTK;
using FarseerPhysics.Dynamics;

namespace DortaZa.WorldObjects
{
    public class WorldEffect : WorldObject
    {
		private RectangleF size;

		private int layer;
		private Vector2 pos;
		private Sprite sprite;
		private Light light;
		private int ttl;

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
			get { return pos; }
			set { pos = value; }
		}

		public override Sprite Sprite
		{
			get { return sprite; }
		}

		public override Light Light
		{
			get { return light; }
		}

		/// <summary>
		/// The sprite must not be null, and the effect lasts the sprite's full Length. Layer
		/// defaults to 26.
		/// </summary>
		public WorldEffect(Vector2 pos, Sprite sprite, int layer = 26, Light light = null)
		{
			this.pos = pos;
			this.sprite = sprite;
			this.layer = layer;
			this.light = light;
			ttl = sprite.Length;
			// Reset and Update(0) start the animation at its beginning and give valid frame data
			// for the size below.
			sprite.Reset();
			sprite.Update(0);

			this.size = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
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
			// Counts down in the same units Update receives, so SetPlaytime can shorten or
			// lengthen the effect.
			ttl -= ms;
			if (ttl > 0)
			{
				// The size is refreshed only when the sprite reports a change.
				if(Sprite.Update(ms))
				{
		            size.X = Sprite.Origin.X * Sprite.Scale;
			        size.Y = Sprite.Origin.Y * Sprite.Scale;
			        size.Width = Sprite.Frame.Width * Sprite.Scale;
			        size.Height = Sprite.Frame.Height * Sprite.Scale;
			    }
				return false;
			}
			// True signals the effect is finished.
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
