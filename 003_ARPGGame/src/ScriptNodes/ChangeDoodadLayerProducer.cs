/*
 * Creates ChangeDoodadLayer script nodes, defaulting to layer 20, or reading an integer layer and
 * an objects entry from saved data.
 */
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;


namespace ARPGGame.ScriptNodes
{
    public class ChangeDoodadLayerProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeDoodadLayer"; } }
        public ChangeDoodadLayerProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new ChangeDoodadLayer(icon, color, 20);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            ChangeDoodadLayer r = new ChangeDoodadLayer(icon, color, obj.Get("layer").GetInteger());
            // Unlike the other producers, the saved objects go into Parameters[1], so index 0 of a
            // ChangeDoodadLayer holds something else; changing that parameter order breaks
            // loading.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("objects"), loader, (WorldObjectScriptNodeParameter)r.Parameters[1]);
            return r;
        }
    }
}
