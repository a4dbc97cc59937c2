/*
 * Creates ChangeMoney script nodes, zeroed by default or built from a saved integer mod and a
 * numeric value.
 */
using System;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.ScriptNodes
{
    public class ChangeMoneyProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeMoney"; } }
        public ChangeMoneyProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new ChangeMoney(icon, color, 0, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            float value;

            // The value may be saved as an integer or a float; an integer such as 5 is widened to
            // 5.0f, so both forms load.
            if (obj.Get("value").Type == SValueType.Integer)
                value = obj.Get("value").GetInteger();
            else
                value = obj.Get("value").GetFloat();

            return new ChangeMoney(icon, color, obj.Get("mod").GetInteger(),value);
        }
    }
}
