/*
 * Moving projectile backed by a physics body whose linear velocity is its direction. The
 * constructor fixes damage, scaled speed, category and an optional behaviour, then creates the
 * body with the behaviour's hit function and the kill callback. Each Update either lets the
 * behaviour decide when it ends or counts down a 5000 ms lifetime, then picks the sprite nearest
 * the flight angle. The projectile ends when a killing hit sets Finished or the time runs out. On
 * destroy it plays its hit sound and leaves a destroy effect for its current direction.
 */
using System;
using System.Drawing;

using OpenTK;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

using DortaZa.Audio;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects
{
    public class WorldProjectile : WorldObject
    {
        RectangleF size;
        /// <summary>
        /// A killing OnHit sets this to the attacker, and any non-null value ends the projectile on
        /// the next Update.
        /// </summary>
        public WorldObject Finished;

        Sprite[] sprites;
        Sprite[] destroySprites;
        IProjectileBehavior behavior;
        Sound hitSnd;
        Light light;
        Body body;

        int direction;

        /// <summary>
        /// Remaining lifetime in milliseconds, counted down only when there is no behaviour.
        /// </summary>
        protected int ttl;

        public override RectangleF Size { get { return size; } }
        /// <summary>
        /// Bounds and Size share one rectangle, updated only when the sprite animation changes.
        /// </summary>
        public override RectangleF Bounds { get { return size; } }

        public override int Layer { get { return 20; } }

        public override Light Light { get { return light; } }

        public override Color SpriteColor { get { return Color.White; } }

        public override Vector2 Position
        {
            get { return body.Position; }
            set { body.Position = value; }
        }

        public Vector2 Direction
        {
            get { return body.LinearVelocity; }
            set { body.LinearVelocity = value; }
        }

        public void SetDirection(float dx, float dy)
        {
            Vector2 normalized = new Vector2(dx, dy);
            normalized.Normalize();
            // Only the heading of (dx, dy) is used; the magnitude comes from Speed.
            Direction = normalized * Speed;
        }

        public float Speed { get; set; }
        public int Damage { get; set; }

        public override Sprite Sprite { get { return sprites[direction]; } }

        public override ShadowShape[] Shadows { get { return null; } }

        public override Body PhysicsBody { get { return body; } }

        public Sound HitSound { get { return hitSnd; } }
        public IBuff HitBuff { get; set; }

        public ActorCategory ActorCategory { get; private set; }
        public WorldObject Owner { get; private set; }
        public Action<WorldObject> OnKill { get; private set; }

        public WorldProjectile(bool husk, Sprite[] sprites, Sprite[] destroySprites, int damage, float speed, WorldObject owner, float collisionSize,
            Sound hitSound, IProjectileBehavior behavior = null, Light light = null, Action<WorldObject> onKill = null)
        {
            this.behavior = behavior;

            this.sprites = sprites;
            this.destroySprites = destroySprites;

            this.size = new RectangleF(0f, 0f, 0f, 0f);

            this.Finished = null;
            this.Damage = damage;
            // Speed is stored divided by 200, so a type speed of 400 gives a velocity length of 2
            // through SetDirection.
            this.Speed = speed * (1f / 200f);
            this.ttl = 5000;

            this.hitSnd = hitSound;

            this.light = light;

            this.OnKill = onKill;

            if (husk)
            {
                // A husk keeps its visuals and collision but deals no damage.
                this.Damage = 0;
            }

            this.Owner = owner;

            Func<WorldProjectile, bool> onCollide = null;

            // Category comes from an owning actor and is None otherwise. A behaviour with a
            // non-null Category overrides both.
            var category = ActorCategory.None;
            var actor = owner as WorldActor;
            if (actor != null)
            {
                category = actor.Category;
            }
            if (behavior != null)
            {
                if (behavior.Category != null)
                {
                    category = behavior.Category.Value;
                }

                onCollide = behavior.GetProjectileHitFunction();
            }
            this.ActorCategory = category;

            // The body must exist before behavior.Initialize, since Position and Direction read
            // and write it.
            this.body = PhysicsSystem.CreateProjectileBody(this, collisionSize, onCollide, onKill);

            if (behavior != null)
            {
                behavior.Initialize(this, husk);
            }
        }

        public override void Activate()
        {
        }
        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }

        protected override bool OnHit(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            if (canKill)
            {
                Finished = attacker;
            }
            return base.OnHit(attacker, dmg, buff, canKill);
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (behavior != null)
            {
                behavior.OnDestroy(worldNode);
            }

            if (hitSnd != null)
            {
                hitSnd.Play3D(this.Position, false, 3.5f);
            }

            // The destroy effect uses the facing from the last Update, and a null slot places
            // nothing.
            var destroyer = destroySprites[direction];
            if (destroyer != null)
            {
                worldNode.Place(Position.X, Position.Y, new WorldEffect(Position, destroyer, Layer, null), false);
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (behavior != null)
            {
                // A behaviour returning true ends the projectile at once, before direction and
                // size are updated.
                if (behavior.Update(ms, this, body))
                {
                    return true;
                }
            }
            else
            {
                ttl -= ms;
            }

            float angle = (float)Math.Atan2(Direction.Y, Direction.X) + MathHelper.Pi;
            // This uses the same rounding as the actor facing, but with sprites.Length sectors.
            // With 16 sprites each sector is pi/8, and heading (1, 0) gives angle pi, then 8 +
            // 0.5, then index 8.
            direction = (int)((angle / ((MathHelper.Pi * 2f) / sprites.Length)) - 0.5f + 1f) % sprites.Length;

            if (this.Sprite.Update(ms))
            {
                size.X = this.Sprite.Origin.X * this.Sprite.Scale;
                size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;

                size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
                size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
            }

            return Finished != null || ttl <= 0;
        }
    }
}
