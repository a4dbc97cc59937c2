/*
 * Drives a boss dragon enemy that shows its inactive sprite until the "Activate Boss" event fires
 * or it first takes network damage. Once active, it uses the breath, fireball, meteor and stomp
 * abilities set up from its behavior data. Only the server counts down the ability timers in
 * DoUpdate. When one expires, it broadcasts the choice with Network.SendToAll and calls the
 * matching Net* method locally; that method sets the state DoUpdate then plays out frame by frame.
 * The facing, an integer from -4 to 4, picks the sprite and, through GetHead, where breath and
 * fireballs leave the mouth. Stomp strikes advance on their own at the top of every activated
 * update, while the other abilities take turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.Audio;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using DortaZa.Networking;
using ARPGGame.Behaviors.Players;
using DortaZa.WorldObjects.WorldObjectProducers;
using ARPGGame.Behaviors;

namespace ARPGGame.Behaviors
{
    class BossDragonActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// One segment of a stomp shockwave. Each time Timer runs out, it damages players along the
        /// next 2.5 units in the Angle direction, moves to the end of that stretch and waits again,
        /// until TTL hops are used up.
        /// </summary>
        private class Strike
        {
            /// <summary>
            /// Hops left before removal; it starts at 4, so a strike that never branches covers 4 ×
            /// 2.5 = 10 units.
            /// </summary>
            public int TTL;
            /// <summary>
            /// Milliseconds until the next hop; a hop adds 200 to the leftover value rather than
            /// resetting it, so overshoot carries over.
            /// </summary>
            public int Timer;
            /// <summary>
            /// Damage of the next hop before DamageMul; each hop lowers it by 10, never below 1.
            /// </summary>
            public int Damage;
            public Vector2 Position;
            public float Angle;
            /// <summary>
            /// Strikes made by the stomp start with this set; branches are created with it cleared,
            /// so a branch never branches again.
            /// </summary>
            public bool CanSplit;
            public Strike(int timer, Vector2 pos, float ang, int dmg)
            {
                TTL = 4;
                Timer = timer;
                Position = pos;
                Angle = ang;
                CanSplit = true;
                Damage = dmg;
            }
        }
        /// <summary>
        /// Milliseconds until the facing may change by one step; it is refilled with 250 each time.
        /// </summary>
        private int tickCounter;
        /// <summary>
        /// dirDelta is the +1 or -1 sweep step used while breathing; dirTarget is the facing the
        /// dragon turns toward otherwise, in the same -4..4 range as direction.
        /// </summary>
        private int dirDelta, dirTarget;
        private bool bossActivated;
        /// <summary>
        /// The two cast sprites are shown while a cast waits, and their animation lengths also
        /// serve as the cast durations.
        /// </summary>
        private Sprite inactiveSpr, meteorCastSpr, stompCastSpr;
        #region Breath
        private ProjectileType breathProj;
        /// <summary>
        /// breathCounter counts down the milliseconds to the next breath projectile and gets
        /// breathSpawnRate added back for each projectile spawned; it keeps its leftover value
        /// between breaths.
        /// </summary>
        private int breathSpawnRate, breathCounter;
        private float breathSpread;
        private int breathStartTimer, breathStartCountdown;
        /// <summary>
        /// breathDurCountdown is above zero exactly while a breath is running, and NetStartSpray
        /// sets it to breathDur.
        /// </summary>
        private int breathDur, breathDurCountdown;
        private Sound breathSnd;
        /// <summary>
        /// The looping sound of the current breath, or null when none plays; this lets it start
        /// once per breath and be stopped at the end of the breath or on destroy.
        /// </summary>
        private SoundInstance breathSndI;
        #endregion
        #region Fireball
        private ProjectileType fireballProj;
        private int fireballTimer, fireballCountdown;
        private Sound fireballSnd;
        #endregion
        #region Meteor
        /// <summary>
        /// Meteor targets chosen by the server; meteors fall on them from the last entry backwards.
        /// </summary>
        private List<Vector2> meteorPoss;
        private Light meteorExplodeLight;
        private Sprite meteorMark;
        private int meteorTimer, meteorCountdown, meteorDelay, meteorNum, meteorDmg;
        private float meteorSplash;
        /// <summary>
        /// meteorCounter is the number of meteors still to drop, and meteorFallTimer spaces them
        /// 250 ms apart.
        /// </summary>
        private int meteorFallTimer,  meteorCounter;
        private Sprite meteorImg;
        private Sprite meteorParticle;
        private Sound meteorHitSnd ,meteorCastSnd;
        #endregion
        #region Stomp
        private int stompCountdown, stompTimer, stompDelay;
        private int stompDmg;
        private Sprite stompEffect;
        private Sound stompSnd;
        private List<Strike> strikes = new List<Strike>();
        #endregion
        public override int Layer { get { return 24; } }
        public override Sprite Sprite
        {
            get
            {
                // Cast sprites appear only once the dragon faces dirTarget, which is the same
                // condition under which the cast delays count down.
                if (meteorDelay > 0 && direction == dirTarget) return meteorCastSpr;
                if (stompDelay > 0 && direction == dirTarget) return stompCastSpr;
                // sprites is indexed by direction + 4, so facing -4 uses slot 0 and facing 4 uses
                // slot 8.
                return bossActivated ? sprites[direction + 4] : inactiveSpr;
            }
        }

        /// <summary>
        /// Each ability is only configured when its object is present in the data, but DoUpdate
        /// reads all of them and walks strikes unconditionally, so the strikes list exists even for
        /// a dragon with no stomp block.
        /// </summary>
        public BossDragonActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = obj.Get("max-range").GetFloat();
            if (obj.Get("breath").Type == SValueType.Object)
            {
                var o = obj.Get("breath").GetObject();
                breathProj = resBank.GetResource<ProjectileType>(o.Get("projectile").GetString());
                breathSpread = o.Get("spread").GetFloat();
                breathSpawnRate = o.Get("spawn-rate").GetInteger();
                breathCounter = breathSpawnRate;
                breathStartTimer = o.Get("timer").GetInteger();
                // Every ability countdown starts full, so each ability first fires only after its
                // own timer has elapsed once.
                breathStartCountdown = breathStartTimer;
                breathDur = o.Get("duration").GetInteger();
                breathSnd = resBank.GetResource<Sound>(o.Get("sound").GetString());
                // Zero means no breath is running.
                breathDurCountdown = 0;
            }
            if (obj.Get("fireball").Type == SValueType.Object)
            {
                var o = obj.Get("fireball").GetObject();
                fireballProj = resBank.GetResource<ProjectileType>(o.Get("projectile").GetString());
                fireballTimer = o.Get("timer").GetInteger();
                fireballCountdown = fireballTimer;
                fireballSnd = resBank.GetResource<Sound>(o.Get("sound").GetString());
            }
            if (obj.Get("meteor").Type == SValueType.Object)
            {
                var o = obj.Get("meteor").GetObject();
                meteorTimer = o.Get("timer").GetInteger();
                meteorCountdown = meteorTimer;
                meteorNum = o.Get("num").GetInteger();
                meteorDmg = o.Get("dmg").GetInteger();
                meteorSplash = o.Get("splash").GetFloat();
                meteorImg = resBank.GetResource<Sprite>(o.Get("image").GetString());
                meteorParticle = resBank.GetResource<Sprite>(o.Get("particle").GetString());
                meteorHitSnd = resBank.GetResource<Sound>(o.Get("hit-sound").GetString());
                meteorExplodeLight = Light.LoadLight(o.Get("explode-light").GetObject(), resBank);
                meteorMark = resBank.GetResource<Sprite>(o.Get("marker").GetString());
                meteorCastSnd = resBank.GetResource<Sound>(o.Get("cast-sound").GetString());
            }
            if (obj.Get("stomp").Type == SValueType.Object)
            {
                var o = obj.Get("stomp").GetObject();
                stompTimer = o.Get("timer").GetInteger();
                stompSnd = resBank.GetResource<Sound>(o.Get("sound").GetString());
                stompDmg = o.Get("dmg").GetInteger();
                stompEffect = resBank.GetResource<Sprite>(o.Get("effect").GetString());
                stompCountdown = stompTimer;
                strikes = new List<Strike>();
            }
            // Only activated updates decrement this, so the first facing step comes 100 ms after
            // activation.
            tickCounter = 100;
            // Initial sweep step for the first breath; it flips at either end of the -4..4 range.
            dirDelta = -1;
            bossActivated = false;
            // DamagedFromNet fires this same event on the dragon's first hit.
            EventSystem.Instance.Subscribe("Activate Boss", ActivateBoss);
        }

        private void ActivateBoss()
        {
            bossActivated = true;
        }

        /// <summary>
        /// Keys "-4" through "4" land in slots 0 through 8, so a facing maps directly to direction
        /// + 4; a missing key throws when the dictionary is indexed.
        /// </summary>
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            this.sprites = new Sprite[9];
            this.sprites[0] = sprites["-4"];
            this.sprites[1] = sprites["-3"];
            this.sprites[2] = sprites["-2"];
            this.sprites[3] = sprites["-1"];
            this.sprites[4] = sprites["0"];
            this.sprites[5] = sprites["1"];
            this.sprites[6] = sprites["2"];
            this.sprites[7] = sprites["3"];
            this.sprites[8] = sprites["4"];
            // Starts one step short of facing fully along +X; once active, DoUpdate turns it
            // toward the target.
            direction = 3;
            inactiveSpr = sprites["default"];
            meteorCastSpr = sprites["stomp-left"];
            stompCastSpr = sprites["stomp-right"];
            RefreshSize();
        }

        /// <summary>
        /// Computes where breath and fireball projectiles start and the angle they leave at, from
        /// the current facing.
        /// </summary>
        private void GetHead(out Vector2 pos, out float dir)
        {
            // Facing -4 gives an angle of Pi (toward -X), 0 gives Pi/2 and 4 gives 0 (toward +X).
            // The mouth sits on an ellipse of radius 3.25 by 3 around the actor, shifted along +Y
            // by 0.5 plus 0.2 per step away from facing 0; for facing 2 that is angle Pi/4 and
            // shift 0.9.
            dir = (1f - ((float)(direction + 4) / 8f)) * MathHelper.Pi;
            float off = ((float)Math.Abs(direction) * 0.2f) + 0.5f;
            pos = new Vector2(actor.Position.X + ((float)Math.Cos(dir) * 3.25f), actor.Position.Y + ((float)Math.Sin(dir) * 3f) + off);
        }

        /// <summary>
        /// Stops the looping breath sound so it does not keep playing after the dragon is gone.
        /// </summary>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (breathSndI != null)
            {
                breathSndI.Stop(); breathSndI = null;
            }
            base.OnDestroy(worldNode);
        }

        protected override bool DoUpdate(int ms)
        {
            // Before activation only the idle animation advances; strikes, facing and abilities
            // all wait.
            if (!bossActivated)
            {
                if (Sprite.Update(ms)) RefreshSize();
                return false;
            }
            #region Strike
            // Walks backwards so RemoveAt leaves the indices still to visit intact, and so
            // branches appended during this pass are not advanced until the next update.
            for (int i = strikes.Count - 1; i >= 0; i--)
            {
                var s = strikes[i];
                s.Timer -= ms;
                if (s.Timer <= 0)
                {
                    var r = EnemyHiveMind.Random;
                    float res1Size = 2.5f;
                    var dir = new Vector2((float)Math.Cos(s.Angle), (float)Math.Sin(s.Angle));
                    // Places a particle spawner every 0.5 units along the 2.5-unit hop, at 0, 0.5,
                    // 1, 1.5 and 2.
                    for (float f = 0; f < res1Size; f += 0.5f)
                    {
                        var spawnPos = s.Position + dir * f;
                        ParticleSystem.Instance.SpawnParticleSpawner(spawnPos, 0.2f, stompEffect, Vector2.Zero, 0, 0, 25, 5, 20, null);
                    }
                    Vector2 Res1 = s.Position + dir * res1Size;
                    // Two extra rays, offset 0.2 to each side, widen the strike into a band about
                    // 0.4 units across.
                    var perp = (s.Position - Res1).PerpendicularLeft;
                    perp.NormalizeFast();
                    perp *= 0.2f;
                    // Shared by all three rays, so a player touched by more than one ray is hit
                    // only once per hop; only actors whose behavior is a PlayerActorBehavior take
                    // damage.
                    List<WorldObject> stuffHit = new List<WorldObject>();
                    Action<WorldObject> callback = delegate(WorldObject obj)
                    {
                        var wa = obj as WorldActor;
                        if (wa != null)
                        {
                            var p = wa.Behavior as PlayerActorBehavior;
                            if (p != null && !stuffHit.Contains(obj))
                            {
                                wa.Hit(actor, (int)(s.Damage * DamageMul), null);
                                stuffHit.Add(obj);
                            }
                        }
                    };
                    PhysicsSystem.QueryRay(s.Position, Res1, callback);
                    PhysicsSystem.QueryRay(s.Position + perp, Res1 + perp, callback);
                    PhysicsSystem.QueryRay(s.Position - perp, Res1 - perp, callback);

                    s.Position = Res1;
                    // For example, a strike that overshot to -30 ms waits 170 ms for its next hop.
                    s.Timer += 200; s.TTL--;
                    s.Damage = Math.Max(1, s.Damage - 10);
                    if (s.TTL <= 0)
                    {
                        strikes.RemoveAt(i);
                    }
                    else
                    {
                        // Stomp-made strikes have a one-in-six chance per hop to branch off 30 to
                        // 60 degrees to either side. The branch waits 250 ms, inherits the hops
                        // left and carries 75 % of the current damage, rounded (50 becomes 38).
                        if (r.Next(6) == 0 && s.CanSplit)
                        {
                            float angDelta = (float)((r.NextDouble() * 0.5f) + 0.5f) * MathHelper.PiOver3;
                            if (r.Next(2) == 0) angDelta *= -1;
                            var s2 = new Strike(250, s.Position, s.Angle + angDelta, (int)(s.Damage * 0.75f + 0.5f)); s2.TTL = s.TTL; s2.CanSplit = false;
                            strikes.Add(s2);
                        }
                        // Each surviving strike drifts by up to ±Pi/18 (10 degrees) per hop.
                        s.Angle += (float)((r.NextDouble() - 0.5) * Math.PI / 9);
                    }
                }
            }
            #endregion
            // The facing moves at most one step per update, however long the frame was, because
            // tickCounter is refilled by 250 only once.
            tickCounter -= ms;
            if (tickCounter <= 0)
            {
                tickCounter += 250;
                // While breathing, the head sweeps back and forth across the full -4..4 range
                // instead of following dirTarget.
                if (breathDurCountdown > 0)
                {
                    if (direction <= -4) dirDelta = 1;
                    else if (direction >= 4) dirDelta = -1;
                    direction += dirDelta;
                }
                else if (direction < dirTarget) direction++;
                else if (direction > dirTarget) direction--;
            }
            // These branches exclude each other in the order breath, falling meteors, meteor cast,
            // stomp cast, idle, so only one plays out per update and the server's ability timers
            // run only in the idle branch.
            if (breathDurCountdown > 0)
            {
                breathDurCountdown -= ms;
                // The first 500 ms of a breath are a wind-up with no sound and no projectiles.
                if (breathDurCountdown < breathDur - 500)
                {
                    if (breathSndI == null )
                    {
                        breathSndI = breathSnd.Play3D(actor.Position, true);
                    }
                    Vector2 bPos; float bdir;
                    GetHead(out bPos, out bdir);
                    var r = EnemyHiveMind.Random;
                    breathCounter -= ms;
                    // Spawns as many projectiles as the elapsed time owes. With a 50 ms rate, a
                    // counter at 50 and a 120 ms frame, the counter goes to -70, two projectiles
                    // are made, and 30 is left over.
                    for (; breathCounter <= 0; breathCounter += breathSpawnRate)
                    {
                        // Each projectile starts within ±0.125 of the mouth on both axes.
                        var b = breathProj.Produce(actor, new Vector2(bPos.X + ((float)r.NextDouble() - 0.5f) * 0.25f, bPos.Y + ((float)r.NextDouble() - 0.5f) * 0.25f), DamageMul);
                        // spread is a fraction of Pi: a spread of 0.5 scatters shots up to Pi/4
                        // either side of the head's angle.
                        float dirMod = bdir + (((float)r.NextDouble() - 0.5f) * MathHelper.Pi * breathSpread);
                        b.SetDirection((float)Math.Cos(dirMod), (float)Math.Sin(dirMod));
                        EnemyHiveMind.Instance.BaseWorld.Place(b.Position.X, b.Position.Y, b, false);
                    }
                }
                if (breathDurCountdown <= 0)
                {
                    if (breathSndI != null)
                    {
                        breathSndI.Stop(); breathSndI = null;
                    }
                }
            }
            else if ( meteorCounter > 0 )
            {
                // meteorFallTimer was set to 0 when the cast ended, so the first meteor drops on
                // the next update and the rest follow every 250 ms.
                meteorFallTimer -= ms;
                if (meteorFallTimer <= 0)
                {
                    meteorFallTimer += 250;
                    meteorCounter--; RefreshSize();
                    Vector2 target = meteorPoss[meteorCounter];
                    // Each meteor starts 6 units along +X and 24 along -Y from its target and
                    // flies straight to it.
                    var startPos = target + (new Vector2(6, -24));
                    Meteor m = new Meteor(  (int)(meteorDmg * DamageMul), actor, target, startPos, meteorImg, meteorParticle,
                        meteorSplash, 110, meteorExplodeLight, meteorHitSnd);
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, m, false);
                    // The marker lasts 1200 ms, the same time a Meteor takes to land.
                    MeteorMarker mm = new MeteorMarker(target, meteorMark.Copy());
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, mm, false);
                }
            }
            else if (meteorDelay > 0)
            {
                // The cast delay only counts down once the dragon faces dirTarget, which
                // NetStartMeteor set to 0, so turning time adds to the cast.
                if (direction == dirTarget)
                {
                    // meteorDelay still equals its starting value only on the first aligned
                    // update, so the cast sound plays once.
                    if (meteorDelay == meteorCastSpr.Length)
                    {
                        meteorCastSnd.Play3D(actor.Position, false);
                    }
                    meteorDelay -= ms;
                    if (meteorDelay <= 0)
                    {
                        // From the next update, the falling-meteor branch above takes priority.
                        meteorCounter = meteorPoss.Count;
                        meteorFallTimer = 0; 
                    }
                }
            }
            else if (stompDelay > 0)
            {
                if (direction == dirTarget)
                {
                    if (stompDelay == stompCastSpr.Length)
                    {
                        //Sound
                        stompSnd.Play3D(actor.Position, false);
                    }
                    stompDelay -= ms;
                    if (stompDelay <= 0)
                    {
                        var r = EnemyHiveMind.Random;
                        // Drops any strikes still running from an earlier stomp.
                        strikes.Clear();
                        // Nine strikes fan out at angles 0, Pi/8 … Pi, a half circle, each with
                        // its own first delay of 200–349 ms so the front is uneven.
                        for (int i = 0; i < 9; i++)
                        {
                            float a = ((float)Math.PI / 8f) * i;
                            strikes.Add(new Strike(r.Next(200, 350), actor.Position, a, stompDmg));
                        }
                    }
                }
            }
            else
            {
                // dirTarget is the X part of the unit vector to the target times 5, clamped to ±4
                // and truncated toward zero. A target straight along +X gives 4; one at 60 degrees
                // gives 0.5 × 5 = 2.5, which becomes 2.
                var delta = target.Position - actor.Position; delta.Normalize();
                dirTarget = (int)Math.Min(4, Math.Max(-4, Vector2.Dot(delta, Vector2.UnitX) * 5));
                //Server only
                if (!Network.IsClient)
                {
                    // All four countdowns run together, but only the first expired one in the
                    // order breath, fireball, meteor, stomp fires on an update; the others stay
                    // expired and fire on later idle updates.
                    breathStartCountdown -= ms;
                    fireballCountdown -= ms;
                    meteorCountdown -= ms;
                    stompCountdown -= ms;
                    if (breathStartCountdown <= 0)
                    {
                        breathStartCountdown = breathStartTimer;
                        // The trailing number tells peers which ability to start: 0 breath, 1
                        // fireball, 2 stomp. Meteors use their own message that carries the target
                        // list.
                        Network.SendToAll("BossDragonAbility", actor.NodeId, 0);
                        NetStartSpray();
                    }
                    else if (fireballProj != null && fireballCountdown <= 0)
                    {
                        fireballCountdown = fireballTimer;
                        Network.SendToAll("BossDragonAbility", actor.NodeId, 1);
                        NetShootFireball();
                    }
                    else if (meteorCountdown <= 0)
                    {
                        meteorCountdown = meteorTimer;
                        List<Vector2> poss = new List<Vector2>();
                        var root = EnemyHiveMind.Instance.BaseWorld;
                        // Candidate meteor targets are the positions of every PathNode in the
                        // world.
                        root.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                        {
                            foreach (var obj in leaf.AllItems())
                            {
                                if (obj is PathNode)
                                {
                                    poss.Add(obj.Position);
                                }
                            }
                        }
                        );
                        // With no path nodes, the meteor is skipped even though its countdown has
                        // already restarted.
                        if (poss.Count > 0)
                        {
                            // Random removal trims the list to meteorNum targets; with fewer nodes
                            // than that, every node is hit.
                            var r = EnemyHiveMind.Random;
                            while (poss.Count > meteorNum) poss.RemoveAt(r.Next(poss.Count));
                            Network.SendToAll("BossDragonMeteorStrike", actor.NodeId, poss);
                            NetStartMeteor(poss);
                        }
                    }
                    else if (stompCountdown <= 0)
                    {
                        stompCountdown = stompTimer;
                        Network.SendToAll("BossDragonAbility", actor.NodeId, 2);
                        NetStomp();
                    }
                }
            }
            if (Sprite.Update(ms)) RefreshSize();

            return false;
        }

        /// <summary>
        /// Turns the dragon toward facing 0 and starts a cast lasting as long as the cast sprite's
        /// animation. DoUpdate drops meteors on meteorPoss once the delay runs out.
        /// </summary>
        public void NetStartMeteor( List<Vector2> meteorPoss )
        {
            dirTarget = 0;
            meteorCastSpr.Reset();
            meteorDelay = meteorCastSpr.Length;
            this.meteorPoss = meteorPoss;
        }

        /// <summary>
        /// Same cast setup as NetStartMeteor, but with the stomp sprite; DoUpdate spawns the
        /// strikes when stompDelay runs out.
        /// </summary>
        public void NetStomp()
        {
            dirTarget = 0;
            stompCastSpr.Reset();
            stompDelay = stompCastSpr.Length;
        }


        /// <summary>
        /// Fires one fireball from the mouth, turned up to ±0.1 radian from the head's angle, and
        /// plays its sound there.
        /// </summary>
        public void NetShootFireball()
        {
            Vector2 bPos; float bdir;
            GetHead(out bPos, out bdir);
            //Shoot Single
            var f = fireballProj.Produce(actor, bPos, DamageMul);
            bdir += (((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 0.2f);
            f.SetDirection((float)Math.Cos(bdir), (float)Math.Sin(bdir));
            EnemyHiveMind.Instance.BaseWorld.Place(f.Position.X, f.Position.Y, f, false);

            fireballSnd.Play3D(bPos);
        }

        /// <summary>
        /// Only sets the countdown; DoUpdate's breath branch handles the wind-up, the sweep, the
        /// projectiles and the sound.
        /// </summary>
        public void NetStartSpray()
        {
            breathDurCountdown = breathDur;
        }

        public override void Attack(WorldActor actor)
        {
        }

        /// <summary>
        /// The first damage received activates this dragon and fires "Activate Boss" for other
        /// subscribers before normal damage handling.
        /// </summary>
        public override void DamagedFromNet(int dmg, OpenTK.Vector2 dir, IBuff buff)
        {
            if (!bossActivated)
            {
                EventSystem.Instance.FireEvent("Activate Boss");
                ActivateBoss();
            }
            base.DamagedFromNet(dmg, dir, buff);
        }
    }
}
