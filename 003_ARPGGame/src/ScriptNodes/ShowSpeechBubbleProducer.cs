/*
 * Creates ShowSpeechBubble nodes, either with editor defaults or from the parameter object that
 * ShowSpeechBubble.SerializeParameters writes, using the same keys.
 */
using ARPGGame.ScriptNodes;
using OpenTK;
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class ShowSpeechBubbleProducer : BaseScriptProducer
    {
        private ResourceBank res;
        public override string Name
        {
            get { return "ShowSpeechBubble"; }
        }
        public ShowSpeechBubbleProducer(Sprite sprite, Color color, ResourceBank res)
            : base(sprite, color)
        {
            this.res = res;
        }

        /// <summary>
        /// Defaults are no style or text, time 0 (automatic length), zero offset, width 200 and
        /// layer 0.
        /// </summary>
        public override WorldObject DoProduce()
        {
            return new ShowSpeechBubble(this.icon, color, res, "", "", 0, Vector2.Zero, 200, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var obj = param.GetObject();
            // x-offset, width and layer fall back to 0, 200 and 0 when absent or of another type;
            // y-offset, style, text and time are read without a type check.
            Vector2 offset = new Vector2(0f, obj.Get("y-offset").GetFloat());
            if(obj.Get("x-offset").Type == SValueType.Float)
            {
                offset.X = obj.Get("x-offset").GetFloat();
            }
            int width = 200;
            if(obj.Get("width").Type == SValueType.Integer)
            {
                width = obj.Get("width").GetInteger();
            }
            int layer = 0;
            if(obj.Get("layer").Type == SValueType.Integer)
            {
                layer = obj.Get("layer").GetInteger();
            }
            var node = new ShowSpeechBubble(this.icon, color, res, obj.Get("style").GetString(), obj.Get("text").GetString(), obj.Get("time").GetInteger(), offset, width, layer);

            // Target lists are filled after construction, straight into parameters 2 and 9, from
            // the keys "objects" and "execute".
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("objects"), loader, (WorldObjectScriptNodeParameter)node.Parameters[2]);
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("execute"), loader, (WorldObjectScriptNodeParameter)node.Parameters[9]);

            return node;
        }
    }
}
