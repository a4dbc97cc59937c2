/*
 * A lightning projectile that flies until it exceeds its range, then bursts. On destruction it
 * spawns particles and plays its hit sound. On the non-husk side, it also places a
 * WarlockLightningStrike at its final position, which carries the damage and bounce count into a
 * chain of bolts.
 */
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using OpenTK;

using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

using Color = DortaZa.Color;
using RectangleF = System.Drawing.RectangleF;
using Keys = OpenTK.Input.Key;

namespace ARPGGame.Behaviors.Players.Warlock
{
    public class WarlockLightningBall : WorldProjectile
    {
        #region Vars
        Vector2 startPos;
        float range;
        Sprite particle;

        DortaZa.Audio.Sound hitSnd;
        WorldActor owner;
        bool husk;
        int dmg;
        int bounces;
        #endregion

        #region Properties
        public override Light Light { get { return null; } }
        #endregion
        #region Constructor
        public WarlockLightningBall(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, Sprite particle, float range, float speed, WorldActor owner, float collisionSize, DortaZa.Audio.Sound hitSnd, int dmg, int bounces)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null, null)
        {
            this.dmg = dmg;
            this.bounces = bounces;
            this.owner = owner;
            this.range = range;
            this.startPos = new Vector2(pos.X, pos.Y);
            Position = pos;
            this.particle = particle;
            this.hitSnd = hitSnd;
            this.husk = husk;
        }
        #endregion
        #region Methods
        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            ParticleSystem.Instance.SpawnParticleSpawner(Position, 0.5f, particle, Vector2.Zero, 1, 0.3f, 75, 10, 25, null);
            hitSnd.Play3D(Position, false);

            // Only the controlling side starts the damaging chain, so husk copies show the burst
            // alone.
            if (!husk)
                worldNode.Place(Position.X, Position.Y, new WarlockLightningStrike(Position, owner, particle, dmg, bounces));
        }
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // The squared comparison avoids a root: a range of 4 ends the ball once its squared
            // distance from startPos exceeds 16.
            if ((Position - startPos).LengthSquared > range * range)
                Finished = this;

            return base.Update(ms, worldNode);
        }
        #endregion
    }
}
