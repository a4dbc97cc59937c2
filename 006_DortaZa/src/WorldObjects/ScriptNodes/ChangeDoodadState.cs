/*
 * Script node that switches every selected doodad to a named state and behaves the same way on
 * server and client. Parameter 0 holds the state name and parameter 1 the objects.
 * SerializeParameters writes them under "state" and "object".
 */
using System;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ChangeDoodadState : BaseScriptNode
    {
        public ChangeDoodadState(Sprite icon, Color color, string state) : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new StringScriptNodeParameter("State", state),
                new WorldObjectScriptNodeParameter("Object", ValidParam, int.MaxValue),
            };
        }
        /// <summary>
        /// Only WorldDoodad objects can be selected, which lets OnExecute cast without a check.
        /// </summary>
        private bool ValidParam(WorldObject obj)
        {
            return obj is WorldDoodad;
        }
        public override bool SyncExecution { get { return true; } }
        public override void OnExecute()
        {
            // ChangeState ignores an unknown state name, and each change fires StateChanged.
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
            {
                ((WorldDoodad)obj).ChangeState((string)Parameters[0].Value);
            }
        }
        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject result = new SObject();
            result.Set("state", (string)Parameters[0].Value);
            result.Set("object", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return result;
        }
    }
}
