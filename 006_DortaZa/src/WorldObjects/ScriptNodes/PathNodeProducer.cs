/*
 * Creates PathNode script nodes, either blank with zero spread or from a serialized value resolved
 * through a WorldLoader.
 */
using System;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class PathNodeProducer : BaseScriptProducer
    {
        public override string Name { get { return "PathNode"; } }

        public PathNodeProducer(Sprite sprite, Color color) : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new PathNode(icon, color, 0f);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject container = param.GetObject();

            float spread = 0f;

            SValue next = container.Get("next");
            // Two layouts are read: an object with a "next" object and a "spread" float, or the
            // bare target itself, which leaves spread at 0.
            if (next.Type == SValueType.Object)
            {
                spread = container.Get("spread").GetFloat();
            }
            else
            {
                next = container;
            }

            PathNode scriptNode = new PathNode(icon, color, spread);
            // Fills the node's first parameter from the chosen value; the cast requires index 0 to
            // be a WorldObjectScriptNodeParameter.
            WorldObjectScriptNodeParameter.Deserialize(next, loader, (WorldObjectScriptNodeParameter)scriptNode.Parameters[0]);
            return scriptNode;
        }

    }
}
