/*
 * Builds ChangeDoodadState script nodes, either blank with an empty state or from a serialized
 * object whose "state" string and "object" entry configure the node.
 */
using System.Text;
using DortaZa.WorldObjects.ScriptNodes;
using SDL2;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary>
    /// A container for producing the ChangeDoodadState object.
    /// </summary>
    public class ChangeDoodadStateProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "ChangeDoodadState"; }
        }

        public ChangeDoodadStateProducer(Sprite sprite, Color color) : base(sprite, color)
        {

        }
        
        public override WorldObject DoProduce()
        {
            // The blank node starts with an empty state string for later editing.
            return new ChangeDoodadState(icon, color, "");
        }
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            ChangeDoodadState toRet = new ChangeDoodadState(icon, color, obj.Get("state").GetString());
            // The "object" entry is deserialized into the node's second parameter; the cast throws
            // if that slot holds another parameter type.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("object"), loader, (WorldObjectScriptNodeParameter)toRet.Parameters[1]);
            return toRet;
        }
    }
}
