/*
 * A script node that keeps firing projectiles in a fixed direction, with random spread, while a
 * player is near it. Initialize turns the chosen direction into an angle and reads the projectile
 * type and timing from the parameters. On an enabled node, each Update counts down the spawn timer
 * and places new projectiles in the world. ProjectileSpewerProducer builds the node either with
 * defaults or from saved parameters, reading the direction as an index into the directions list.
 */
using System;
using OpenTK;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ScriptNodes
{
    public class ProjectileSpewer : BaseScriptNode
    {
        private ProjectileType proj;
        /// <summary>
        /// Base angle in radians from Atan2: Up is -π/2, Down π/2, Left π and Right 0.
        /// </summary>
        private float dirAng;

        private int spawnRate;
        private float spread;

        /// <summary>
        /// Milliseconds left until the next shot; inside Update it can go negative before the loop
        /// catches up.
        /// </summary>
        private int counter;
        private bool enabledLastFrame;

        /// <summary>
        /// The constructor indexes this array with the direction value and Initialize matches its
        /// strings, so their order and spelling must stay in step.
        /// </summary>
        public static readonly string[] directions = new string[] { "Up", "Down", "Left", "Right" };
        public ProjectileSpewer(Sprite icon, Color color, ResourceBank res, int dir, string proj, float spread, int spawnRate)
            : base(icon, color, true)
        {
            base.Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Direction", directions[dir],
                    directions, false),
                new MultiChoiceScriptNodeParameter("Projectile", proj,
                    res.GetAllResourceNames<ProjectileType>(), false),
                new FloatScriptNodeParameter("Spread", spread, 0, 2),
                new IntegerScriptNodeParameter("Spawn rate", spawnRate, 5, 1000),
            };
            enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            switch ((string)Parameters[0].Value)
            {
                case "Up":
                    dirAng = (float)Math.Atan2(-1, 0);
                    break;
                case "Down":
                    dirAng = (float)Math.Atan2(1, 0);
                    break;
                case "Left":
                    dirAng = (float)Math.Atan2(0, -1);
                    break;
                case "Right":
                    dirAng = (float)Math.Atan2(0, 1);
                    break;
            }
            // Without a running game the projectile type stays unresolved, and Update then skips
            // all spawning.
            if (GameBase.Instance != null)
            {
                proj = GameBase.Instance.resources.GetResource<ProjectileType>((string)Parameters[1].Value);
            }
            spread   = (float)Parameters[2].Value;
            spawnRate = (int)Parameters[3].Value;
            // The first shot comes one full spawn interval after start.
            counter  = spawnRate;
        }

        public override bool SyncExecution => false;

        public override void OnExecute() { }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (GameBase.Instance == null)
            {
                return base.Update(ms, worldNode);
            }

            // Enable-sync fix
            if (Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            if (Enabled)
            {
                var players = GameBase.Instance.GetPlayers();
                bool sawPlayer = true;
                // sawPlayer becomes false when any player is within 25 units (squared distance
                // below 625), and only then does the node fire.
                foreach (var player in players)
                {
                    float len = (player.Position - Position).LengthSquared;
                    if (len < (25 * 25))
                    {
                        sawPlayer = false;
                        break;
                    }
                }
                if (!sawPlayer)
                {
                    counter -= ms;
                    // The loop fires several shots in one update when ms exceeds the interval.
                    // Example: spawnRate 50, counter 50 and ms 120 give -70, then -20 after one
                    // shot, then 30 after a second, so two shots. The minimum rate of 5 keeps this
                    // loop finite.
                    while (counter <= 0)
                    {
                        counter += spawnRate;
                        WorldProjectile impl = proj.Produce(this, new Vector2(Position.X, Position.Y), 1, false, -1);
                        // Offsets the base angle by a random amount within ±π·spread/2. A spread
                        // of 0.5 allows up to ±π/4, and the maximum of 2 covers the full circle.
                        float dir = dirAng + (float)(EnemyHiveMind.Random.NextDouble() - 0.5) * (float)Math.PI * spread;
                        impl.SetDirection((float)Math.Cos(dir), (float)Math.Sin(dir));
                        worldNode.Place(impl.Position.X, impl.Position.Y, impl);
                    }
                }
            }
            return base.Update(ms, worldNode);
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("direction", ProjectileShooter.ArrEntry(directions, (string)Parameters[0].Value));
            obj.Set("projectile", (string)Parameters[1].Value);
            obj.Set("spread", (float)Parameters[2].Value);
            obj.Set("spawn-rate", (int)Parameters[3].Value);
            return SValue.FromObject(obj);
        }
    }

    public class ProjectileSpewerProducer : BaseScriptProducer
    {
        private ResourceBank res;

        public ProjectileSpewerProducer(Sprite sprite, Color color, ResourceBank res) : base(sprite, color)
        {
            this.res = res;
        }

        public override string Name
        {
            get { return "ProjectileSpewer"; }
        }

        public override WorldObject DoProduce()
        {
            // Defaults are direction index 0 (Up), an empty projectile name, a spread of 0.5 and a
            // spawn rate of 50.
            return new ProjectileSpewer(icon, color, res, 0, "", 0.5f, 50);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            return new ProjectileSpewer(icon, color, res, obj.Get("direction").GetInteger(),
                obj.Get("projectile").GetString(), obj.Get("spread").GetFloat(), obj.Get("spawn-rate").GetInteger());
        }
    }
}
