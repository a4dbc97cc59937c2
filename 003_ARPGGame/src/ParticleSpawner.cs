/*
 * Implements an invisible world object that emits Particle instances at a fixed interval around a
 * point for a limited time. It carries an optional light while enabled. Each Update subtracts
 * elapsed ms from both the spawn countdown and the remaining time. It then emits as many particles
 * as the countdown covers, each with its own sprite copy and a randomized position and velocity.
 * Clearing Enabled pauses both countdowns, and Stop ends the spawner on its next Update.
 */
using FarseerPhysics.Dynamics;
using System;
using System.Drawing;
using DortaZa;
using Color = DortaZa.Color;
using DortaZa.WorldObjects;
using OpenTK;

namespace ARPGGame
{
    public class ParticleSpawner : DortaZa.WorldObjects.WorldObject
    {
        Light light;
        DortaZa.WorldNode world;
        float posSpread;
        DortaZa.Sprite sprite;
        Vector2 direction;
        float dirSpread;
        int time;
        int spawnRate;
        int layer;
        Random rnd;

        int spawnCounter;
        public bool Enabled;
        RectangleF size;

        public ParticleSpawner(DortaZa.WorldNode world, Vector2 pos, float posSpread, DortaZa.Sprite sprite, Vector2 direction, float dirSpread, float speed, int time, int spawnRate, int layer, Light light, Random rnd)
        {
            this.light = light;
            // Particles go into the depth-0 container for the spawn point rather than into the
            // node passed in.
            this.world = world.GetContainerAtDepth(pos.X, pos.Y, 0);
            this.Position = pos;
            this.posSpread = posSpread;
            this.sprite = sprite;
            this.direction = direction;
            // Spread is scaled by speed so the random jitter stays proportional to the base
            // velocity.
            this.dirSpread = dirSpread * speed;
            this.time = time;
            this.spawnRate = spawnRate;
            this.layer = layer;
            this.rnd = rnd;

            // The first emission happens after one full spawnRate interval, not immediately.
            spawnCounter = spawnRate;

            this.direction.Normalize();
            this.direction.X *= speed;
            this.direction.Y *= speed;
            // Normalizing a zero direction yields NaN, so the direction is zeroed and particles
            // then move only by the random spread.
            if (float.IsNaN(this.direction.X) || float.IsNaN(this.direction.Y))
                this.direction.X = this.direction.Y = 0;

            size = new RectangleF(0, 0, 1, 1);
            size = WorldDoodad.SetBounds(size, size, null, light);

            Enabled = true;
        }

        /// <summary>
        /// Spawns particles while enabled and counts down the remaining time
        /// </summary>
        /// <param name="ms">Time in MS since last update</param>
        public override bool Update(int ms, DortaZa.WorldNodeLeaf worldNode)
        {
            if (Enabled)
            {
                spawnCounter -= ms;
                time -= ms;

                // Catches up on missed intervals. With spawnRate 20, a fresh counter and a 50 ms
                // frame, the counter goes -30, -10, 10, which emits two particles and carries 10
                // ms over.
                while (spawnCounter <= 0)
                {
                    spawnCounter += spawnRate;

                    // Offsets are uniform in [-posSpread, posSpread] on each axis, and the
                    // velocity offsets below follow the same rule with dirSpread.
                    Vector2 pos = new Vector2(Position.X + ((float)rnd.NextDouble() - 0.5f) * 2 * posSpread, Position.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * posSpread);
                    Vector2 dir = new Vector2(direction.X + ((float)rnd.NextDouble() - 0.5f) * 2 * dirSpread, direction.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * dirSpread);
                    Particle particle = new Particle(pos, dir, sprite.Copy(), layer);
                    world.Place(pos.X, pos.Y, particle, false);
                }
            }
            // Time only decreases while the spawner is enabled, so a disabled spawner never
            // finishes unless Stop is called.
            return time <= 0;
        }

        public void Stop()
        {
            time = 0;
        }

        public override Light Light { get { return (Enabled ? light : null); } }
        public override Vector2 Position { get; set; }

        public override RectangleF Size
        {
            get { return size; }
        }

        public override RectangleF Bounds
        {
            get { return size; }
        }

        public override Sprite Sprite
        {
            get { return null; }
        }

        public override ShadowShape[] Shadows
        {
            get { return null;  }
        }

        public override Body PhysicsBody
        {
            get { return null; }
        }

        public override Color SpriteColor
        {
            get { return Color.White; }
        }

        public override int Layer
        {
            get { return -100; }
        }

        public override void Activate() { }

        public override void Deactivate() {}

        public override void Dispose() { }
    }
}
