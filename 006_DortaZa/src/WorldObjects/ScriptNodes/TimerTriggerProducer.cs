 /*
  * Creates TimerTrigger script nodes, either with a default value of 1000 or with the integer
  * stored in saved data.
  */
 using System;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class TimerTriggerProducer : BaseScriptProducer
    {
        public override String Name { get { return "TimerTrigger"; } }
        public TimerTriggerProducer(Sprite sprite, Color color) : base(sprite, color) { }
        public override WorldObject DoProduce()
        {
            return new TimerTrigger(icon, color, 1000);
        }
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            // The saved parameter is the bare integer itself, not an object with named fields.
            return new TimerTrigger(icon, color, param.GetInteger());
        }
    }
}
