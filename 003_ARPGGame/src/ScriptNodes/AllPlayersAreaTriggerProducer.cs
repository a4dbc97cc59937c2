/*
 * Creates AllPlayersAreaTrigger script nodes, either blank with an empty message or from a saved
 * object whose msg string goes to the constructor and whose shape entry is loaded into the
 * trigger's first parameter.
 */
using System.Text;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.ScriptNodes
{
    public class AllPlayersAreaTriggerProducer : BaseScriptProducer
    {
        public override string Name { get { return "AllPlayersAreaTrigger"; } }
        public AllPlayersAreaTriggerProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new AllPlayersAreaTrigger(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            AllPlayersAreaTrigger r = new AllPlayersAreaTrigger(icon, color, obj.Get("msg").GetString());
            // This runs after construction because Deserialize writes into the parameter object
            // the trigger already holds.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader, (WorldObjectScriptNodeParameter)r.Parameters[0]);
            return r;
        }
    }
}
