/*
 * A script node that, when executed, enables, disables or flips the Enabled flag of each script
 * node it targets. The mode is one of the three state names and is stored as its index when
 * serialized.
 */
using DortaZa.Drawing;
using OpenTK;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ToggleElement : BaseScriptNode
    {
        /// <summary>
        /// The order matters: serialization stores positions in this array, and the constructor's
        /// state argument indexes it.
        /// </summary>
        public static readonly string[] states =
        {
            "Enable", "Disable", "Toggle"
        };

        public ToggleElement(Sprite icon, Color color, int state)
            : base(icon, color, true)
        {
            Parameters =new IScriptNodeParameter[]{
                new MultiChoiceScriptNodeParameter("State", states[state], states),
                new WorldObjectScriptNodeParameter("Element", ValidParam)
            };
        }

        /// <summary>
        /// Only script nodes can be chosen, which the casts in OnExecute rely on.
        /// </summary>
        bool ValidParam(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        public override bool SyncExecution => false;

        public override void OnExecute()
        {
            switch ((string)Parameters[0].Value)
            {
                case "Enable":
                    foreach (var item in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        ((BaseScriptNode)item).Enabled = true;
                    }
                    break;
                case "Disable":
                    foreach (var item in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        ((BaseScriptNode)item).Enabled = false;
                    }
                    break;
                case "Toggle":
                    foreach (var item in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        ((BaseScriptNode)item).Enabled = !((BaseScriptNode)item).Enabled;
                    }
                    break;
            }
        }

        public override SValue SerializeParameters()
        {
            SObject data = new SObject();
            data.Set("state", StateFromString((string)Parameters[0].Value, states));
            data.Set("element", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return data;
        }

        /// <summary>
        /// The index of str in states, or 0 (Enable here) when it isn't there, as for a null or
        /// unknown string.
        /// </summary>
        public static int StateFromString(string str, string[] states)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (str == states[i])
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
