/*
 * Default actor behaviour that does no attacking of its own. It picks one of eight facings from
 * the actor's movement, chooses an idle, walk or attack sprite for that facing, animates it, and
 * tracks health as a fraction of maxHp. WorldActor calls Initialize once with named sprites, then
 * Update each frame. Damaged lowers health, and both it and Update report death by returning true.
 * Size is recomputed from the current sprite frame whenever the sprite's Update returns true.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Drawing;

using OpenTK;

using FarseerPhysics.Dynamics;

namespace DortaZa.WorldObjects
{
    public class PassiveActorBehaviour : IActorBehaviour
    {
        protected RectangleF size;

        protected Sprite[] sprites;

        /// <summary>
        /// Remaining attack time in milliseconds. A positive value means attacking, and Update
        /// counts it down by the elapsed ms.
        /// </summary>
        protected int attacking;
        protected int direction;

        protected bool idle;

        protected int maxHp;

        public RectangleF Size { get { return size; } }

        public virtual bool Attacking
        {
            get { return attacking > 0; }
        }

        public virtual ActorCategory Category { get { return ActorCategory.Enemy; } }
        public virtual int Layer { get { return 20; } }

        public virtual bool IsWalkable { get { return true; } }

        public virtual bool AllowDeactivate { get { return true; } }

        public virtual Color SpriteColor { get { return Color.White; } }

        public DortaZa.WorldObjects.WorldObjectProducers.BehaviorData ProducerData { get; set; }

        /// <summary>
        /// Index layout: 0–7 idle, 8–15 walk, 16–23 attack. Each group is ordered west, northwest,
        /// north, northeast, east, southeast, south, southwest. Attacking takes precedence over
        /// idle.
        /// </summary>
        public virtual Sprite Sprite { get { return sprites[direction + (this.Attacking ? 16 : (idle ? 0 : 8))]; } }
        public float Health { get; set; }

        public bool Immortal { get; set; }

        public PassiveActorBehaviour(int hp)
        {
            this.size = new RectangleF(0f, 0f, 0f, 0f);

            // Health is a fraction where 1 is full and 0 or below is dead; maxHp converts damage
            // points into this scale.
            this.Health = 1f;

            this.maxHp = hp;
        }

        public virtual void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            if (sprites == null)
            {
                return;
            }
            this.sprites = new Sprite[16 + 8];
            // In the editor, all 24 slots get one sprite. It prefers "default", then "0", then
            // "south", and otherwise takes the first entry the dictionary enumerates.
            if (EnemyHiveMind.InEditor)
            {
                Sprite tmpSpr = null;
                if (sprites.ContainsKey("default"))
                {
                    tmpSpr = sprites["default"];
                }
                else if (sprites.ContainsKey("0"))
                {
                    tmpSpr = sprites["0"];
                }
                else if (sprites.ContainsKey("south"))
                {
                    tmpSpr = sprites["south"];
                }
                else
                {
                    foreach (var s in sprites.Values)
                    {
                        tmpSpr = s;
                        break;
                    }
                }
                for (int i = 0; i < this.sprites.Length; i++)
                {
                    this.sprites[i] = tmpSpr;
                }
            }
            else
            {
                // Outside the editor all 24 named sprites are required; a missing key throws
                // KeyNotFoundException.
                this.sprites[0] = sprites["west"];
                this.sprites[1] = sprites["northwest"];
                this.sprites[2] = sprites["north"];
                this.sprites[3] = sprites["northeast"];
                this.sprites[4] = sprites["east"];
                this.sprites[5] = sprites["southeast"];
                this.sprites[6] = sprites["south"];
                this.sprites[7] = sprites["southwest"];
                this.sprites[0 + 8] = sprites["west-walk"];
                this.sprites[1 + 8] = sprites["northwest-walk"];
                this.sprites[2 + 8] = sprites["north-walk"];
                this.sprites[3 + 8] = sprites["northeast-walk"];
                this.sprites[4 + 8] = sprites["east-walk"];
                this.sprites[5 + 8] = sprites["southeast-walk"];
                this.sprites[6 + 8] = sprites["south-walk"];
                this.sprites[7 + 8] = sprites["southwest-walk"];
                this.sprites[0 + 16] = sprites["west-attack"];
                this.sprites[1 + 16] = sprites["northwest-attack"];
                this.sprites[2 + 16] = sprites["north-attack"];
                this.sprites[3 + 16] = sprites["northeast-attack"];
                this.sprites[4 + 16] = sprites["east-attack"];
                this.sprites[5 + 16] = sprites["southeast-attack"];
                this.sprites[6 + 16] = sprites["south-attack"];
                this.sprites[7 + 16] = sprites["southwest-attack"];
            }

            this.RefreshSize();
        }

        public virtual bool Update(int ms, WorldActor worldActor, Body body)
        {
            // The actor is idle when the squared length of its movement vector is zero, and
            // direction then keeps its last value.
            this.idle = worldActor.MoveDirection.X * worldActor.MoveDirection.X + worldActor.MoveDirection.Y * worldActor.MoveDirection.Y <= 0f;
            if (!idle)
            {
                float angle = (float)Math.Atan2(worldActor.MoveDirection.Y, worldActor.MoveDirection.X) + (float)Math.PI;
                // Atan2 plus pi maps the heading into [0, 2pi]. Dividing by pi/4 and adding 0.5
                // rounds to the nearest eighth, and % 8 folds 8 back to 0. For example, moving
                // (-1, 0) gives 2pi, then 8.5, then index 0 (west), and moving (0, 1) gives 3pi/2,
                // then 6.5, then index 6 (south).
                direction = (int)((angle / (float)(Math.PI * 0.25)) - 0.5f + 1f) % 8;
            }

            if (this.Attacking)
            {
                this.attacking -= ms;
            }

            // Size follows the animation only when the sprite reports a change.
            if (this.Sprite.Update(ms))
            {
                this.RefreshSize();
            }

            return this.Health <= 0f;
        }

        public virtual bool Kill()
        {
            return true;
        }

        public virtual void Attack(WorldActor actor)
        {
        }

        public virtual bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            if (this.Immortal)
            {
                return false;
            }

            // For example, maxHp 200 and dmg 50 lower Health by 0.25.
            this.Health -= (float)dmg / (float)this.maxHp;

            if (!canKill)
            {
                // When the hit may not kill, health is held at no less than one hit point, which
                // is 1/maxHp.
                this.Health = Math.Max(1f / this.maxHp, this.Health);
            }

            return this.Health <= 0f;
        }

        public virtual void OnDestroy(WorldNodeLeaf worldNode)
        {
        }

        public virtual bool OnCollision(WorldObject worldObject, Vector2 normal)
        {
            return true;
        }

        public virtual SObject Save()
        {
            return null;
        }

        public virtual void ManaChange(int mana)
        {
        }
        public virtual void Heal(int amnt)
        {
        }

        public void RefreshSize()
        {
            size.X = this.Sprite.Origin.X * this.Sprite.Scale;
            size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;

            size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
            size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
        }
    }
}
