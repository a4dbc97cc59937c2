/*
 * A falling meteor that moves in a straight line from its start position to its target over 1200
 * ms, leaving a particle trail, and then explodes. On impact it shakes the camera and spawns an
 * explosion with light and sound. When dmg is positive, it also damages objects in a square of
 * half-width splash around the target, with linear falloff. A candidate is hit only if a ray from
 * the meteor toward it, filtered by Splash, first reaches that candidate's own body. Actors in the
 * same Category as the owner take no damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa;
using DortaZa.WorldObjects;
using OpenTK;
using System.Drawing;
using DortaZa.Audio;

namespace ARPGGame.Behaviors
{
    public class Meteor : WorldObject
    {
        private RectangleF size;
        private int layer;
        private Vector2 pos;
        private Sprite sprite;
        private Sprite particle;
        private Sound hitSnd;

        private Vector2 startPos, endPos;
        /// <summary>
        /// Unit direction of travel, also used as the direction of the trail particles.
        /// </summary>
        private Vector2 tailDir;
        /// <summary>
        /// Milliseconds since creation; drives both the position and the moment of impact.
        /// </summary>
        private int life;
        /// <summary>
        /// Milliseconds to the next trail burst: the first comes after 50 ms, then one every 25 ms.
        /// </summary>
        private int trailCounter;
        private float splash;
        private int dmg;
        private WorldActor owner;
        private Light explodeLight;
        /// <summary>
        /// The object currently tested for splash damage, so Splash can tell it apart from
        /// everything else on the ray.
        /// </summary>
        private WorldObject lookingFor;

        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return null; }
        }

        public override DortaZa.Color SpriteColor
        {
            get { return DortaZa.Color.White; }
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
            get { return layer; }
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

        public Meteor(int dmg, WorldActor owner, Vector2 targetPos, Vector2 sPos, Sprite sprite, Sprite particle, float splash, int layer,
            Light explodeLight, Sound hitSnd)
        {
            this.dmg = dmg;
            this.owner = owner;
            this.hitSnd = hitSnd;
            this.splash = splash;
            this.pos = sPos;
            this.startPos = sPos;
            this.endPos = targetPos;
            this.tailDir = targetPos - sPos;
            this.tailDir.Normalize();
            this.explodeLight = explodeLight;
            life = 0;
            trailCounter = 50;
            this.particle = particle;
            this.sprite = sprite;
            this.layer = layer;
            // The sprite is updated with zero elapsed time before its origin and frame are read
            // for the bounds.
            sprite.Update(0); 
            size = new RectangleF(0f, 0f, 0, 0);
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
            life += ms;
            // life / 1200 is the fraction of the flight done, so after 600 ms the meteor is
            // halfway between startPos and endPos.
            pos = Vector2.Lerp(startPos, endPos, life / 1200f);
            if (Sprite.Update(ms))
            {
                size.X = Sprite.Origin.X * Sprite.Scale;
                size.Y = Sprite.Origin.Y * Sprite.Scale;
                size.Width = Sprite.Frame.Width * Sprite.Scale;
                size.Height = Sprite.Frame.Height * Sprite.Scale;
            }
            trailCounter -= ms;
            // The trail stops 100 ms before impact.
            if (trailCounter <= 0 && life < 1100)
            {
                trailCounter += 25;
                ParticleSystem.Instance.SpawnParticles( pos, particle, tailDir, 6, 10, 0.75f, 0.15f, layer, 0 );
            }
            // Returns true once the meteor has exploded at 1200 ms or later, and false while it is
            // still falling.
            if (life >= 1200)
            {
                EnemyHiveMind.Instance.Camera.AddCameraShake( new CameraShake(50, 0.33f, 0.33f, 33) );
                ParticleSystem.Instance.SpawnParticleSpawner(endPos, 0.15f, particle, Vector2.Zero, 1f, 0.75f, 75, 2, layer, explodeLight);
                hitSnd.Play3D(pos);
                if (dmg > 0)
                {
                    List<WorldObject> stuffHit = new List<WorldObject>();
                    Action<WorldObject> callbackraycast = (obj => stuffHit.Add(obj));
                    // With splash 2, the query box spans endPos ±2 on both axes, so its corners
                    // reach farther than splash.
                    RectangleF r = new RectangleF(endPos.X - splash, endPos.Y - splash, splash * 2, splash * 2);
                    PhysicsSystem.QueryRect(r, callbackraycast);
                    var r3 = new Vector2(0, 0);
                    foreach (var obj in stuffHit)
                    {
                        // Projectiles are never damaged by the blast.
                        if (!(obj is WorldProjectile))
                        {
                            r3 = obj.Position - endPos;
                            r3.NormalizeFast();
                            lookingFor = obj;
                            // The ray runs from the meteor toward the candidate for a length of
                            // splash.
                            var raycast = PhysicsSystem.RayCastToWithIgnore(
                                pos.X, pos.Y,
                                pos.X + r3.X * splash, pos.Y + r3.Y * splash, Splash );
                            // Damage applies only when the ray's hit is the candidate's own body,
                            // so an obstacle in between shields it.
                            if (raycast.HitBody == obj.PhysicsBody)
                            {
                                float dist = (pos - raycast.HitPosition).Length;
                                // The first 0.33 units count as full damage.
                                dist = Math.Max(0f, dist - 0.33f);
                                var isActor = obj is WorldActor;
                                // Actors sharing the owner's Category are spared; objects that are
                                // not actors are always hit.
                                if (!isActor || (obj as WorldActor).Category != owner.Category)
                                {
                                    // Linear falloff with a minimum of 1. With splash 2 and dmg
                                    // 100, a hit 1.33 units away becomes 1.0 after the 0.33
                                    // allowance, giving fraction 0.5 and damage 50.
                                    var fraction = dist / splash;
                                    obj.Hit(owner, Math.Max(1, (int)((1 - fraction) * dmg)));
                                    if (isActor) ParticleSystem.Instance.SpawnParticles(endPos, particle, r3, 4, 6, 1.2f, 0.2f, 4, 0);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Ray filter for the splash test: it returns false for the current candidate, and true for
        /// shoot-through bodies, actors and projectiles; everything else gets false.
        /// </summary>
        private bool Splash(WorldObject obj)
        {
            if (obj == lookingFor) return false;
            if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
            {
                return true;
            }
            return (obj is WorldActor) || (obj is WorldProjectile);
        }
    }
}
