/*
 * Three producers build script-node world objects in two ways: DoProduce creates a node with
 * default settings, and DoProduceWithParams rebuilds one from a saved SObject and a WorldLoader.
 * Each producer passes its inherited icon and color to the node it creates. When loading, plain
 * values are read from named keys and handed to the node's constructor.
 * WorldObjectScriptNodeParameter.Deserialize then fills entries that already exist in the node's
 * Parameters list, chosen by fixed index. Those indices must match the order in which each node
 * type creates its parameters.
 */
using Color = DortaZa.Color;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class PlayerCountProducer : BaseScriptProducer
    {
        public override string Name { get { return "PlayerCount"; } }

        public PlayerCountProducer(Sprite sprite, Color color)
            : base(sprite, color)
        { }

        public override WorldObject DoProduce()
        {
            // A new node starts with the flag off; the loading path reads this flag from the saved
            // "inc-disc" key.
            return new PlayerCount(this.icon, this.color, false);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject o = param.GetObject();
            PlayerCount n = new PlayerCount(icon, color, o.Get("inc-disc").GetBoolean());
            // Keys plrs-1 to plrs-4 fill Parameters 1 to 4; index 0 is not loaded here and keeps
            // whatever the constructor set.
            WorldObjectScriptNodeParameter.Deserialize(o.Get("plrs-1"), loader, (WorldObjectScriptNodeParameter)n.Parameters[1]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("plrs-2"), loader, (WorldObjectScriptNodeParameter)n.Parameters[2]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("plrs-3"), loader, (WorldObjectScriptNodeParameter)n.Parameters[3]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("plrs-4"), loader, (WorldObjectScriptNodeParameter)n.Parameters[4]);
            return n;
        }
    }

    public class DifficultyFilterProducer : BaseScriptProducer
    {
        public override string Name { get { return "DifficultyFilter"; } }

        public DifficultyFilterProducer(Sprite sprite, Color color)
            : base(sprite, color)
        { }

        public override WorldObject DoProduce()
        {
            return new DifficultyFilter(this.icon, this.color);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject o = param.GetObject();
            DifficultyFilter n = new DifficultyFilter(icon, color);
            // The three keys fill Parameters 0, 1 and 2 in the order easy, medium, hard.
            WorldObjectScriptNodeParameter.Deserialize(o.Get("easy"), loader, (WorldObjectScriptNodeParameter)n.Parameters[0]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("medium"), loader, (WorldObjectScriptNodeParameter)n.Parameters[1]);
            WorldObjectScriptNodeParameter.Deserialize(o.Get("hard"), loader, (WorldObjectScriptNodeParameter)n.Parameters[2]);
            return n;
        }
    }

    public class LevelExitAreaProducer : BaseScriptProducer
    {
        public override string Name { get { return "LevelExitArea"; } }

        public LevelExitAreaProducer(Sprite sprite, Color color)
            : base(sprite, color)
        { }

        public override WorldObject DoProduce()
        {
            // A fresh exit area starts with an empty level name and start id 0.
            return new LevelExitArea(this.icon, this.color, "", 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject o = param.GetObject();
            LevelExitArea n = new LevelExitArea(this.icon, this.color, o.Get("level").GetString(), o.Get("start id").GetInteger());
            // Only the shape parameter at index 2 is deserialized; the level name and start id
            // reach the node through its constructor instead.
            WorldObjectScriptNodeParameter.Deserialize(o.Get("shape"), loader, (WorldObjectScriptNodeParameter)n.Parameters[2]);
            return n;
        }
    }
}
