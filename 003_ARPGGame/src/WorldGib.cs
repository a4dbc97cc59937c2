/*
 * Spawns and animates short-lived debris that flies outward from a point, bounces off geometry,
 * spins, fades and trails particles. SpawnGibs picks a world node and places a burst of WorldGib
 * objects; each gib then moves itself in Update until its lifetime runs out and Update returns
 * true. The static AliveGibs counter is shared by all gibs: the constructor raises it, Dispose
 * lowers it, and both SpawnGibs and Update read it to cut work when many gibs exist. Collision
 * uses a ray cast per step, not a physics body.
 */
#region Using Statements
using System;
using System.Drawing;

using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

using DortaZa;
using DortaZa.WorldObjects;

using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;

using Color = DortaZa.Color;
#endregion

namespace ARPGGame
{
    public class WorldGib : WorldObject
    {
        RectangleF size, bounds;
        Sprite sprite;
        Color color;
        Vector2 direction;
        float rotSpeed;

        Sprite particle;
        Color particleColor;
        int fadeFrom, time;
        int spawnCounter;

        /// <summary>
        /// Count of constructed gibs not yet disposed; above 100 the spawn power is halved and ray
        /// casts are skipped, and above 500 spawning stops.
        /// </summary>
        public static int AliveGibs = 0;
        public static void SpawnGibs(Vector2 pos, GibStyle gibStyle, float power, WorldNode node = null)
        {
            // Don't spawn if we have disabled gibs.
            if (ARPGGame.Instance != null && !ARPGGame.Instance.ShowGibs) return;

            Random random = EnemyHiveMind.Random;

            // The random factor runs from 0.75 to 1.24 because Next excludes its upper bound.
            float power2 = (random.Next(75, 125) / 100f) * power;

            if (AliveGibs > 500)
            {
                return;
            }
            if (AliveGibs > 100)
            {
                power2 /= 2;
            }

            power2 *= gibStyle.Power;
            pos += gibStyle.Origin;

            // Find a node if required.
            if (node == null)
                node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(pos.X, pos.Y, 0);

            // Spawn gibs.
            for (int idx = 0; idx < (int)(8 * power2); idx++)
            {
                // The gib count is (int)(8 * power2): power 1, factor 1.00 and style Power 1 give
                // 8 gibs, or 4 once more than 100 are alive.
                double a = random.NextDouble() * Math.PI * 2.0;

                Vector2 dir = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
                // Base speed is 2.5 before the random factor here and the style Speed applied in
                // the constructor.
                dir *= 1.5f * 5f / 3f;
                dir *= (float)random.Next(75, 125) / 100f;

                // The start point is offset along the same angle by up to Spread, so gibs start
                // spread out in their direction of travel.
                Vector2 p = pos + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * ((float)random.NextDouble() * gibStyle.Spread);

                node.Place(p.X, p.Y, new WorldGib(p, dir, power2 * 0.25f, gibStyle), false);
            }
        }

        public override Light Light
        {
            get
            {
                return null;
            }
        }

        public override RectangleF Size
        {
            get
            {
                return size;
            }
        }

        public override RectangleF Bounds
        {
            get
            {
                return bounds;
            }
        }

        public override Sprite Sprite
        {
            get
            {
                return sprite;
            }
        }

        public override ShadowShape[] Shadows
        {
            get
            {
                return null;
            }
        }

        public override Color SpriteColor
        {
            get
            {
                return color;
            }
        }

        public override int Layer
        {
            get
            {
                return 20;
            }
        }

        public override Body PhysicsBody
        {
            get
            {
                return null;
            }
        }

        public override Vector2 Position
        {
            get;
            set;
        }

        public float Rotation
        {
            get;
            private set;
        }

