/*
 * Runs three tower-style enemy behaviors, each counting down a millisecond cooldown in its
 * per-frame update and calling actor.Attack() once a target is within aggro range. The flower
 * tower waits out its attack animation, then marks the spot where each nearby player stands. After
 * dmgDelay it damages every other-category actor that has line of sight to that spot. The nova and
 * tracking towers count only on the server and spawn projectiles in DoAttack: the nova fires an
 * even ring of them, and the tracking tower turns to face its target and fires one shot.
 * FlowerAttack holds the flower's pending damage spots.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects;
using DortaZa.Networking;

namespace ARPGGame.Behaviors
{
    /**
	 * Causes periodical damage around it
	 */
    class TowerFlowerActorBehavior : BaseEnemyBehavior
    {
        // Paramters
        private int delay;
        /// <summary>
        /// Milliseconds until the next attack check. It is topped up by delay rather than reset, so
        /// any overshoot past zero carries into the next cycle.
        /// </summary>
        private int countdown;

        /// <summary>
        /// Damage dealt at a marked spot, scaled by DamageMul when it lands.
        /// </summary>
        private int dmg;
        /// <summary>
        /// Milliseconds between marking a player's position and dealing damage around that spot.
        /// </summary>
        private int dmgDelay;
        /// <summary>
        /// Half-width of the square searched around a marked spot, and also the length of the
        /// line-of-sight ray.
        /// </summary>
        private float dmgRange;

        /// <summary>
        /// Stays null unless the config's "buff" entry is a string naming a resource. When set, a
        /// new buff is produced for each actor the spot reaches.
        /// </summary>
        private CustomBuffProducer buff;

        /// <summary>
        /// Pending marked spots, each counting down to its damage and removed when it fires.
        /// </summary>
        private List<FlowerAttack> attacks;

        public override bool IgnoreHitEffects
        {
            get
            {
                return true;
            }
        }

        public override bool IsWalkable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The attack frame shows only while an attack is running and a target exists. sprites[2]
        /// is never returned here; it is only copied into the effect placed at marked spots.
        /// </summary>
        public override Sprite Sprite
        {
            get
            {
                if (target == null || !Attacking)
                {
                    return sprites[0];
                }
                else
                {
                    return sprites[1];
                }
            }
        }

        public TowerFlowerActorBehavior(BehaviorData obj, ResourceBank resBank):base(obj, resBank)
        {
            this.aggroRange = obj.Get("aggro-range").GetFloat();
            // Look range is not read from the config; it is set equal to aggro range.
            this.lookRange = aggroRange;

            this.delay = obj.Get("attack-delay").GetInteger();
            this.dmgDelay = obj.Get("dmg-delay").GetInteger();
            this.dmgRange = obj.Get("dmg-range").GetFloat();
            this.dmg = obj.Get("dmg").GetInteger();

            SValue buffRes = obj.Get("buff");
            if (buffRes.Type == SValueType.String)
            {
                this.buff = resBank.GetResource<CustomBuffProducer>(buffRes.GetString());
            }

            // The first attack check comes one full delay after construction.
            countdown = this.delay;
            attacks = new List<FlowerAttack>();
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            this.sprites = new Sprite[3];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["attack"];
            this.sprites[2] = sprites["attack-effect"];
            this.RefreshSize();
        }

        /// <summary>
        /// Returns true once health is zero or below.
        /// </summary>
        protected override bool DoUpdate(int ms)
        {
            // Attack set this timer to the animation length. When it runs out the spots are
            // marked, so the strike lands at the end of the animation.
            if (attacking > 0)
            {
                attacking -= ms;
                if (attacking <= 0)
                {
                    DoAttack(actor);                    
                }
            }

            countdown -= ms;
            if (countdown <= 0)
            {
                // Example: with delay 2000 and a frame that leaves countdown at -30, the next
                // check comes 1970 ms later.
                countdown += delay;
                // The range test uses only the current target. DoAttack then marks every player
                // inside aggro range, not just this one.
                if ((target.Position - actor.Position).LengthSquared < aggroRange*aggroRange)
                {
                    actor.Attack();
                }
            }

            // Walking backwards lets RemoveAt drop fired entries without skipping the next one.
            for (int i = attacks.Count - 1; i >= 0; i--)
            {
                attacks[i].Timer -= ms;

                if (attacks[i].Timer <= 0)
                {
                    // Check for hitting actor
                    Vector2 pos = attacks[i].Position;                    
                    attacks.RemoveAt(i);

                    List<WorldObject> found = new List<WorldObject>();
                    // Square of side 2·dmgRange centred on the spot. Candidates found here are
                    // then filtered by line of sight.
                    System.Drawing.RectangleF rect = new System.Drawing.RectangleF(pos.X - dmgRange, pos.Y - dmgRange, dmgRange * 2, dmgRange * 2);
                    PhysicsSystem.QueryRect(rect, found.Add);

                    Vector2 dir = new Vector2(0,0);

                    foreach (WorldObject foundObj in found)
                    {
                        if (foundObj is WorldActor)
                        {
                            dir = foundObj.Position - pos;
                            dir.Normalize();

                            bool hit = false;
                            // An actor whose body contains the spot itself counts as hit without a
                            // ray test.
                            PhysicsSystem.QueryPoint(pos, (obj) =>
                            {
                                if (obj == foundObj)
                                {
                                    hit = true;
                                }
                            });
                            
                            if(!hit)
                            {
                                // Otherwise a ray of length dmgRange from the spot toward the
                                // actor must report that actor's body as its hit body. A body in
                                // between, or an actor out of reach, gets no damage.
                                RaycastResult result = PhysicsSystem.RayCastTo(pos.X, pos.Y, pos.X + dir.X * dmgRange, pos.Y + dir.Y * dmgRange);         
                                if(result.HitBody != foundObj.PhysicsBody)
                                {
                                    continue;
                                }
                            }

                            IBuff attachedBuff = (buff == null ? null : buff.Produce(actor, false));
                            // Actors of the flower's own category take no damage.
                            if (((WorldActor)foundObj).Category != actor.Category)
                            {
                                foundObj.Hit(actor, (int)(dmg * DamageMul), attachedBuff, true);
                            }
                        }
                    }
                }
            }


            // Advance the current animation and resize when it reports a change.
            if (Sprite.Update(ms))
                RefreshSize();
            return Health <= 0;
        }

        /// <summary>
        /// Stores the current sprite's length in attacking and restarts the animation. DoUpdate
        /// calls DoAttack once that much time has elapsed.
        /// </summary>
        public override void Attack(WorldActor actor)
        {            
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
        }

        /// <summary>
        /// Marks the current position of each player within aggro range. The damage follows
        /// dmgDelay ms later at that fixed spot, so a player who moves far enough away in time
        /// escapes it. Each mark also places a copy of the attack-effect sprite and plays the
        /// attack sound there.
        /// </summary>
        public void DoAttack(WorldActor actor)
        {
            IEnumerable<WorldActor> players = GameBase.Instance.GetPlayers();
            // Comparing squared lengths avoids a square root per player.
            float aggroRangeSqared = aggroRange*aggroRange;
            float dist;

            foreach (WorldActor p in players)
            {
                dist = (p.Position - actor.Position).LengthSquared;
                if (dist < aggroRangeSqared)
                {
                    attacks.Add(new FlowerAttack(p.Position, dmgDelay));
                    EnemyHiveMind.Instance.BaseWorld.Place(p.Position.X, p.Position.Y, new WorldEffect(p.Position, sprites[2].Copy(), 19, null), false);
                    if (attackSnd != null)
                        attackSnd.Play3D(p.Position, false);
                }
            }
        }

    }


    /// <summary>
    /// A pending damage spot: a fixed world position plus the milliseconds left before it goes off.
    /// </summary>
    class FlowerAttack
    {
        public Vector2 Position;
        public int Timer;

        public FlowerAttack(Vector2 pos, int time)
        {
            Position = pos;
            Timer = time;
        }
    }


    /**
	 * Nova shoots a barrage of magic balls around it
	 */
    class TowerNovaActorBehavior : BaseTowerActorBehavior
    {
        /// <summary>
        /// Number of projectiles in each ring.
        /// </summary>
        private readonly int parts;
        
        public override Sprite Sprite
        {
            get
            {
                if (!Attacking)
                {
                    return sprites[0];
                }
                else
                {
                    return sprites[1];
                }
            }
        }

        public TowerNovaActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.parts = obj.Get("nova-parts").GetInteger();
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            this.sprites = new Sprite[2];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["attack"];
            this.RefreshSize();
        }

        /// <summary>
        /// Clients return at once; only the server counts down. The countdown runs only while the
        /// target is in aggro range and goes back to freq whenever it leaves. A target must
        /// therefore stay in range for a full freq before each shot.
        /// </summary>
        public override void TowerUpdate(int ms)
        {
            /*
             * Server doesn't have this material.
             * Keep track of time in server and notify the client when the
             * tower attacks.
            */
            if(Network.IsClient)
            {
                return;
            }

            float distSq = (actor.Position - target.Position).LengthSquared;
            if (distSq < aggroRange * aggroRange)
            {
                countdown -= ms;
                if (countdown <= 0)
                {
                    // Assigned rather than added, so any overshoot past zero is dropped.
                    countdown = freq;
                    actor.Attack();
                }
            }
            else
            {
                countdown = freq;
            }
        }

        public override void DoAttack(WorldActor actor)
        {
            Vector2 myPos = actor.Position;
            // Projectiles go into the depth-0 node containing the tower's position.
            WorldNode node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(myPos.X, myPos.Y, 0);
            for (int i = 0; i < parts; i++)
            {
                // Even spacing: with parts = 8 the angles are 0, π/4, …, 7π/4, which is 45° apart.
                // With parts = 0 the loop fires nothing.
                float dir = (float)Math.PI * 2 / parts * i;

                WorldProjectile part = projectile.Produce(actor, myPos, DamageMul, false);
                part.SetDirection((float)Math.Cos(dir), (float)Math.Sin(dir));

                node.Place(part.Position.X, part.Position.Y, part, false);
            }
        }
    }

    /**
	 * Tracking tower turns towards its target and shoots magic balls at it
	 */
    class TowerTrackingActorBehavior : BaseTowerActorBehavior
    {
        /// <summary>
        /// Number of facing sprites, looked up by the keys "0" through dirs-1.
        /// </summary>
        private int dirs;

        public override Sprite Sprite
        {
            get
            {
                return sprites[direction];
            }
        }

        public TowerTrackingActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.dirs = obj.Get("directions").GetInteger();
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            this.sprites = new Sprite[dirs];
            for (int i = 0; i < dirs; i++)
            {
                // Sprite keys are the decimal index as a string.
                this.sprites[i] = sprites[i + ""];
            }
            this.RefreshSize();
        }

        public override void TowerUpdate(int ms)
        {
            float dx = target.Position.X - actor.Position.X;
            float dy = target.Position.Y - actor.Position.Y;

            // Adding π moves atan2's range of −π..π to 0..2π, so angle 0 means the target lies in
            // the −X direction.
            float angle = (float)Math.Atan2(dy, dx) + (float)Math.PI; // 0 to 2PI
            // The −1/2 + 1 amounts to +0.5, which rounds angle / (2π/dirs) to the nearest sector.
            // With dirs = 8 and angle 1.2: 1.2 / 0.785 ≈ 1.53, plus 0.5 gives 2.03, index 2.
            // Angles just under 2π give 8, which wraps to 0.
            direction = ((int)(angle / ((float)(Math.PI) * 2 / dirs) - (1.0f / 2) + 1)) % dirs;

            /*
             * Server doesn't have this material.
             * Keep track of time in server and notify the client when the
             * tower attacks.
            */
            if (Network.IsClient)
            {
                // Facing is computed before this return, so clients also turn the tower.
                return;
            }

            float distSq = dx * dx + dy * dy;
            if (distSq < aggroRange * aggroRange)
            {
                countdown -= ms;
                if (countdown <= 0)
                {
                    countdown = freq;
                    actor.Attack();
                }
            }
            else
            {
                countdown = freq;
            }            
        }

        public override void DoAttack(WorldActor actor)
        {
            WorldProjectile ball = projectile.Produce(actor, actor.Position, DamageMul, false);
            // Aims along the offset to the target's position at the moment of firing.
            ball.SetDirection(target.Position.X - actor.Position.X, target.Position.Y - actor.Position.Y);

            // Unlike the nova, the shot is placed straight into BaseWorld.
            EnemyHiveMind.Instance.BaseWorld.Place(ball.Position.X, ball.Position.Y, ball, false);
        }
    }
}
