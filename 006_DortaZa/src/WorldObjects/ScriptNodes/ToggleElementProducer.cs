/*
 * Creates ToggleElement script nodes, either with state 0 or from a serialized object holding an
 * integer "state" and an "element" reference.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ToggleElementProducer : BaseScriptProducer
    {
        public override string Name { get { return "ToggleElement"; } }

        public ToggleElementProducer(Sprite sprite, Color color) : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new ToggleElement(icon, color, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject container = param.GetObject();
            int state = container.Get("state").GetInteger();
            ToggleElement scriptNode = new ToggleElement(icon, color, state);
            // The "element" value is deserialized into the node's second parameter, so index 1
            // must hold a WorldObjectScriptNodeParameter.
            WorldObjectScriptNodeParameter.Deserialize(container.Get("element"), loader, (WorldObjectScriptNodeParameter)scriptNode.Parameters[1]);
            return scriptNode;
        }
    }
}