        public WorldGib(Vector2 pos, Vector2 dir, float rotSpeed, GibStyle style)
        {
            Position = pos;
            direction = dir * style.Speed;
            particle = style.Particle;
            particleColor = style.ParticleColor;
            // Lifetime is 500 to 749 ms scaled by Life; fading covers the last third, e.g. time
            // 600 gives fadeFrom 200.
            time = (int)(EnemyHiveMind.Random.Next(500, 750) * style.Life);
            fadeFrom = time / 3;
            spawnCounter = 0;

            if (!style.NoRotation)
            {
                Rotation = (float)(EnemyHiveMind.Random.NextDouble() * Math.PI * 2f);
                this.rotSpeed = rotSpeed;
                if (EnemyHiveMind.Random.Next(2) == 0)
                    this.rotSpeed *= -1;
            }
            else
            {
                Rotation = 0f;
                this.rotSpeed = 0f;
            }

            size = bounds = new RectangleF(0, 0, 0, 0);

            if (style.Gibs.Length > 0)
            {
                // Uses the Copy of a randomly chosen style sprite; if Gibs is empty, sprite stays
                // null and size and bounds stay zero.
                sprite = style.Gibs[EnemyHiveMind.Random.Next(style.Gibs.Length)].Copy();

                size.X = sprite.Origin.X * sprite.Scale;
                size.Y = sprite.Origin.Y * sprite.Scale;
                size.Width = sprite.Frame.Width * sprite.Scale;
                size.Height = sprite.Frame.Height * sprite.Scale;

                bounds = WorldDoodad.SetBounds(size, bounds, null, null);
            }

            color = Color.White;

            AliveGibs++;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // direction is in units per second, so ms / 1000 scales it to this step.
            Vector2 newPos = Position + direction * ms / 1000.0f;

            // Performance fix
            if (AliveGibs > 100)
            {
                Position = newPos;
            }
            else
            {
                // With 100 or fewer gibs alive, the move is ray cast so the gib stops at geometry.
                RaycastResult result = PhysicsSystem.RayCastTo(Position.X, Position.Y, newPos.X, newPos.Y);
                if (!result.Hit)
                {
                    Position = newPos;
                }
                else
                {
                    Position = result.HitPosition;
                    // Reflects the velocity about the hit normal and keeps a quarter of it:
                    // direction (4,0) against normal (-1,0) becomes (-1,0).
                    direction = (direction - 2.0f * Vector2.Dot(direction, result.HitNormal) * result.HitNormal) * 0.25f;
                }
            }

            // Prepare stuff.
            spawnCounter -= ms;
            time -= ms;
            if (rotSpeed != 0) Rotation += rotSpeed * ms / 100f;
            // Alpha falls linearly over the last third: with fadeFrom 200, time 100 gives alpha
            // 127.
            if (time < fadeFrom) color.A = (byte)((float)time / (float)fadeFrom * 255);

            // Draw a particle.
            if (spawnCounter <= 0 && particle != null)
            {
                // The next particle comes 25 to 174 ms later, and its alpha follows the gib's
                // current fade.
                spawnCounter += 25 + EnemyHiveMind.Random.Next(150);
                Vector2 pos = Position;
                particleColor.A = color.A;
                worldNode.Place(pos.X, pos.Y, new Particle(pos, Vector2.Zero, particle.Copy(), 20, particleColor), false);
            }

            if (Sprite != null && Sprite.Update(ms))
            {
                // Refreshes size from the current frame whenever Sprite.Update returns true.
                size.X = Sprite.Origin.X * Sprite.Scale;
                size.Y = Sprite.Origin.Y * Sprite.Scale;
                size.Width = Sprite.Frame.Width * Sprite.Scale;
                size.Height = Sprite.Frame.Height * Sprite.Scale;
            }

            return time <= 0;
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
            // Zeroing time makes the next Update return true.
            time = 0;
        }

        private bool disposed = false;
        public override void Dispose()
        {
            // The flag keeps AliveGibs from being decremented more than once for the same gib.
            if (disposed) return;
            disposed = true;
            AliveGibs--;
        }
    }
}
