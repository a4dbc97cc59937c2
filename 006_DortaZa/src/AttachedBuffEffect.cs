/*
 * Carries a sprite and/or light along with a buffed actor. Start places the object in the base
 * world at the actor's position plus the offset, Update moves it there again each tick, and Stop
 * only flags it. The object's own Update then returns that flag, and it recalculates its size and
 * bounds whenever its sprite reports a change.
 */
using System.Drawing;

using OpenTK;

using FarseerPhysics.Dynamics;

using DortaZa.WorldObjects;

namespace DortaZa
{
	/// <summary>
	/// Buff effect that keeps an object (a sprite and/or light) on the buffed actor while the
	/// buff lasts.
	/// </summary>
	public class AttachedBuffEffect : IBuffEffect
	{
		private AttachedBuffEffectObject obj;
		private Vector2 offset;

		public AttachedBuffEffect(AttachedBuffEffectObject obj, Vector2 offset)
		{
			this.obj = obj;
			this.offset = offset;
		}

		public void Start(WorldActor actor)
		{
			obj.Position = actor.Position + offset;
			EnemyHiveMind.Instance.BaseWorld.Place(obj.Position.X, obj.Position.Y, obj, false);
		}

		public void Update(int ms, WorldActor actor)
		{
			// Only the position changes here; the object is placed in the world once, in Start.
			obj.Position = actor.Position + offset;
		}

		public void Stop(WorldActor actor)
		{
			obj.Stop();
		}
	}

	/// <summary>
	/// The object an AttachedBuffEffect moves along with its actor; it leaves the world on its
	/// next update once stopped.
	/// </summary>
	public class AttachedBuffEffectObject : WorldObject
	{
		private RectangleF size;
		private RectangleF bounds;
		private Sprite sprite;
		private Light light;
		private Color color;
		private int layer;
		private bool stopped;

		public override RectangleF Size { get { return size; } }
		public override RectangleF Bounds { get { return bounds; } }
		public override int Layer { get { return layer; } }
		public override Sprite Sprite { get { return sprite; } }
		public override Color SpriteColor { get { return color; } }
		public override Light Light { get { return light; } }
		public override Body PhysicsBody { get { return null; } }
		public override ShadowShape[] Shadows { get { return null; } }
		public override Vector2 Position { get; set; }

		public AttachedBuffEffectObject(Sprite sprite, Light light, Color color, int layer)
		{
			this.sprite = sprite;
			this.light = light;
			this.color = color;
			this.layer = layer;
			// size is still an empty rectangle here, so the first bounds reflect only the light
			// until the sprite's first reported change.
			bounds = WorldDoodad.SetBounds(size, bounds, null, light);
		}

		public void Stop()
		{
			stopped = true;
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
			if (sprite != null && sprite.Update(ms))
			{
				// The size rectangle is the sprite frame scaled, with X and Y taken from the
				// scaled origin.
				size.X = sprite.Origin.X * sprite.Scale;
				size.Y = sprite.Origin.Y * sprite.Scale;
				size.Width = sprite.Frame.Width * sprite.Scale;
				size.Height = sprite.Frame.Height * sprite.Scale;
				bounds = WorldDoodad.SetBounds(size, bounds, null, light);
			}
			return stopped;
		}
	}
}
