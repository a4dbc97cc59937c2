/*
 * World object whose position lives in a physics body and whose game rules come from a behavior
 * object. Collision, separation, hit, update and destroy events are passed on to the behavior, so
 * one item class serves any behavior. On destruction it can leave a WorldEffect playing a destroy
 * sprite at its spot, and Dispose frees the physics body.
 */
using System.Drawing;

using OpenTK;
using FarseerPhysics.Dynamics;
using DortaZa.WorldObjects.WorldItemBehaviors;

namespace DortaZa.WorldObjects
{
    public class WorldItem : WorldObject
    {
		private RectangleF size;
		private RectangleF bounds;

		private Sprite destroySprite;

		public Sprite sprite;
		private ShadowShape[] shadows;
		public Light light;

		private Body body;

		public override RectangleF Size
		{
			get { return size; }
		}

		public override RectangleF Bounds
		{
			get { return bounds; }
		}

		public override int Layer
		{
			// Draw layer comes from the behavior, so two items with the same sprite can sort
			// differently.
			get { return Behavior.Layer; }
		}

		public override Color SpriteColor
		{
			get { return Color.White; }
		}

		public override Vector2 Position
		{
			// Reading or writing the position goes through the body, so it works only once the
			// constructor has created it.
			get { return body.Position; }
			set
			{
				body.Position = value;
			}
		}

		public override Sprite Sprite
		{
			get { return sprite; }
		}

		public override ShadowShape[] Shadows
		{
			get { return shadows; }
		}

		public override Body PhysicsBody
		{
			get { return body; }
		}

		public IWorldItemBehavior Behavior
		{
			get;
			private set;
		}

		public override Light Light
		{
			get { return light; }
		}

		public WorldItem(Sprite sprite, Sprite destroySprite, IWorldItemBehavior behavior, CollisionModel collision, ShadowShape[] shadows, Light light)
		{
			this.sprite = sprite;
			this.destroySprite = destroySprite;
			// Size and bounds stay empty until Update first reports a sprite change.
			this.size = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
			this.bounds = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);

			this.shadows = shadows;
			this.light = light;

			Behavior = behavior;
			// The behavior is initialized before the body exists, so it must not use Position or
			// PhysicsBody there.
			Behavior.Initialize(this);
			body = PhysicsSystem.CreateItemBody(this, collision);
		}

		public bool OnCollision(WorldActor actor)
		{
			return Behavior.OnCollision(actor, this);
		}

		public void OnSeparation(WorldActor actor)
		{
			Behavior.OnSeparation(actor, this);
		}

        protected override bool OnHit(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            return Behavior.OnHit(attacker, this, dmg);
        }

		public void Destroy()
		{
			// Removes the item through the world reached from EnemyHiveMind.Instance, which must
			// be set up already.
			EnemyHiveMind.Instance.BaseWorld.Remove(this);
		}

        public override void Activate()
        {
			
        }

        public override void Deactivate()
        {
			
        }

		protected override void OnDestroy(WorldNodeLeaf worldNode)
		{
			Behavior.OnDestroy(worldNode, this);
			if (destroySprite != null)
			{
				// The effect uses the item's position and layer, read before Dispose frees the
				// body.
				worldNode.Place(Position.X, Position.Y, new WorldEffect(Position, destroySprite, Layer), false);
			}
		}

		public override void Dispose()
		{
			PhysicsSystem.DestroyBody(body);
		}

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if(Sprite.Update(ms))
            {
		        size.X = Sprite.Origin.X * Sprite.Scale;
			    size.Y = Sprite.Origin.Y * Sprite.Scale;
			    size.Width = Sprite.Frame.Width * Sprite.Scale;
			    size.Height = Sprite.Frame.Height * Sprite.Scale;
			    // Bounds are rebuilt from the new size together with shadows and light.
			    bounds = WorldDoodad.SetBounds(size, bounds, shadows, light);
		    }

			// The result comes from the behavior, so the behavior decides what the item's update
			// reports.
			return Behavior.OnUpdate(ms, worldNode, this);
		}

        public override bool IsStatic()
        {
            // A moving body or an animated sprite makes the item non-static; otherwise the
            // behavior decides.
            if (body != null && !body.IsStatic) return false;
            if (Sprite.FrameCount > 1) return false;
            return Behavior.IsStatic();
        }
    }
}
