using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors
{
    /// <summary>
    /// A tower that fires a projectile every freq milliseconds while its target is in range. The
    /// host times the shots and tells the clients through UnitAttack.
    /// </summary>
    abstract class BaseTowerActorBehavior : BaseEnemyBehavior
    {
        protected int freq;
        protected int countdown;
        protected ProjectileType projectile;

        public override bool IgnoreHitEffects
        {
            get { return true; }
        }

        public override bool IsWalkable
        {
            get { return false; }
        }

        public BaseTowerActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.aggroRange = obj.Get("aggro-range").GetFloat();
            this.lookRange = aggroRange;
            this.freq = obj.Get("frequency").GetInteger();
            this.countdown = freq;
            this.projectile = resBank.GetResource<ProjectileType>(obj.Get("projectile").GetString());
        }

        public abstract void TowerUpdate(int ms);

        public abstract void DoAttack(WorldActor actor);

        protected override bool DoUpdate(int ms)
        {
            TowerUpdate(ms);

            if (attacking > 0)
                attacking -= ms;

            if (Sprite.Update(ms))
                RefreshSize();
            return false;
        }

        public override void Attack(WorldActor actor)
        {
            if (!Network.IsClient)
                Network.SendToAll("UnitAttack", actor.NodeId);

            // Set first so the length read below is the attack sprite's.
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            RefreshSize();
            DoAttack(actor);

            if (attackSnd != null)
                attackSnd.Play3D(actor.Position, false, -1.0f);
        }
    }
}
