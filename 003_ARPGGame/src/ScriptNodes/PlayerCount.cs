/*
 * Executes one of four lists of script nodes, chosen by how many players are in the game. The
 * boolean parameter decides whether disconnected players are counted. The count itself serves as
 * the index of the list parameter to run.
 */
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class PlayerCount : BaseScriptNode
    {
        public PlayerCount(Sprite icon, Color color, bool incDisc) : base(icon, color, true)
        {
            // Parameter 0 is the Disconnected flag, so the list for N players sits at index N, and
            // OnExecute indexes by count on that basis.
            base.Parameters = new IScriptNodeParameter[]
            {
                new BooleanScriptNodeParameter("Disconnected", incDisc),
                new WorldObjectScriptNodeParameter("1 Player",
                    ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("2 Players",
                    ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("3 Players",
                    ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("4 Players",
                    ValidParam, int.MaxValue),
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return obj is BaseScriptNode;
        }

        public override bool SyncExecution => false;

        public override void OnExecute()
        {
            bool incDisc = (bool)Parameters[0].Value;
            int count = 0;
            foreach (PlayerInfo plr in GameBase.Instance.Players)
            {
                // Example: three connected players and one disconnected player give 4 when
                // Disconnected is set and 3 otherwise.
                if (incDisc || !plr.Disconnected)
                {
                    ++count;
                }
            }
            // Zero players, or more than four, run nothing; this also keeps the index within the
            // five parameters.
            if (count < 1 || count > 4)
            {
                return;
            }
            foreach (var node in ((WorldObjectScriptNodeParameter)Parameters[count]).Enumerate())
            {
                // Entries that are not script nodes are skipped instead of being cast.
                BaseScriptNode snode = node as BaseScriptNode;
                if (snode != null)
                {
                    snode.Execute();
                }
            }
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("inc-disc", (bool)Parameters[0].Value);
            obj.Set("plrs-1",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            obj.Set("plrs-2",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            obj.Set("plrs-3",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[3]));
            obj.Set("plrs-4",   WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[4]));
            return obj;
        }
    }
}
