/*
 * Script node that, when run, spawns a speech bubble in the root world node, either pinned to a
 * chosen object or placed at this node's position plus an offset. Its settings live in a fixed
 * parameter array, and the other methods read it by index. Initialize must run before execution,
 * because it captures the world and resolves the style. The newest bubble is exposed as a world
 * object collection and saved by id. When a bubble is destroyed, it runs every script in the
 * Execute list.
 */
using ARPGGame.ScriptNodes;
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class ShowSpeechBubble : BaseScriptNode
    {
        /// <summary>
        /// Most recent bubble from OnExecute; each run replaces it, and DoSave and DoLoad persist
        /// it by node id.
        /// </summary>
        private SpeechBubble lastSpawned;

        private ResourceBank res;

        private SpeechStyle style;
        private WorldNode worldNode;

        /// <summary>
        /// Yields zero or one item, so the "Last spawned" collection stays empty until a bubble is
        /// spawned or loaded.
        /// </summary>
        private IEnumerable<SpeechBubble> GetLastSpawned()
        {
            if (lastSpawned != null)
                yield return lastSpawned;
        }

        public ShowSpeechBubble(Sprite icon, Color color, ResourceBank res, string style, string text, int time, Vector2 offset, int width, int layer)
            : base(icon, color, true)
        {
            this.res = res;
            // Indices are fixed and read elsewhere by number: 0 style, 1 text, 2 attach target, 3
            // and 4 offset, 5 width, 6 layer, 7 time, 8 info text, 9 scripts run on finish;
            // reordering breaks OnExecute, serialization and the producer.
            this.Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Style", style, res.GetAllResourceNames<SpeechStyle>(),false),
                new StringScriptNodeParameter("Text", text),
                new WorldObjectScriptNodeParameter("Attach to",ValidParam,1),
                new FloatScriptNodeParameter("X Offset",offset.X,-10f,10f),
                new FloatScriptNodeParameter("Y Offset",offset.Y,-10f,10f),
                new IntegerScriptNodeParameter("Max width",width,10,100000),
                new IntegerScriptNodeParameter("Layer", layer,-10000,10000),
                new IntegerScriptNodeParameter("Time",time,-1,100000),
                new InfoScriptNodeParameter("(-1 = infinite, 0 = auto)"),
                new WorldObjectScriptNodeParameter("Execute",IsScript,int.MaxValue)

            };
            this.WorldObjectCollections = new WorldObjectCollection[]
            {
                new WorldObjectCollection(0,this,"Last spawned",GetLastSpawned)
            };
        }
        /// <summary>
        /// The attach target may be any object except a script node; IsScript below is its
        /// complement for the Execute list.
        /// </summary>
        bool ValidParam(WorldObject obj)
        {
            return !(obj is BaseScriptNode);
        }
        bool IsScript(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        public override void Initialize(WorldNode world)
        {
            worldNode = world;
            // The style is looked up only here, so a later change to parameter 0 has no effect
            // until Initialize runs again; a null result makes OnExecute do nothing.
            style = res.GetResource<SpeechStyle>((string)Parameters[0].Value);
        }

        public override bool SyncExecution
        {
            get { return true; }
        }
        public override void OnExecute()
        {
            // Climbs to the root and keeps it in worldNode, so bubbles are placed at top level and
            // later runs skip the climb.
            while (worldNode.Parent != null)
            {
                worldNode = worldNode.Parent;
            }
            if(style != null)
            {
                // Runs from the bubble's OnDestroy, whether its time ran out or its attached
                // object was destroyed.
                Action callback = new Action(delegate ()
                {
                    foreach(WorldObject script in ((WorldObjectScriptNodeParameter)Parameters[9]).Enumerate())
                    {
                        ((BaseScriptNode)script).Execute();
                    }
                });
                var enumerator = ((WorldObjectScriptNodeParameter)Parameters[2]).Enumerate().GetEnumerator();
                // Only the first attach target is used. An attached bubble keeps the offset
                // relative to its target; without one, the offset is added to this node's
                // position, so a node at (5,3) with offset (0,-1) gives (5,2).
                if(enumerator.MoveNext())
                {
                    Vector2 offset = new Vector2((float)Parameters[3].Value, (float)Parameters[4].Value);
                    lastSpawned = new SpeechBubble(enumerator.Current, offset, (string)Parameters[1].Value, style, (int)Parameters[7].Value, (int)Parameters[5].Value, (int)Parameters[6].Value, callback);
                    worldNode.Place(Position.X, Position.Y, lastSpawned);
                }
                else
                {
                    Vector2 pos = Position + new Vector2((float)Parameters[3].Value, (float)Parameters[4].Value);
                    lastSpawned = new SpeechBubble(null, pos, (string)Parameters[1].Value, style, (int)Parameters[7].Value, (int)Parameters[5].Value, (int)Parameters[6].Value, callback);
                    worldNode.Place(Position.X, Position.Y, lastSpawned);
                }
            }
        }
        public override void OnClientExecute()
        {
            this.OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("style", (string)Parameters[0].Value);
            obj.Set("text", (string)Parameters[1].Value);
            obj.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            obj.Set("x-offset", (float)Parameters[3].Value);
            obj.Set("y-offset", (float)Parameters[4].Value);
            obj.Set("width", (int)Parameters[5].Value);
            obj.Set("layer", (int)Parameters[6].Value);
            obj.Set("time", (int)Parameters[7].Value);
            obj.Set("execute", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[9]));

            return obj;
        }
        public override void DoSave(SObject save)
        {
            // Nothing is written when no bubble exists; DoLoad restores only when an integer id is
            // present.
            if(lastSpawned != null)
            {
                save["last-spawned"] = lastSpawned.NodeId;
            }
        }

        public override void DoLoad(SObject save, WorldNode world)
        {
            SValue value = save["last-spawned"];
            if(value.Type == SValueType.Integer)
                lastSpawned = (SpeechBubble)world.FindObject(value.GetInteger());
        }
    }
}
