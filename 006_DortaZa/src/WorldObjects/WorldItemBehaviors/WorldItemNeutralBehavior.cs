/*
 * Item behavior that never reacts: it lies on layer 20, can be walked on, is static, accepts
 * collisions, is not affected by hits and does nothing on update or destroy. Id and Param are
 * stored as given.
 */
using OpenTK;

using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects.WorldItemBehaviors
{
    public class WorldItemNeutralBehavior : IWorldItemBehavior
    {
		public readonly string Id;
		public readonly BehaviorData Param;

		public int Layer
		{
			get
			{
				return 20;
			}
		}

		public bool IsWalkable
		{
			get
			{
				return true;
			}
		}

		public WorldItemNeutralBehavior(string id, BehaviorData param)
		{
			Id = id;
			Param = param;
		}

		public void Initialize(WorldItem worldItem)
		{

		}

		public bool IsStatic()
		{
			return true;
		}

		public bool CollisionResponse
		{
			get
			{
				return true;
			}
		}

		public bool OnCollision(WorldActor actor, WorldItem worldItem)
		{
			// Returning true accepts each collision without further action.
			return true;
		}

		public void OnSeparation(WorldActor actor, WorldItem worldItem)
		{
		}

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            // False for every hit, whatever the damage.
            return false;
        }

		public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
		{
		}

		public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
		{
			// Always false, so the item's Update never reports anything from this behavior.
			return false;
		}
    }
}
