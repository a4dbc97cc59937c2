/*
 * World object for a moving actor. Its physics body holds position and velocity, and its
 * IActorBehaviour supplies size, layer, sprite, category and damage handling. Each Update runs the
 * behaviour first and then, unless attacking, copies the body's velocity into MoveDirection, which
 * the behaviour reads on the next frame to pick its facing. Activation toggles the body only when
 * the behaviour allows deactivation.
 */
using System.Collections.Generic;
using System.Drawing;

using OpenTK;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects
{
    public class WorldActor : WorldObject
    {
        RectangleF bounds;

        Vector2 moveDir;

        Light light;

        Body body;

        public override RectangleF Bounds { get { return bounds; } }

        public override RectangleF Size { get { return Behavior.Size; } }
        public override int Layer { get { return Behavior.Layer; } }

        public override Color SpriteColor { get { return Behavior.SpriteColor; } }

        public override Body PhysicsBody { get { return body; } }
        public override ShadowShape[] Shadows { get { return null; } }

        public bool Attacking
        {
            get { return Behavior.Attacking; }
        }

        public override Vector2 Position
        {
            get { return body.Position; }
            set { body.Position = value; }
        }

        public Vector2 MoveDirection { get { return moveDir; } }

        public ActorCategory Category { get { return Behavior.Category; } }

        public IActorBehaviour Behavior { get; set; }
        
        public override Sprite Sprite { get { return Behavior.Sprite; } }

        public override Light Light
        {
            get { return this.light; }
        }

        public bool Dead { get; private set; }

        public bool IsDisposed { get { return this.body.IsDisposed; } }

        public WorldActor(Dictionary<string, Sprite> sprites, CollisionModel collision, IActorBehaviour behaviour, Light light)
        {
            // The initial heading is +X until the first Update copies the body's velocity.
            this.moveDir = new Vector2(1f, 0f);

            this.light = light;

            this.body = PhysicsSystem.CreateActorBody(this, collision);

            this.Behavior = behaviour;
            this.Behavior.Initialize(this, sprites);

            // Bounds are computed after Initialize because Size reads Behavior.Size, which
            // PassiveActorBehaviour fills in Initialize through RefreshSize.
            this.bounds = WorldDoodad.SetBounds(this.Size, this.bounds, null, light);
        }

        public override void Activate()
        {
            // Actors whose behaviour disallows deactivation keep their body enabled through both
            // Activate and Deactivate.
            if (this.Behavior.AllowDeactivate)
            {
                PhysicsSystem.EnableBody(body);
            }
        }

        public override void Deactivate()
        {
            if (this.Behavior.AllowDeactivate)
            {
                PhysicsSystem.DisableBody(body);
            }
        }

        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }

        protected override bool OnHit(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            return Behavior.Damaged(attacker, dmg, buff, canKill);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // The behaviour sees the MoveDirection from the previous frame, because it is
            // refreshed only after this call.
            bool result = Behavior.Update(ms, this, body);

            // While attacking, MoveDirection keeps its pre-attack value, so the facing used by the
            // behaviour stays fixed during the attack.
            if (!Attacking) 
            {
                this.moveDir.X = body.LinearVelocity.X;
                this.moveDir.Y = body.LinearVelocity.Y;
            }

            return result;
        }

        public void Attack()
        {
            Behavior.Attack(this);
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Dead is set before the behaviour's destroy hook runs.
            this.Dead = true;
            this.Behavior.OnDestroy(worldNode);
        }

        public virtual bool OnCollision(WorldObject worldObject, Vector2 normal)
        {
            return Behavior.OnCollision(worldObject, normal);
        }
    }
}
