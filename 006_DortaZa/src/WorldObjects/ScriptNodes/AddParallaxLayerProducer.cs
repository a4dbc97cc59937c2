using System.Text;
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary> Producer for <code>AddParallaxLayer</code> scriptnode. </summary>
    public class AddParallaxLayerProducer : BaseScriptProducer
    {
        private ResourceBank res;

        /// <summary> Gets the Name of this WorldObject. </summary>
        public override string Name
        {
            get { return "AddParallaxLayer"; }
        }

        /// <summary> Creates a new AddParallaxLayerProducer. </summary>
        public AddParallaxLayerProducer(Sprite sprite, Color color, ResourceBank res)
            : base(sprite, color)
        {
            this.res = res;
        }

        /// <summary> Creates an AddParallaxLayer script node. </summary>
        public override WorldObject DoProduce()
        {
            // The default values are an empty sprite name, layer 100, a 1000 ms fade-in and zero
            // parallax and scroll.
            return new AddParallaxLayer(icon, color, res, "", 100, 1000,
                Vector2.Zero, Vector2.Zero);
        }

        /// <summary> Creates an AddParallaxLayer script node with the specified
        /// parameters. </summary>
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            // Every key is read without a fallback, so the params must contain the keys that
            // AddParallaxLayer.SerializeParameters writes.
            Vector2 parallax = new Vector2(obj.Get("x-parallax").GetFloat(), obj.Get("y-parallax").GetFloat());
            Vector2 scroll = new Vector2(obj.Get("x-scroll").GetFloat(), obj.Get("y-scroll").GetFloat());

            AddParallaxLayer node = new AddParallaxLayer(icon, color,
                res, obj.Get("sprite").GetString(), obj.Get("layer").GetInteger(), obj.Get("fade-in").GetInteger(),
                parallax, scroll);
            return node;
        }
    }
}
