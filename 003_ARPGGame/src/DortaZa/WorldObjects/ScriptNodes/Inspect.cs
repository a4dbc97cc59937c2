/*
 * Polls one linked node each update on the non-client side while enabled, and reports its value
 * whenever that value's text changes. FetchData reads the value from a Variable, Counter, global
 * flag node or ScriptShape. DataMessage turns a value into text. Update compares the new text with
 * the text of the value stored in the field data, and on a difference it stores the new value and
 * writes "Name: text" to the console and the chat widget. Executing the node does nothing, and
 * serialization keeps only the node link and the name.
 */
using System;
using System.Linq;
using DortaZa.Networking;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.GUI;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class Inspect : BaseScriptNode
    {
        /// <summary>
        /// Last reported value. It starts null, which formats as "Null", so a node whose fetched
        /// value is also null is never reported.
        /// </summary>
        private object data;

        public Inspect(Sprite icon, Color color, string name)
            : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
			{
				new WorldObjectScriptNodeParameter("Node", ValidParam, 1),
                new StringScriptNodeParameter("Name", name)
			};
        }

        bool ValidParam(WorldObject obj)
        {
            // Each accepted type has its own branch in FetchData, so a type added here needs a
            // matching branch there.
            return (obj is Variable || obj is Counter || obj is SetGlobalFlag || obj is CheckGlobalFlag || obj is ScriptShape);
        }

        object FetchData()
        {
            WorldObject node = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().FirstOrDefault();
            if (node == null)
            {
                return null;
            }

            if (node is Variable)
            {
                return ((Variable)node).Value;
            }
            if (node is Counter)
            {
                return ((Counter)node).CounterNum;
            }
            // Both flag node types keep the flag name in their first parameter. A flag that has
            // never been set gives null, which shows as "Null".
            if (node is SetGlobalFlag || node is CheckGlobalFlag)
            {
                string flag = (string)((BaseScriptNode)node).Parameters[0].Value;
                if (!SetGlobalFlag.GlobalFlags.ContainsKey(flag))
                {
                    return null;
                }

                return SetGlobalFlag.GlobalFlags[flag];
            }
            if (node is ScriptShape)
            {
                // The number of actors currently colliding with the shape. For example, 2 is shown
                // as "2 inside".
                return ((ScriptShape)node).collidingActors.Count;
            }

            return null;
        }

        string DataMessage(object data)
        {
            string msg = "Null";
            WorldObject node = ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().FirstOrDefault();

            if (data != null && node != null)
            {
                if (node is ScriptShape)
                {
                    msg = data + " inside";
                }
                else
                {
                    msg = data.ToString();
                }
            }

            return msg;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (!Network.IsClient && Enabled)
            {
                object d = FetchData();
                // Comparing formatted strings rather than the objects avoids a report every
                // update: boxed numbers with equal values are distinct objects, so a plain !=
                // would treat them as different.
                if (DataMessage(d) != DataMessage(data))
                {
                    data = d;
                    string message = Parameters[1].Value + ": " + DataMessage(data);
                    Console.WriteLine(message);
                    ChatWidget.AddInspectLine(message);
                }
            }

            // Reporting happens before the base update. Clients skip reporting but still run the
            // base update.
            return base.Update(ms, worldNode);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            //Nothing.
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("node", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            res.Set("name", (string)Parameters[1].Value);
            return res;
        }
    }
}
