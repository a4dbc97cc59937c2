/*
 * Script node that, when executed, tells the running game to switch to the level named by its New
 * level parameter. It passes along a start id limited to 0–255, the same range as LevelStart's
 * Start id parameter.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using Color = DortaZa.Color;

namespace ARPGGame.ScriptNodes
{
    public class LevelExit : BaseScriptNode
    {
        public LevelExit(Sprite icon, Color color, string newLevel, int lvlStartId)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new StringScriptNodeParameter("New level", newLevel),
                new IntegerScriptNodeParameter("Level start id", lvlStartId, 0, 255)
            };
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            // The parameters are saved under the keys "level" and "start id" and then wrapped with
            // SValue.FromObject.
            sobj.Set("level", SValue.FromString((string)Parameters[0].Value));
            sobj.Set("start id", SValue.FromInteger((int)Parameters[1].Value));
            return SValue.FromObject(sobj);
        }

        public override bool SyncExecution
        {
            get
            {
                return false;
            }
        }

        public override void OnExecute()
        {
            GameBase.Instance.ChangeLevel((string)Parameters[0].Value, (int)Parameters[1].Value, null);
        }
    }
}
