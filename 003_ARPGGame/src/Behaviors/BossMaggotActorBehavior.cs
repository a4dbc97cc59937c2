/*
 * Runs a boss enemy that stays dormant until an "Activate Boss" event or network damage wakes it.
 * Once awake, the host side periodically spawns a weighted-random minion in front of the boss and
 * starts nova attacks through actor.Attack(). Attack() arms a number of waves and plays the attack
 * animation. DoUpdate then calls DoAttack each time an animation ends, and DoAttack fires one
 * evenly spread ring of projectiles per wave. Both timers and all wave handling pause while an
 * attack animation is playing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Audio;
using DortaZa.Networking;
using Value = DortaZa.SValue;

namespace ARPGGame.Behaviors
{
    class BossMaggotActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// Distance from the boss, toward its target, at which minions appear.
        /// </summary>
        private float spawnRange;
        private int spawnFrequency;
        private int timeUntilSpawn;
        /// <summary>
        /// Weight/actor pairs, held in descending weight order; weights are compared against a roll
        /// in the range 0 to 999.
        /// </summary>
        private List<Tuple<int, ActorType>> toSpawn;

        private ProjectileType novaProjectile;
        private int novaFreq;
        private int timeUntilNova;
        private int novaCount;
        private int novaWaves;
        /// <summary>
        /// Nova waves still to fire, counted down by DoAttack; zero means no attack is pending.
        /// </summary>
        private int attackQueued;

        private bool bossActivated;

        public override Sprite Sprite
        {
            get
            {
                // Index 1 is the "shoot" sprite loaded by Initialize, shown while an attack
                // animation runs.
                return sprites[Attacking ? 1 : 0];
            }
        }

        public BossMaggotActorBehavior(BehaviorData obj, ResourceBank resBank) : base(obj, resBank)
        {
            attackQueued = 0;

            spawnFrequency = obj.Get("spawn-frequency").GetInteger();
            spawnRange = obj.Get("spawn-range").GetFloat();
            toSpawn = new List<Tuple<int, ActorType>>();

            // Entries alternate weight and actor-type name, so an odd length would read past the
            // end.
            Value[] values = obj.Get("spawns").GetArray();
            for (int i = 0; i < values.Length; i += 2) // Ratio/Spawner Pair list
            {
                toSpawn.Add(Tuple.Create(values[i].GetInteger(), resBank.GetResource<ActorType>(values[i + 1].GetString())));
            }

            // Orders the pairs by descending weight, so the heaviest entry is tested first in the
            // spawn roll.
            toSpawn.Sort((firstPair, secondPair) =>
            {
                return secondPair.Item1.CompareTo(firstPair.Item1);
            });

            novaProjectile = resBank.GetResource<ProjectileType>(obj.Get("nova-projectile").GetString());
            novaFreq = obj.Get("nova-frequency").GetInteger();
            novaCount = obj.Get("nova-count").GetInteger();
            novaWaves = obj.Get("nova-waves").GetInteger();

            timeUntilSpawn = spawnFrequency;
            timeUntilNova = novaFreq;

            lookRange = aggroRange = 45.0f;

            bossActivated = false;

            // Every boss behavior subscribes, so one boss waking up through the event wakes them
            // all.
            EventSystem.Instance.Subscribe("Activate Boss", this.ActivateBoss);
        }

        private void ActivateBoss()
        {
            bossActivated = true;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.sprites = new Sprite[2];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["shoot"];


            this.actor = actor;
            RefreshSize();
        }

        protected override bool DoUpdate(int ms)
        {
            if (Sprite.Update(ms))
            {
                RefreshSize();
            }

            // A dormant boss only animates; its timers do not run until it is activated.
            if (!bossActivated)
            {
                return false;
            }

            if (!Attacking)
            {
                // A pending wave fires as soon as the previous animation has finished, on clients
                // as well as on the host.
                if (attackQueued > 0)
                {
                    DoAttack(actor);
                }

                if (Network.IsClient) // Client Exit
                {
                    return false;
                }

                timeUntilSpawn -= ms;
                
                if (timeUntilSpawn <= 0)
                {
                    // Adding to the timer keeps any overshoot. For example, a 2000 ms period with
                    // a 1.5 multiplier and a timer at -20 gives 2980.
                    timeUntilSpawn += (int)(spawnFrequency * EnemyHiveMind.Instance.SpawnFrequencyMultiplier);

                    Vector2 dir = target.Position - actor.Position;
                    dir.Normalize();

                    Vector2 spawnPos = actor.Position + dir * spawnRange;
                    // Example with weights 600 and 300: a roll of 750 leaves 150 after the first
                    // entry and -150 after the second, so the second spawns. A roll of 950 stays
                    // at 50, so nothing spawns.
                    int spawn = EnemyHiveMind.Random.Next(1000);

                    foreach (Tuple<int, ActorType> pair in toSpawn)
                    {
                        spawn -= pair.Item1;
                        if (spawn < 0)
                        {
                            WorldObject spawned = pair.Item2.Produce(spawnPos);
                            EnemyHiveMind.Instance.BaseWorld.Place(spawnPos.X, spawnPos.Y, spawned, true);
                            Network.SendToAll("SpawnUnit", ResourceBank.PathHash(pair.Item2.Name), spawned.NodeId, spawnPos);
                            break;
                        }
                    }

                    // The sound plays on every spawn tick, even when the roll selected no minion.
                    if (attackSnd != null)
                        attackSnd.Play3D(actor.Position);
                }

                // This countdown only runs while no attack is playing, so the gap between novas is
                // the period plus the attack animations.
                timeUntilNova -= ms;
                
                if (timeUntilNova <= 0)
                {
                    timeUntilNova += novaFreq;
                    actor.Attack();
                }
            }
            else
            {
                attacking -= ms;
            }

            return false;
        }

        public override void Attack(WorldActor actor) // DO NOT CALL, call actor.Attack()
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            // Arms the whole series of waves. The first wave fires in DoAttack once this animation
            // ends. With novaWaves at 0, no wave fires.
            attackQueued = novaWaves;

            if (attackSnd != null)
                attackSnd.Play3D(actor.Position);

            if (Network.IsServer)
                Network.SendToAll("UnitAttack", actor.NodeId);
        }

        public void DoAttack(WorldActor actor)
        {
            // With novaWaves 3, the counter goes 3→2, 2→1 and 1→0 across three calls. The first
            // two restart the animation, and all three fire a ring.
            attackQueued--;
            if (attackQueued > 0)
            {
                attacking = 1;
                attacking = Sprite.Length;
                Sprite.Reset();
                if (attackSnd != null)
                    attackSnd.Play3D(actor.Position);
            }
            WorldNode level = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            for (int i = 0; i < novaCount; i++)
            {
                // Spaces the shots evenly around a full circle. For example, with novaCount 8 they
                // go out every π/4 (45°), starting at angle 0.
                float dir = MathHelper.TwoPi / novaCount * i;
                WorldProjectile proj = novaProjectile.Produce(actor, actor.Position, DamageMul);
                proj.SetDirection((float)Math.Cos(dir), (float)Math.Sin(dir));
                
                level.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }
        public override void DamagedFromNet(int dmg, Vector2 dir, IBuff buff)
        {
            // Taking damage while dormant wakes this boss and broadcasts the event so that other
            // subscribed bosses wake as well.
            if (!bossActivated)
            {
                EventSystem.Instance.FireEvent("Activate Boss");
                ActivateBoss();
            }
            base.DamagedFromNet(dmg, dir, buff);
        }
    }
}
