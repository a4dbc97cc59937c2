/*
 * Provides a factory for particle effects (lines, rings, bursts and timed spawners) that shares
 * one random generator and one world node. The most recently constructed instance is exposed
 * through the static Instance field. Line and ring spawns place particles directly into the stored
 * node, while bursts and spawners resolve the depth-0 container for the spawn point. Update moves
 * the stored node one step toward the root on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using Color = DortaZa.Color;

namespace ARPGGame
{
    class ParticleSystem
    {
        public static ParticleSystem Instance;
        Random rnd;
        DortaZa.WorldNode world;

        public ParticleSystem(DortaZa.WorldNode world)
        {
            // Each construction replaces Instance, so callers reach only the latest system.
            Instance = this;
            rnd = new Random();
            this.world = world;
        }


        public void SpawnParticleLine(Vector2 p1, Vector2 p2, DortaZa.Sprite sprite, int density, float speed, float jitter, int layer)
        {
            SpawnParticleLine(p1, p2, sprite, density, speed, jitter, layer, Color.White);
        }
        public void SpawnParticleLine(Vector2 p1, Vector2 p2, DortaZa.Sprite sprite, int density, float speed, float jitter, int layer, Color color)
        {
            Vector2 dir = p2 - p1;
            float dist = dir.Length;
            dir /= dist;

            // Particles are spaced 1/density apart. From (0,0) to (10,0) with density 2, dist is
            // 10 and num is 20, and each step advances p1 by 0.5.
            float num = dist * density;

            Vector2 add = dir / density;

            for (int i = 0; i < num; i++)
            {
                // Each particle gets a random heading with magnitude speed, independent of the
                // line's direction.
                float rand = (float)(rnd.NextDouble() * Math.PI * 2);
                Vector2 pos = new Vector2(p1.X + ((float)rnd.NextDouble() - 0.5f) * 2 * jitter, p1.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * jitter);
                Vector2 vel = new Vector2((float)Math.Cos(rand) * speed, (float)Math.Sin(rand) * speed);
                Particle particle = new Particle(new Vector2(pos.X, pos.Y), vel, sprite.Copy(), layer, color);
                world.Place(pos.X, pos.Y, particle, false);
                p1 += add;
            }
        }
        public void SpawnParticleRing(Vector2 pos, float radius, DortaZa.Sprite sprite, int num, float speed, float jitter, int layer)
        {
            for (int i = 0; i < num; i++)
            {
                // Angles are evenly spaced: num 4 gives 0, π/2, π and 3π/2, and each particle
                // moves outward along its own angle.
                float angle = (float)Math.PI * 2 / num * i;
                Vector2 spwnPos = new Vector2(pos.X + (float)Math.Cos(angle) * radius + ((float)rnd.NextDouble() - 0.5f) * 2 * jitter, pos.Y + (float)Math.Sin(angle) * radius + ((float)rnd.NextDouble() - 0.5f) * 2 * jitter);
                Vector2 vel = new Vector2((float)Math.Cos(angle) * speed, (float)Math.Sin(angle) * speed);
                Particle particle = new Particle(new Vector2(spwnPos.X, spwnPos.Y), vel, sprite.Copy(), layer);
                world.Place(spwnPos.X, spwnPos.Y, particle, false);
            }
        }
        public void SpawnParticles(Vector2 pos, DortaZa.Sprite sprite, Vector2 direction, int min, int max, float speed, float spread, int layer = 25,int startTime=0, List<Particle> addTo=null, Color? color = null)
        {
            spread *= speed;
            direction.Normalize();
            direction.X *= speed;
            direction.Y *= speed;

            if (float.IsNaN(direction.X) || float.IsNaN(direction.Y))
                direction.X = direction.Y = 0;

            Vector2 modDir = new Vector2();

            DortaZa.WorldNode realWorld = world.GetContainerAtDepth(pos.X, pos.Y, 0);

            // Random.Next excludes the upper bound, so min 3 and max 6 yield 3, 4 or 5 particles.
            int num = rnd.Next(min, max);
            for (int j = 0; j < num; j++)
            {
                modDir.X = direction.X + ((float)rnd.NextDouble() - 0.5f) * 2 * spread;
                modDir.Y = direction.Y + ((float)rnd.NextDouble() - 0.5f) * 2 * spread;
                var spr = sprite.Copy();
                // Advancing the copy also shortens the particle's life, because Particle derives
                // its lifetime from the sprite's remaining time.
                if (startTime > 0)
                    spr.Update(startTime);
                Particle particle = new Particle(new Vector2(pos.X,pos.Y), new Vector2(modDir.X, modDir.Y), spr, layer, color ?? Color.White);
                realWorld.Place(pos.X, pos.Y, particle, false);
                // Callers may pass a list to collect the created particles.
                if (addTo != null)
                    addTo.Add(particle);
            }
        }

        public ParticleSpawner SpawnParticleSpawner(Vector2 pos, float posSpread, DortaZa.Sprite sprite, Vector2 direction, float dirSpread, float speed, int time, int spawnRate, int layer = 25, DortaZa.WorldObjects.Light light = null)
        {
            ParticleSpawner spawner = new ParticleSpawner(world, new Vector2(pos.X, pos.Y), posSpread, sprite, direction, dirSpread, speed, time, spawnRate, layer, light, rnd);
            world.Place(pos.X, pos.Y, spawner, false);
            return spawner;
        }

        public void Update(int ms)
        {
            // Repeated calls climb until the stored node has no parent, so later line and ring
            // spawns use the root.
            if (world.Parent != null)
                world = world.Parent;
        }
    }
}
