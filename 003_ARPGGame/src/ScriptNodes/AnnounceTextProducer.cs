/*
 * Creates AnnounceText world objects for the script system, using fixed defaults or values read
 * from a script parameter object.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class AnnounceTextProducer : BaseScriptProducer
    {
        public override string Name
        {
            get
            {
                return "AnnounceText";
            }
        }

        public AnnounceTextProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            // Defaults are empty text, time 2500 and the same value 2 that parameter parsing falls
            // back to.
            return new AnnounceText(icon, color, "", 2500, 2);
        }
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            var titleValue = obj.Get("type");
            // An integer "type" takes precedence; only without it does a boolean "title" apply,
            // where true gives 0 and false keeps 2, so {title: true} yields 0 while {type: 5,
            // title: true} yields 5.
            int title = 2;
            if (titleValue.Type == SValueType.Integer)
                title = titleValue.GetInteger();
            else if (obj.Get("title").Type == SValueType.Boolean)
                title = obj.Get("title").GetBoolean() ? 0 : title;  

            // Unlike the mode value, "text" and "time" are read without checking their type.
            return new AnnounceText
                        (
                        icon, color, obj.Get("text").GetString(),
                        obj.Get("time").GetInteger(),
                        title
                        );
        }
    }
}
