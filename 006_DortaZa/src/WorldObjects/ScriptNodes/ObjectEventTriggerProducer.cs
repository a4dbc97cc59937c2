 /*
  * Creates ObjectEventTrigger script nodes: a blank node has an empty event name, and a saved node
  * is rebuilt from its stored data through the loader.
  */
 using System;
using System.Drawing;
using System.Text;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ObjectEventTriggerProducer : BaseScriptProducer
    {
        public override String Name { get { return "ObjectEventTrigger"; } }
        public ObjectEventTriggerProducer(Sprite sprite, Color color) : base(sprite, color) { }
        public override WorldObject DoProduce()
        {
            return new ObjectEventTrigger(icon, color, "");
        }
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject data = param.GetObject();
            ObjectEventTrigger nt = new ObjectEventTrigger(icon, color, data.Get("event").GetString());
            // The saved "object" value fills the node's second parameter in place, so
            // Parameters[1] must be a WorldObjectScriptNodeParameter or the cast throws.
            WorldObjectScriptNodeParameter.Deserialize(data.Get("object"), loader, (WorldObjectScriptNodeParameter)nt.Parameters[1]);
            return nt;
        }
    }
}
