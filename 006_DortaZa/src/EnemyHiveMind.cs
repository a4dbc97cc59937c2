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
        public WorldNode BaseWorld { get; set; }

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
