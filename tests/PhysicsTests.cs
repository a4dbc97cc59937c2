/*
 * Checks collision, sensors, category filtering and ray casts in the physics system. Each test
 * gets a new PhysicsSystem, and bodies are made through PhysicsSystem.CreateDoodadBody and placed
 * on the x axis. Box is a 1 by 1 square centred on its body, and with collisionResponse false it
 * serves as a non-blocking zone. Ball is a circle of radius 0.25. Run advances the world in 16 ms
 * steps, each a BeginStep followed by a FinishStep.
 */
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using FarseerPhysics.Dynamics;
using OpenTK;
using Xunit;

namespace Tests
{
    public class PhysicsTests
    {
        private readonly PhysicsSystem physics = new PhysicsSystem(null);

        private static CollisionModel Box(bool collisionResponse, bool shootThrough)
        {
            var model = new CollisionModel(collisionResponse, true, shootThrough, 0f, 1f);
            model.AddPolygon(new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) });
            return model;
        }

        private static CollisionModel Ball()
        {
            var model = new CollisionModel(true, false, false, 0f, 1f);
            model.AddCircle(Vector2.Zero, 0.25f);
            return model;
        }

        private static Body Place(CollisionModel model, WorldObject owner, float x)
        {
            Body body = PhysicsSystem.CreateDoodadBody(owner, model);
            body.Position = new Vector2(x, 0f);
            return body;
        }

        // Moves at 5 units a second for 16 ms steps.
        private Body Launch(int steps)
        {
            Body ball = Place(Ball(), new WorldLight(null), 0f);
            // 0.005 units per ms gives 0.08 units per 16 ms step, or 8 units over 100 steps.
            PhysicsSystem.ApplyLinearVelocity(ball, 0.005f, 0f);
            Run(steps);
            return ball;
        }

        private void Run(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                physics.BeginStep(16);
                physics.FinishStep();
            }
        }

        [Fact]
        public void StaticWallStopsMovingBody()
        {
            Place(Box(true, false), null, 3f);

            Body ball = Launch(100);

            // The wall at 3 has its near face at 2.5, so the ball's 0.25 radius stops its centre
            // at 2.25.
            Assert.Equal(2.25f, ball.Position.X, 2);
        }

        [Fact]
        public void SensorReportsWithoutBlocking()
        {
            Body zone = Place(Box(false, false), null, 3f);

            // After 37 steps the ball's centre is at 2.96 and its front edge at 3.21, inside the
            // zone from 2.5 to 3.5.
            Body ball = Launch(37);
            var inside = new List<WorldObject>();
            PhysicsSystem.ForeachContact(zone, (obj, normal) => { inside.Add(obj); return true; });
            Run(63);

            Assert.Equal(new[] { (WorldObject)ball.UserData }, inside);
            // The sensor does not block: after 100 steps in all, the ball is past 7, close to the
            // free 8 units.
            Assert.True(ball.Position.X > 7f);
        }

        [Fact]
        public void CategoriesFilterCollisions()
        {
            Body shootThrough = Place(Box(true, true), null, 3f);
            Place(Box(true, false), null, 6f);

            Body ball = Place(Ball(), null, 0f);
            // A Cat5 ball passes the shoot-through box at 3 but still hits the solid box at 6.
            ball.CollisionCategories = Category.Cat5;
            PhysicsSystem.ApplyLinearVelocity(ball, 0.005f, 0f);
            Run(100);

            Assert.True(PhysicsSystem.IsShootThrough(shootThrough));
            // The solid box's near face at 5.5, minus the 0.25 radius, gives 5.25.
            Assert.Equal(5.25f, ball.Position.X, 2);
        }

        [Fact]
        public void RayCastReturnsNearestHit()
        {
            Place(Box(true, false), new WorldLight(null), 6f);
            Body near = Place(Box(true, false), new WorldLight(null), 3f);

            // The ray runs from the origin to (10, 0), with no ball placed.
            RaycastResult hit = PhysicsSystem.RayCastTo(0f, 0f, 10f, 0f);

            Assert.Same(near, hit.HitBody);
            Assert.Equal(2.5f, hit.HitPosition.X, 3);
            Assert.Equal(-1f, hit.HitNormal.X, 3);
            // Dist is the fraction of the ray's length to the hit: 2.5 / 10 = 0.25.
            Assert.Equal(0.25f, hit.Dist, 3);
        }
    }
}
