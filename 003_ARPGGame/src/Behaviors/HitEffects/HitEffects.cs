/*
 * Implements IBuff for hit effects that an actor carries after being struck: burn, crit, frost,
 * poison, lifesteal poison and snare. Each one reports colour, speed, damage and stun modifiers.
 * Update is given the elapsed milliseconds and returns whether the effect is still active. Refresh
 * is given another buff of the same type and keeps the longer remaining time. The damage-over-time
 * effects tick on their own counters, and when Hit returns true they call a kill hook on the
 * owner's player behavior. Add, Remove and OnDestroy do work only for snare and poison.
 */
using DortaZa;
using DortaZa.WorldObjects;
using ARPGGame.Behaviors.Players;
using OpenTK;
using System;
using ARPGGame.Behaviors.Players.Warlock;
using System.Collections.Generic;
using System.Globalization;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;

namespace ARPGGame.Behaviors.HitEffects
{
    /// <summary>
    /// Halves the given damage and deals it every 500 ms until ttl runs out, with an orange tint
    /// and particles every 100 ms. With time 3000, damage 10 and frame steps that land evenly, it
    /// deals 5 at 500, 1000, …, 3000 ms: six ticks, 30 in total.
    /// </summary>
    public class BurnHitEffect : IBuff
    {
        private WorldActor owner;
        private int ttl;
        private int dmgCounter;
        private int dmg;

        /// <summary>
        /// Starts at 0, so the first Update spawns particles at once.
        /// </summary>
        private int particleCounter;
        private Sprite particle;

        public Color ColorModifier
        {
            get { return Color.Orange; }
        }

        public float SpeedModifier
        {
            get { return 1f; }
        }

        public float DamageModifier
        {
            get { return 1f; }
        }

        public bool Stunned
        {
            get { return false; }
        }

        public uint EffectId { get { return (uint) HitEffect.Burn; } }

        public BurnHitEffect(WorldActor owner, int time, int damage, Sprite particle)
        {
            this.owner = owner;
            this.ttl = time;
            // Damage is halved here. A damage of 1 becomes 0, and the dmg > 0 check then skips
            // every tick.
            this.dmg = damage / 2;
            // The first tick comes 500 ms after the effect starts.
            this.dmgCounter = 500;
            this.particle = particle;
        }
        
        /// <summary>
        /// Only the duration is extended, never the damage. The argument must be a BurnHitEffect or
        /// the cast throws.
        /// </summary>
        public void Refresh(IBuff buff)
        {
            ttl = Math.Max(ttl, ((BurnHitEffect)buff).ttl);
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                // Adding the period instead of assigning it keeps the 100 ms cadence under uneven
                // frame steps.
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, new Vector2(0, -0.5f), 0.0f, 0.1f, 75, 75, 25);
            }

            dmgCounter -= ms;
            if (dmgCounter <= 0)
            {
                dmgCounter += 500;
                if (dmg > 0)
                {
                    // When Hit returns true, a player owner gets ComboKill.
                    if (worldActor.Hit(owner, dmg, null))
                    {
                        if (owner != null)
                        {
                            PlayerActorBehavior playerOwner = owner.Behavior as PlayerActorBehavior;
                            if (playerOwner != null)
                                playerOwner.ComboKill();
                        }
                    }
                }
            }

