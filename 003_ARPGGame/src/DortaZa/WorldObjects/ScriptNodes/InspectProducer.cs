/*
 * Creates Inspect script nodes: blank with an empty name, or from saved data by reading the name
 * and then the linked node entry.
 */
using System.Text;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class InspectProducer : BaseScriptProducer
    {
        public override string Name { get { return "Inspect"; } }
        public InspectProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new Inspect(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            Inspect r = new Inspect(icon, color, obj.Get("name").GetString());
            // Deserialize fills the node's existing first parameter in place, so the Inspect must
            // be built first; the cast expects that slot to be a node parameter.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("node"), loader, (WorldObjectScriptNodeParameter)r.Parameters[0]);
            return r;
        }
    }
}
