using System.Linq;
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary> Scriptnode to add a parallax layer during world playback. </summary>
    public class AddParallaxLayer : BaseScriptNode, IPlayableScriptNode
    {
        private ResourceBank res;
        private ParallaxLayer playing;

        /// <summary> Creates a new AddParallaxLayer script node. </summary>
        public AddParallaxLayer(Sprite icon, Color color, ResourceBank res, string sprite, 
            int layer, int fadeIn, Vector2 parallax, Vector2 scroll) : base(icon, color)
        {
            this.res = res;
            Parameters = new IScriptNodeParameter[] 
            {   
                new MultiChoiceScriptNodeParameter("Sprite", sprite, res.GetAllResourceNames<Sprite>(), false),
                new IntegerScriptNodeParameter("Layer", layer, -1000, 10000),
                new IntegerScriptNodeParameter("Fade-in time", fadeIn, 0, 1000*1000),
                new FloatScriptNodeParameter("X Parallax", parallax.X, -1000, 1000),
                new FloatScriptNodeParameter("Y Parallax", parallax.Y, -1000, 1000),
                new FloatScriptNodeParameter("X Scroll", scroll.X, -1000, 1000),
                new FloatScriptNodeParameter("Y Scroll", scroll.Y, -1000, 1000)
            };
        }

        // Creates a new ParallaxLayer from the chosen params.
        private ParallaxLayer MakeParallaxLayer()
        {
            string spriteRes = (string)Parameters[0].Value;
            Sprite sprite = res.GetResource<Sprite>(spriteRes);
            if (sprite != null)
            {
                Vector2 parallax = new Vector2((float)Parameters[3].Value, (float)Parameters[4].Value);
                Vector2 scroll = new Vector2((float)Parameters[5].Value, (float)Parameters[6].Value);
                // The sprite is copied so that every layer animates independently of the shared
                // resource.
                return new ParallaxLayer(sprite.Copy(), spriteRes, (int)Parameters[1].Value, (int)Parameters[2].Value,
                    parallax, scroll);
            }
            // Returns null when the sprite name does not resolve, and callers then add nothing.
            return null;
        }

        /// <summary> True if this node should synchronize its execution
        /// across all clients. </summary>
        public override bool SyncExecution
        {
            get { return true; }
        }

        /// <summary> Actual execution routine for the ScriptNode. </summary>
        public override void OnExecute()
        {
            var layer = MakeParallaxLayer();
            if (layer != null)
                EnemyHiveMind.Instance.Camera.AddParallaxLayer(layer);
        }

        /// <summary> Executes the node on the client. </summary>
        public override void OnClientExecute()
        {
            OnExecute();
        }

        /// <summary> Serializes the parameters for this node. </summary>
        public override SValue SerializeParameters()
        {
            SObject save = new SObject();
            save.Set("sprite", (string)Parameters[0].Value);
            save.Set("layer", (int)Parameters[1].Value);
            save.Set("fade-in", (int)Parameters[2].Value);
            save.Set("x-parallax", (float)Parameters[3].Value);
            save.Set("y-parallax", (float)Parameters[4].Value);
            save.Set("x-scroll", (float)Parameters[5].Value);
            save.Set("y-scroll", (float)Parameters[6].Value);
            return save;
        }

        /// <summary> Triggered when the node should preview itself. </summary>
        public void Play(WorldNode node, bool looping)
        {
            playing = MakeParallaxLayer();
            if (playing != null)
                EnemyHiveMind.Instance.Camera.AddParallaxLayer(playing);
        }

        /// <summary> Triggered when the node should stop its preview. </summary>
        public void Stop(WorldNode node)
        {
            // Stop(0) is raised to a fade of 1 ms, so the preview layer is removed on its next
            // update.
            if (playing != null)
                playing.Stop(0);
            playing = null;
        }
    }
}
