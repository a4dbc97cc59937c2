/*
 * Creates sprite effects either attached to picked world objects or as a standalone effect at the
 * node's position. Initialize caches the world and looks up the chosen sprite. OnExecute, which
 * clients also run, places one ObjectAttachedEffect per picked object, each with its own copy of
 * the sprite. Play and Stop form a separate path: they create a plain WorldEffect and keep it in
 * playing so it can be stopped.
 */
using DortaZa;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using Color = DortaZa.Color;

namespace ARPGGame.ScriptNodes
{
    public class PlayAttachedEffect : BaseScriptNode, IPlayableScriptNode
    {
        private ResourceBank res;
        private Sprite effectSpr;
        private WorldNode worldNode;
        /// <summary>
        /// Holds only the result of the most recent Play; a second Play replaces it, so Stop
        /// reaches just that one.
        /// </summary>
        private WorldEffect playing;

        public PlayAttachedEffect(Sprite icon, Color color, ResourceBank res, string obj, int layer, bool looping, Vector2 offset)
            : base(icon, color, true)
        {
            this.res = res;
            // The producer relies on this order and reads the Attach to parameter at index 3. Only
            // offset.Y is kept, so the X component passed in is dropped.
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Sprite", obj, res.GetAllResourceNames<Sprite>(), false),
                new IntegerScriptNodeParameter("Layer", layer, -100, 1000),
                new BooleanScriptNodeParameter("Looping", looping),
                new WorldObjectScriptNodeParameter("Attach to", ValidParam, int.MaxValue),
                new FloatScriptNodeParameter("Y Offset", offset.Y, -10, 10)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return !(obj is BaseScriptNode);
        }

        public override void Initialize(WorldNode world)
        {
            worldNode = world;
            effectSpr = res.GetResource<Sprite>((string)Parameters[0].Value);
        }

        public override bool SyncExecution
        {
            get
            {
                return true;
            }
        }

        public override void OnExecute()
        {
            // effectSpr and worldNode are set in Initialize, which must run first. If the sprite
            // lookup gave null, nothing is placed.
            if (effectSpr == null) return;

            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[3]).Enumerate())
            {
                Vector2 offset = new Vector2(0f, (float)Parameters[4].Value);
                ObjectAttachedEffect effect = new ObjectAttachedEffect(obj, offset, (string)Parameters[0].Value, effectSpr.Copy(), (bool)Parameters[2].Value, (int)Parameters[1].Value);
                // The effect is placed at the node's own position; the attached object and the Y
                // offset are handed to ObjectAttachedEffect.
                worldNode.Place(Position.X, Position.Y, effect, false);
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            sobj.Set("effect", (string)Parameters[0].Value);
            sobj.Set("layer", (int)Parameters[1].Value);
            sobj.Set("looping", (bool)Parameters[2].Value);
            sobj.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[3]));
            sobj.Set("y-offset", (float)Parameters[4].Value);
            return sobj;
        }

        public void Play(WorldNode node, bool looping)
        {
            // The sprite is looked up again here instead of using effectSpr. The looping argument
            // is used instead of the Looping parameter.
            Sprite effect = res.GetResource<Sprite>((string)Parameters[0].Value);
            if (effect != null)
            {
                playing = new WorldEffect(Position, effect.Copy(), (int)Parameters[1].Value, null);
                node.Place(Position.X, Position.Y, playing, false);

                if (looping)
                    playing.SetPlaytime(60000);
            }
        }

        public void Stop(WorldNode node)
        {
            if (playing != null)
                playing.Stop();

            playing = null;
        }
    }
}
