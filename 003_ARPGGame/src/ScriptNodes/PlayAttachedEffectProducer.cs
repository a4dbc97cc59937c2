/*
 * Factory named PlayAttachedEffect that builds nodes either with defaults or from saved parameters
 * whose keys mirror PlayAttachedEffect.SerializeParameters.
 */
using System;
using System.Text;
using DortaZa;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using Color = DortaZa.Color;

namespace ARPGGame.ScriptNodes
{
    public class PlayAttachedEffectProducer : BaseScriptProducer
    {
        private ResourceBank res;

        public override string Name
        {
            get
            {
                return "PlayAttachedEffect";
            }
        }

        public PlayAttachedEffectProducer(Sprite sprite, Color color, ResourceBank res)
            : base(sprite, color)
        {
            this.res = res;
        }

        public override WorldObject DoProduce()
        {
            // Defaults: an empty sprite name, layer 20, not looping and zero offset.
            return new PlayAttachedEffect(icon, color, res, "", 20, false, Vector2.Zero);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject sobj = param.GetObject();
            Vector2 offset = Vector2.Zero;
            // y-offset is optional; when the stored value is not a float, the offset stays 0.
            if (sobj.Get("y-offset").Type == SValueType.Float)
                offset.Y = sobj.Get("y-offset").GetFloat();

            PlayAttachedEffect node = new PlayAttachedEffect(icon, color, res, sobj.Get("effect").GetString(),
                sobj.Get("layer").GetInteger(), sobj.Get("looping").GetBoolean(), offset);

            // The attached objects are filled in after construction, through the loader, into the
            // parameter at index 3.
            WorldObjectScriptNodeParameter.Deserialize(sobj.Get("objects"), loader, (WorldObjectScriptNodeParameter)node.Parameters[3]);

            return node;
        }
    }
}
