using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects
{
    /// <summary>
    /// Turns the behaviour ids and data of loaded types into behaviours; the game and the editor
    /// each bring their own.
    /// </summary>
    public interface IWorldObjectBehaviorFactory
    {
        IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data);
        IActorBehaviour ProduceActorBehavior(string id, BehaviorData data);
        IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData data);
        CustomBuffProducer ProduceCustomBuff(uint id, BehaviorData data);
        void LoadActorBehavior(WorldNode world, SObject save, WorldActor actor);
    }
}
