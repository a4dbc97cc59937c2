/*
 * Loaded projectile template with per-direction sprites and destroy sprites, damage, speed,
 * collision size, hit sound and behaviour data. Produce makes a WorldProjectile from it. The new
 * instance gets its own Sprite.Copy results and a behaviour from the factory, and is then placed
 * at the given position.
 */
using System;

using OpenTK;

using DortaZa.Audio;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    public class ProjectileType
    {
        private string name;
        private IWorldObjectBehaviorFactory objBehaviorFactory;
        private BehaviorData behavior;

        public string Name { get { return name; } }

        public Sprite[] Sprites { get; private set; }
        public Sprite[] DestroySprites { get; private set; }

        public float CollisionSize { get; private set; }

        public int Damage { get; private set; }
        public float Speed { get; private set; }

        public Sound HitSound { get; private set; }

        public Light Light { get; private set; }

        public ProjectileType(string name, Sprite[] sprites, Sprite[] destroySprites, int damage, float speed, float collisionSize, 
            Sound hitSound, IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light)
        {
            this.name = name;

            this.Sprites = sprites;
            this.DestroySprites = destroySprites;
            
            this.CollisionSize = collisionSize;
            
            this.Damage = damage;
            this.Speed = speed;

            this.HitSound = hitSound;

            this.objBehaviorFactory = objBehaviorFactory;
            this.behavior = behavior;

            this.Light = light;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public WorldProjectile Produce(WorldObject owner, Vector2 pos, float damageMultiplier = 1f, bool husk = false, int damage = -1, Action<WorldObject> onKill = null)
        {
            // Every flying sprite must be non-null here; the loader rejects types with a missing
            // direction.
            var sprites = new Sprite[this.Sprites.Length];
            for (int i = 0; i < this.Sprites.Length; i++)
            {
                sprites[i] = this.Sprites[i].Copy();
            }

            var destroySprites = new Sprite[this.DestroySprites.Length];
            for (int i = 0; i < this.DestroySprites.Length; i++)
            {
                // Destroy sprites are optional per direction, so null slots stay null.
                if (this.DestroySprites[i] != null)
                {
                    destroySprites[i] = this.DestroySprites[i].Copy();
                }
            }

            // Without a factory the projectile gets no behaviour, and WorldProjectile then ends it
            // on its plain timeout.
            var beh = objBehaviorFactory != null ? objBehaviorFactory.ProduceProjectileBehavior(behavior.Id, behavior) : null;
            // A damage of -1 means use the type's Damage. The multiplier is applied afterwards and
            // the result truncated, so 7 * 0.5 = 3.5 gives 3 and 10 * 1.5 gives 15.
            var result = new WorldProjectile(husk, sprites, destroySprites, (int)((damage == -1 ? this.Damage : damage) * damageMultiplier), this.Speed, owner, this.CollisionSize, this.HitSound, beh, this.Light, onKill);

            result.Position = pos;

            return result;
        }
    }
}
