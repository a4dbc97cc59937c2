/*
 * Creates ChangeUpgrades script nodes, blank with mod 0 and empty cats, or from saved data whose
 * integer mod and cats string are passed straight to the constructor with no parameter
 * deserialization.
 */
using System.Text;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.ScriptNodes
{
    public class ChangeUpgradesProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeUpgrades"; } }
        public ChangeUpgradesProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new ChangeUpgrades(icon, color, 0,"");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            // The loader is not needed here, since both fields are plain values.
            return new ChangeUpgrades(icon, color, obj.Get("mod").GetInteger(), obj.Get("cats").GetString());
        }
    }
}
