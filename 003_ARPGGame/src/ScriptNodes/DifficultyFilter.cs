/*
 * Routes an execution to one of three lists of script nodes, chosen by the game's current
 * difficulty. The constructor builds the Easy, Medium and Hard list parameters, and ValidParam
 * admits only script nodes into them. OnExecute picks the list that matches
 * GameBase.Instance.Difficulty and executes every node in it. SerializeParameters writes the three
 * lists under lowercase keys.
 */
using System.Collections.Generic;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class DifficultyFilter : BaseScriptNode
    {
        public int CounterNum;

        public DifficultyFilter(Sprite icon, Color color) : base(icon, color, true)
        {
            // OnExecute and SerializeParameters read these by position, so index 0 must stay Easy,
            // 1 Medium and 2 Hard. The int.MaxValue limit leaves the number of linked nodes
            // effectively unbounded.
            base.Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Easy",
                    ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("Medium",
                    ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("Hard",
                    ValidParam, int.MaxValue),
            };
        }

        public override bool SyncExecution => false;

        public override void OnExecute()
        {
            IEnumerable<WorldObject> nodes;
            switch (GameBase.Instance.Difficulty)
            {
                case Difficulty.EASY:
                    nodes = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate();
                    break;
                case Difficulty.MEDIUM:
                    nodes = ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate();
                    break;
                case Difficulty.HARD:
                    nodes = ((WorldObjectScriptNodeParameter)Parameters[2]).Enumerate();
                    break;
                // Any other difficulty value executes nothing.
                default:
                    return;
            }
            // The direct cast depends on ValidParam having admitted only BaseScriptNode objects
            // into the lists.
            foreach (var node in nodes)
            {
                ((BaseScriptNode)node).Execute();
            }
        }

        private bool ValidParam(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("easy",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            obj.Set("medium", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            obj.Set("hard",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            return obj;
        }
    }
}
