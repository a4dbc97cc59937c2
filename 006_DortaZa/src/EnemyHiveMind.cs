namespace DortaZa
{
    /// <summary>
    /// Shared state the enemies and world objects reach without a reference: the camera, the level
    /// being played and the difficulty multipliers. Each new instance replaces the last.
    /// </summary>
    public class EnemyHiveMind
    {
        public static EnemyHiveMind Instance { get; private set; }

        public static System.Random Random = new System.Random();

        public static bool InEditor;

        public Camera Camera { get; private set; }
        private WorldNode baseWorld;

        /// <summary>
        /// The root of the world tree that holds the node it was given, so that searches and the
        /// pathfinder cover the whole level.
        /// </summary>
        public WorldNode BaseWorld
        {
            get
            {
                while (baseWorld != null && baseWorld.Parent != null)
                    baseWorld = baseWorld.Parent;
                return baseWorld;
            }
            set { baseWorld = value; }
        }

        public float EnemyHealthAll { get; set; }
        public float EnemyHealthMultiplier { get; set; }
        public float EnemyDamageMultiplier { get; set; }
        public float EnemySpeedMultiplier { get; set; }
        public float SpawnFrequencyMultiplier { get; set; }
        public float MoneyMultiplier { get; set; }

        public EnemyHiveMind(Camera camera)
        {
            Instance = this;
            this.Camera = camera;

            this.EnemyHealthAll = 1f;
            this.EnemyHealthMultiplier = 1f;
            this.EnemyDamageMultiplier = 1f;
            this.EnemySpeedMultiplier = 1f;
            this.SpawnFrequencyMultiplier = 1f;
            this.MoneyMultiplier = 1f;
        }
    }
}
