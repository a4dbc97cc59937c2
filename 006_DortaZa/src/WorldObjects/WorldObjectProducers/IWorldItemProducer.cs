using OpenTK;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// A loaded type that places objects in the world: doodads, items, actors, prefabs and script
    /// nodes.
    /// </summary>
    public interface IWorldItemProducer
    {
        string Name { get; }
        Sprite MinimapSprite { get; }

        WorldObject Produce(Vector2 pos);
    }
}
