/*
 * Sets the layer field of every linked doodad to the Layer parameter when the node executes.
 * SyncExecution is true, and clients run the same assignment in OnClientExecute.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class ChangeDoodadLayer : BaseScriptNode
	{
		public ChangeDoodadLayer(Sprite icon, Color color, int layer)
			: base(icon, color)
		{
            // Layer is limited to the range -100 to 1000.
            Parameters = new IScriptNodeParameter[]
			{
				new IntegerScriptNodeParameter("Layer", layer, -100, 1000),
				new WorldObjectScriptNodeParameter("Doodad", ValidParam, int.MaxValue)
			};
		}

		bool ValidParam(WorldObject obj)
		{
			return (obj is WorldDoodad);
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
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
            {
                ((WorldDoodad)obj).layer = (int)Parameters[0].Value;
            }       
        }

        public override void OnClientExecute()
        {
            // The client does the same assignment on its own doodads.
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("layer", (int)Parameters[0].Value);
            res.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return res;
        }
	}
}
