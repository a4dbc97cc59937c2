/*
 * A timed explosive world item. OnUpdate adds up elapsed milliseconds, and once the total passes
 * the configured delay the bomb explodes a single time. It plays sound and particles and spawns
 * optional gibs. It then raycasts toward every non-projectile object in a square around itself and
 * damages those the ray reaches, with damage falling off by distance and an optional buff
 * attached. Configure sets the owner, damage, radius and light; the constructor calls it itself
 * only when the data gives a positive splash. BombSplash filters the raycasts through the shared
 * lookingFor field. OnDestroy spawns loot when not running as a client.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.Behaviors.Players;
using DortaZa.Audio;
using OpenTK;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.WorldItemBehaviors;
using Color = DortaZa.Color;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemBombBehavior : IWorldItemBehavior
    {
        /// <summary>
        /// Milliseconds since the item was created, including the delay before the explosion. After
        /// the explosion it is also compared against the sprite length.
        /// </summary>
        private int time;
        private int explodeDelay;
        private Sound explodeSnd;
        private Sprite explodeSprite;
        private Light explodeLight;
        /// <summary>
        /// Makes the explosion run only once; later updates only check whether the sprite has
        /// finished.
        /// </summary>
        private bool exploded;

        private int dmg;
        private float splash;
        private CustomBuffProducer buff;
        private bool dmgAll;
        private bool noLamp;

        private WorldActor owner;
        private LootTable lootTable;
        private GibStyle gib;

        /// <summary>
        /// The object the current ray is aimed at. BombSplash reads it so the ray is not ignored
        /// when it reaches the target.
        /// </summary>
        private DortaZa.WorldObjects.WorldObject lookingFor;

        public int Layer
        {
            get { return 20; }
        }

        public bool IsWalkable
        {
            get { return false; }
        }

        public bool CollisionResponse
        {
            get { return false; }
        }

        public WorldItemBombBehavior(BehaviorData p, ResourceBank resBank)
        {
            time = 0;
            this.explodeDelay = p.Get("explode-delay").GetInteger();
            this.explodeSnd = resBank.GetResource<Sound>(p.Get("explode-snd").GetString());
            this.explodeSprite = resBank.GetResource<Sprite>(p.Get("explode-particle").GetString());

            //Optionals

            SValue v = p.Get("dmg");
            // Absent or wrongly typed optional keys fall back to defaults: dmg 0, splash 0,
            // dmg-all true, no-lamp false.
            dmg = v.Type == SValueType.Integer ? v.GetInteger() : 0;
            v = p.Get("splash");
            splash = v.Type == SValueType.Float ? v.GetFloat() : 0;
            v = p.Get("dmg-all");
            dmgAll = v.Type == SValueType.Boolean ? v.GetBoolean() : true;
            v = p.Get("no-lamp");
            noLamp = v.Type == SValueType.Boolean ? v.GetBoolean() : false;
            SValue l = p.Get("loot");
            if (l.Type != SValueType.Null)
            {
                lootTable = new LootTable(l, resBank);
            }
            SValue b = p.Get("buff");
            if (b.Type == SValueType.String)
            {
                buff = resBank.GetResource<CustomBuffProducer>(b.GetString());
            }

            SValue g = p.Get("gib");
            if (g.Type == SValueType.String)
            {
                gib = resBank.GetResource<GibStyle>(g.GetString());
            }

            // With a positive splash the bomb configures itself with no owner. Otherwise the light
            // and owner stay unset until Configure is called.
            if (splash > 0)
            {
                this.Configure(null, dmg, splash);
            }
        }

        public void Initialize(WorldItem worldItem)
        {
        }

        public void Configure(WorldActor owner, int dmg, float splash)
        {
            this.owner = owner;
            this.splash = splash;
            this.dmg = dmg;
            if (!noLamp)
            {
                // Two light values scale with splash. For example, splash 2 gives 20 and 6.
                this.explodeLight = new Light(Vector2.Zero, splash * 10, Color.Blue, Color.Orange, Color.Red, splash * 3, new Color(80, 80, 80), new Color(80, 60, 0), new Color(80, 0, 0));
            }
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            this.time += ms;
            if (exploded)
            {
                // Returns true once total time since creation exceeds the item sprite's length.
                return worldItem.Sprite.Length < time; //This bomb is done exploding
            }
            // The check is strictly greater than, so the bomb explodes on the first tick after
            // explode-delay has passed.
            if (time > explodeDelay)
            {
                exploded = true;
                explodeSnd.Play3D(worldItem.Position, false, -1);
                ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.15f, explodeSprite, Vector2.Zero, 2f, 0.2f, 50, 3, 100);
                // This second spawner carries the light and scales one of its values by splash.
                ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.15f, explodeSprite, Vector2.Zero, 2f, 0.3f * splash, 75, 1, 100, explodeLight);
                if (gib != null)
                {
                    WorldGib.SpawnGibs(worldItem.Position, gib, 1.0f);
                }

                var query = new List<WorldObject>();
                // A square centred on the bomb with side 2 * splash. For example, splash 1.5 at
                // (10, 4) gives a 3 by 3 rectangle starting at (8.5, 2.5).
                var area = new RectangleF(worldItem.Position.X - splash, worldItem.Position.Y - splash,
                                          splash * 2, splash * 2);
                PhysicsSystem.QueryRect(area, query.Add);
                var direction = new Vector2(0, 0);
                foreach (var item in query)
                {
                    // Projectiles inside the area are neither damaged nor sprayed with particles.
                    if (!(item is WorldProjectile))
                    {
                        direction = item.Position - worldItem.Position;
                        direction.Normalize();
                        this.lookingFor = item;
                        // The ray runs splash units toward the target. BombSplash lets it pass
                        // through other actors, projectiles and shoot-through bodies, so only a
                        // solid body in between can stop it.
                        RaycastResult raycastResult = 
                            PhysicsSystem.RayCastToWithIgnore(worldItem.Position.X, worldItem.Position.Y, 
                            worldItem.Position.X + direction.X * splash, worldItem.Position.Y + direction.Y * splash, this.BombSplash);

                        // Only a target whose body is the ray's first hit is affected, so a wall
                        // between the bomb and the object shields it.
                        if (raycastResult.HitBody == item.PhysicsBody)
                        {
                            
                        float distance = (worldItem.Position - raycastResult.HitPosition).Length;
                        // Distance to the hit point, reduced by 0.33 and clamped at zero, so
                        // objects right at the bomb take full damage.
                        distance = System.Math.Max(0, distance - 0.33f);
                        bool isActor = item is WorldActor;
                        ActorCategory ignoreCategory = ActorCategory.Actor;
                        // With no owner, actors of category Actor are spared; with an owner, the
                        // owner's category is spared. dmgAll overrides this, and non-actors are
                        // always affected.
                        if(owner != null)
                        {
                            ignoreCategory = owner.Category;
                        }
                        if (!isActor || ((WorldActor)item).Category != ignoreCategory || this.dmgAll)
                        {
                            if (dmg > 0)
                            {
                                WorldObject dmgAgent = owner == null ? (WorldObject)worldItem : (WorldObject)owner;
                                IBuff b = buff == null ? null : buff.Produce(dmgAgent, false);
                                // Damage falls off linearly and is at least 1. For example, dmg
                                // 40, splash 2 and a hit at 1.33 give distance 1.0, pDist 0.5 and
                                // damage 20.
                                float pDist = distance / splash;
                                if (item.Hit(dmgAgent, Math.Max(1, (int)((1 - pDist) * dmg)), b))
                                {
                                    // When Hit reports true for an actor and the bomb has an
                                    // owner, the owner's behavior is cast to PlayerActorBehavior
                                    // and credited with a combo kill.
                                    if (isActor && owner != null)
                                    {
                                        ((PlayerActorBehavior)owner.Behavior).ComboKill();
                                    }
                                }
                            }
                            // Every affected actor gets a particle spray along the blast
                            // direction, even when dmg is 0.
                            if (isActor)
                                ParticleSystem.Instance.SpawnParticles(worldItem.Position, this.explodeSprite, direction,
                                                                       4, 6, 1.2f, 0.2f, 4);
                        }}
                    }
                }
            }
            // Returns false on every tick until the post-explosion check above returns true.
            return false;
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            return false;
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            if (lootTable != null && !Network.IsClient)
            {
                // Loot is placed in the base world at the bomb's position.
                lootTable.SpawnLoot(DortaZa.EnemyHiveMind.Instance.BaseWorld, worldItem.Position);
            }
        }
        
        /// <summary>
        /// Raycast filter where true means skip this object. The current target returns false so
        /// the ray can stop on it; otherwise shoot-through bodies, actors and projectiles are
        /// skipped, and anything else blocks.
        /// </summary>
        private bool BombSplash(WorldObject obj)
        {
            if (obj == lookingFor)
                return false;
            if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
            {
                return true;
            }

            if (obj is WorldActor || obj is WorldProjectile)
            {
                return true;
            }
            return false;
        }

        public bool IsStatic()
        {
            return false;
        }
    }
}
