/*
 * Script node whose OnExecute does nothing; it carries only the icon, color and flag passed to the
 * base node.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ScriptLink : BaseScriptNode
    {
        public override bool SyncExecution
        {
            get { return false; }
        }

        public ScriptLink(Sprite icon, Color color)
            : base(icon, color, true)
        {
        }

        public override void OnExecute()
        {
        }
    }
}
