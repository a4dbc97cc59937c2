/*
 * Supplies behaviours for the editor's world objects. Items get a neutral behaviour, and actors
 * get a passive one that carries an optional range-marker value. Projectiles get null, and loading
 * saved actor behaviour does nothing.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	public class EditorWorldItemBehaviorFactory : IWorldObjectBehaviorFactory
	{
		#region Implementation of IWorldObjectBehaviorFactory

		public IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data)
		{
			return new WorldItemNeutralBehavior(id, data);
		}

		public IActorBehaviour ProduceActorBehavior(string id, BehaviorData data)
		{
			return new EditorActorBehaviour(data);
		}

		public IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData behavior)
		{
			return null;
		}

		public CustomBuffProducer ProduceCustomBuff(uint id, BehaviorData behavior)
		{
			return new CustomBuffProducer(id, behavior);
		}

		public void LoadActorBehavior(WorldNode world, SObject save, WorldActor actor)
		{

		}

		#endregion
	}

	internal class EditorActorBehaviour : PassiveActorBehaviour
	{
		public readonly float RangeMarker;

		public EditorActorBehaviour(BehaviorData param) : base(1)
		{
			var rangeMarker = param.Get("editor-range-marker");
			// When "editor-range-marker" is absent from the behaviour data, the marker is 0.
			RangeMarker = rangeMarker.IsNull() ? 0f : rangeMarker.GetFloat();
		}
	}
}