            ttl -= ms;
            // Returns false in the Update where the time runs out, which can be the same Update as
            // the last tick.
            return ttl > 0;
        }

        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }

        public void OnDestroy(WorldActor actor)
        {
        }
    }

    /// <summary>
    /// Carries only a damage multiplier and has neutral modifiers. Update returns false, so if it
    /// is ever ticked it ends on the first update.
    /// </summary>
    public class CritHitEffect : IBuff
    {
        public float Multiplier;

        public DortaZa.Color ColorModifier
        {
            get { return DortaZa.Color.White; }
        }

        public float SpeedModifier
        {
            get { return 1f; }
        }

        public float DamageModifier
        {
            get { return 1f; }
        }

        public bool Stunned
        {
            get { return false; }
        }

        /// <summary>
        /// Returns 0, not a HitEffect value.
        /// </summary>
        public uint EffectId { get { return 0; } }

        public CritHitEffect(float multiplier)
        {
            this.Multiplier = multiplier;
        }

        public void Refresh(IBuff buff)
        {
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            return false;
        }

        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }

        public void OnDestroy(WorldActor actor)
        {
        }
    }

    /// <summary>
    /// A slow with no damage: it reports the constructor's factor as its speed modifier, tints
    /// light blue and spawns particles every 100 ms until ttl runs out.
    /// </summary>
    public class FrostHitEffect : IBuff
    {
        private int ttl;
        private float slowFact;
        private int particleCounter;
        private Sprite particle;

        public DortaZa.Color ColorModifier
        {
            get { return DortaZa.Color.LightSkyBlue; }
        }

        public float SpeedModifier
        {
            get { return slowFact; }
        }

        public float DamageModifier
        {
            get { return 1f; }
        }

        public bool Stunned
        {
            get { return false; }
        }

        public uint EffectId { get { return (uint) HitEffect.Frost; } }

        public FrostHitEffect(int time, float slow, Sprite particle)
        {
            this.ttl = time;
            this.slowFact = slow;
            this.particle = particle;
        }

        /// <summary>
        /// Keeps the longer duration. The slow factor of the incoming buff is ignored.
        /// </summary>
        public void Refresh(IBuff buff)
        {
            ttl = Math.Max(ttl, ((FrostHitEffect)buff).ttl);
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, new Vector2(0, -0.5f), 0.0f, 0.1f, 75, 75, 25);
            }
                        
            ttl -= ms;
            return ttl > 0;
        }

        
        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }

        public void OnDestroy(WorldActor actor)
        {
        }
    }

    /// <summary>
    /// Poison that deals its full damage every 1000 ms and, while an owner exists, sends a particle
    /// stream from the victim to the owner. When steal is positive it also heals a living player
    /// owner by steal on each tick.
    /// </summary>
    public class LifestealPoisonHitEffect : IBuff
    {
        private WorldActor owner;
        private int ttl;
        private int dmgCounter;
        private int dmg;
        private int steal;

        private int particleCounter;
        private Sprite particle;

        public DortaZa.Color ColorModifier
        {
            get { return Color.LimeGreen; }
        }

        public float SpeedModifier
        {
            get { return 1f; }
        }

        public float DamageModifier
        {
            get { return 1f; }
        }
        

        public bool Stunned
        {
            get { return false; }
        }

        public uint EffectId { get { return (uint) HitEffect.LifestealPoison; } }

        public LifestealPoisonHitEffect(WorldActor owner, int time, int damage, int lifesteal, Sprite particle)
        {
            this.owner = owner;
            // Random.Next excludes its upper bound, so rand lies in −200..349. It shifts both the
            // duration and the first tick. Example: time 4000 and rand 100 give ttl 4100, with
            // ticks at 1100, 2100, 3100 and 4100 ms.
            int rand = EnemyHiveMind.Random.Next(-200, 350);
            this.ttl = time + rand;

            // Unlike burn and poison, the damage is not halved.
            this.dmg = damage;
            this.steal = lifesteal;
            this.dmgCounter = 1000 + rand;
            this.particle = particle;
        }
        
        public void Refresh(IBuff buff)
        {
            ttl = Math.Max(ttl, ((LifestealPoisonHitEffect)buff).ttl);
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, Vector2.Zero, 0.0f, 0f, 75, 75, 25);
            }

            dmgCounter -= ms;
            if (dmgCounter <= 0)
            {
                dmgCounter += 1000;
                if (dmg > 0)
                {
                    if (worldActor.Hit(owner, dmg, null))
                    {
                        if (owner != null)
                        {
                            // A kill is credited only to a warlock owner, through OnKill.
                            PlayerWarlockActorBehavior wOwner = owner.Behavior as PlayerWarlockActorBehavior;
                            if (wOwner != null)
                                wOwner.OnKill();
                        }
                    }
                }
                
                // The drain visual and heal run on every tick while an owner exists, even when dmg
                // is 0 or the hit did not kill.
                if(owner != null)
                {
                    Vector2 dir = owner.Position - worldActor.Position;
                    float dist = dir.Length;
                    dir /= dist;
                    // Particles leave the victim in the owner's direction with travel distance
                    // dist, so they reach the owner's position.
                    ParticleSystem.Instance.SpawnParticles(worldActor.Position, particle, dir, 1, 1, dist, 0, 25, 0);
                    
                    if(steal > 0)
                    {
                        PlayerActorBehavior pOwner = owner.Behavior as PlayerActorBehavior;
                        if(pOwner != null)
                        {
                            // A dead player is neither healed nor shown a heal.
                            if (!pOwner.PlayerInfo.Dead)
                            {
                                pOwner.PlayerInfo.ChangeHealth(steal);
                                WorldDrawer.AddHitText(
                                    owner.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f),
                                    steal.ToString(CultureInfo.InvariantCulture),
                                    HitTextType.PlayerHealed
                                );
                                // Sends the peer ID and heal amount to all peers.
                                DortaZa.Networking.Network.SendToAll("ShowPlayerHealed", pOwner.PlayerInfo.PeerID, steal);
                            }
                        }
                    }
                }
            }

            ttl -= ms;
            return ttl > 0;
        }

        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }

        public void OnDestroy(WorldActor actor)
        {
        }
    }

    /// <summary>
    /// Halves damage and applies it every 500 ms, while lowering the victim's speed and damage
    /// modifiers to 0.75. OnDestroy explodes with falloff splash damage around the victim.
    /// </summary>
    public class PoisonHitEffect : IBuff
    {
        private WorldActor owner;
        private int ttl;
        private int dmgCounter;
        private int dmg;

        private int particleCounter;
        private Sprite particle;

        /// <summary>
        /// Static, so every instance shares it. It is loaded once, by the first constructor call.
        /// </summary>
        private static Sprite effect;

        public DortaZa.Color ColorModifier
        {
            get { return DortaZa.Color.ForestGreen; }
        }

        public float SpeedModifier
        {
            get { return 0.75f; }
        }

        public float DamageModifier
        {
            get { return 0.75f; }
        }

        /// <summary>
        /// Static light shared by every poison explosion effect.
        /// </summary>
        public static Light explLight = new Light(
            Vector2.Zero, // Position
            0, // Length
            Color.ForestGreen, // Light
            Color.ForestGreen, // Dark
            Color.DarkGreen, // Sparkle
            6, // Brightness
            new Color(0x00, 60, 0x00), // LightColor
            new Color(0x00, 40, 0x00), // MidColor
            new Color(0x00, 20, 0x00)  // DarkColor
        );

        public bool Stunned
        {
            get { return false; }
        }

        public uint EffectId { get { return (uint) HitEffect.Poison; } }

        public PoisonHitEffect(WorldActor owner, int time, int damage, Sprite particle)
        {
            this.owner = owner;
            this.ttl = time;
            this.dmg = damage / 2;
            this.dmgCounter = 500;
            this.particle = particle;

            if(effect == null)
            {
                effect = GameBase.Instance.resources.GetResource<Sprite>("effects/explodes.xml:warlock_explode");
            }
        }
        
        public void Refresh(IBuff buff)
        {
            ttl = Math.Max(ttl, ((PoisonHitEffect)buff).ttl);
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, new Vector2(0, -0.5f), 0.0f, 0.1f, 75, 75, 25);
            }

            dmgCounter -= ms;
            if (dmgCounter <= 0)
            {
                dmgCounter += 500;
                if (dmg > 0)
                {
                    if (worldActor.Hit(owner, dmg, null))
                    {
                        if (owner != null)
                        {
                            PlayerWarlockActorBehavior wOwner = owner.Behavior as PlayerWarlockActorBehavior;
                            if (wOwner != null)
                                wOwner.OnKill();
                        }
                    }
                }
            }

            ttl -= ms;
            return ttl > 0;
        }

        /// <summary>
        /// Places the explosion effect, then damages objects within 2 units that the ray can reach,
        /// scaled down with distance.
        /// </summary>
        public void OnDestroy(WorldActor actor)
        {
            // Explode
            const float splash = 2f;

            Vector2 pos = actor.Position;

            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, effect.Copy(), 26, explLight), false);

            PlayerWarlockActorBehavior wOwner = owner.Behavior as PlayerWarlockActorBehavior;

            List<WorldObject> found = new List<WorldObject>();
            // Square of side 4 centred on the victim.
            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(pos.X - splash, pos.Y - splash, splash * 2, splash * 2);
            PhysicsSystem.QueryRect(rect, found.Add);

            Vector2 dir = new Vector2(0, 0);
            foreach (WorldObject foundObj in found)
            {
                // Projectiles are never hit by the splash.
                if(foundObj is WorldProjectile)
                {
                    continue;
                }
                dir.X = foundObj.Position.X - pos.X;
                dir.Y = foundObj.Position.Y - pos.Y;
                dir.Normalize();

                float dist = 0;
                bool hit = false;

                // A ray of length 2 toward each candidate must report that candidate's body, so
                // bodies in between block the splash.
                RaycastResult result = PhysicsSystem.RayCastTo(pos.X, pos.Y, pos.X + dir.X * splash, pos.Y + dir.Y * splash);
                if (result.HitBody == foundObj.PhysicsBody)
                {
                    hit = true;
                    // Distance to where the ray met the body, less 0.33 and clamped at 0. Contact
                    // within 0.33 takes full damage.
                    dist = (pos - result.HitPosition).Length;
                    dist = Math.Max(0, dist - 0.33f);
                }

                if (hit)
                {
                    bool isActor = foundObj is WorldActor;
                    if (isActor)
                    {
                        // Actors in the owner's category are skipped. Objects that are not actors
                        // are not checked by category.
                        if (((WorldActor)foundObj).Category == owner.Category)
                        {
                            continue;
                        }
                    }
                    if (dmg > 0) 
                    {
                        // distFraction is dist / 4. Because the ray is 2 long, it is at most about
                        // 0.42, so the splash ranges from full damage to about 58% of dmg.
                        // Example: dmg 20 and a hit point 1.33 away give dist 1.0, fraction 0.25,
                        // damage 15, and never less than 1.
                        float distFraction = dist / splash / 2;
                        int splashDmg = Math.Max(1, (int)((1 - distFraction) * dmg));
                        if (foundObj.Hit(owner, splashDmg, null))
                        {
                            if (isActor)
                            {
                                if (wOwner != null)
                                    wOwner.OnKill();
                            }
                        }
                    }
                }      
            }
        }

        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }
    }
    

    /// <summary>
    /// Roots the actor: speed is 0, and Update sets its body static. Add places a visual at the
    /// actor, and Remove restores the body's original static flag and stops that visual.
    /// </summary>
    public class SnareHitEffect : IBuff
    {
        private int ttl;
        private Sprite effect;
        private WorldEffect worldEffect;

        public DortaZa.Color ColorModifier
        {
            get { return DortaZa.Color.White; }
        }

        public float SpeedModifier
        {
            get { return 0f; }
        }

        public float DamageModifier
        {
            get { return 1f; }
        }

        public bool Stunned
        {
            get { return false; }
        }

        public uint EffectId { get { return (uint) HitEffect.Snare; } }

        public SnareHitEffect(int time, Sprite effect)
        {
            ttl = time;
            this.effect = effect;
        }
        
        public void Refresh(IBuff buff)
        {
            ttl = Math.Max(ttl, ((SnareHitEffect)buff).ttl);
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            // The body is made static on every update, not only once in Add.
            ttl -= ms;

            worldActor.PhysicsBody.IsStatic = true; // Freeze the actor where it currently is

            return ttl > 0;
        }

        public void Add(WorldActor actor)
        {
            Vector2 pos = actor.Position + new Vector2(0, 0.01f);
            // Each snare places its own copy of the sprite on the actor's layer.
            worldEffect = new WorldEffect(pos, effect.Copy(), actor.Layer, null);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, worldEffect, false);
        }

        public void Remove(WorldActor actor)
        {
            // Free to move again
            actor.PhysicsBody.IsStatic = actor.PhysicsBody.OriginallyStatic;

            // worldEffect is null if Remove runs before Add.
            if (worldEffect != null)
            {
                worldEffect.Stop();
            }
        }

        public void OnDestroy(WorldActor actor)
        {
        }
    }
}
