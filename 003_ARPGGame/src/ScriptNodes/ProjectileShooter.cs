/*
 * Fires a projectile of a chosen type from the node's position in one of four axis directions each
 * time the node runs. Initialize turns the direction name into a unit vector and resolves the
 * projectile type from the game's resources. OnExecute, which clients run as well, produces the
 * projectile, aims it and places it into the enemy hive mind's base world.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Color = DortaZa.Color;


namespace ARPGGame.ScriptNodes
{
    public class ProjectileShooter : BaseScriptNode
    {
        public static readonly string[] directions = new string[] { "Up", "Down", "Left", "Right" };

        private Vector2 direction;
        private ProjectileType proj;

        /// index for direction, path for proj
        public ProjectileShooter(Sprite icon, Color color, ResourceBank res, int dir, string proj)
            : base(icon, color, true)
        {
            // The ResourceBank passed in only supplies the list of projectile names; the type
            // itself is later loaded from GameBase's resources.
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Direction", directions[dir], directions, false),
                new MultiChoiceScriptNodeParameter("Projectile", proj, res.GetAllResourceNames<ProjectileType>(), false)
            };
        }

        public override void Initialize(WorldNode world)
        {
            switch ((string)Parameters[0].Value)
            {
                case "Up":
                    // Y grows downward here: Up is (0, -1) and Down is (0, 1). A name that matches
                    // no case leaves direction at its previous value, which is zero before the
                    // first assignment.
                    direction = new Vector2(0f, -1f); break;
                case "Down":
                    direction = new Vector2(0f, 1f); break;
                case "Left":
                    direction = new Vector2(-1f, 0f); break;
                case "Right":
                    direction = new Vector2(1f, 0f); break;
            }

            if (GameBase.Instance != null)
            {
                proj = GameBase.Instance.resources.GetResource<ProjectileType>((string)Parameters[1].Value);
            }
        }

        public override bool SyncExecution
        {
            get
            {
                return true;
            }
        }

        public override void OnExecute()
        {
            WorldProjectile projectile = proj.Produce(this, new Vector2(Position.X, Position.Y), 1f, false, -1, null);
            projectile.SetDirection(direction.X, direction.Y);

            var hive = EnemyHiveMind.Instance;
            hive.BaseWorld.Place(Position.X, Position.Y, projectile, false); 
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            sobj.Set("direction", ArrEntry(directions, (string)Parameters[0].Value));
            sobj.Set("projectile", (string)Parameters[1].Value);
            return SValue.FromObject(sobj);
        }

        /// <summary>
        /// Returns the position of str in array, or 0 when it is absent, so an unknown name is
        /// saved as Up.
        /// </summary>
        public static int ArrEntry(string[] array, string str)
        {
            for (int i = 0;i < array.Length;i++)
            {
                if (str == array[i])
                    return i;
            }

            return 0;
        }
    }
}
