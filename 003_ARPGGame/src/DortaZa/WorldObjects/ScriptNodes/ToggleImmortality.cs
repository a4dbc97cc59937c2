/*
 * Sets, clears or flips the Immortal flag on the enemy behaviors of a chosen set of world actors,
 * according to the State parameter. The constructor builds the two parameters, and the Element
 * picker accepts only actors. OnExecute reads the chosen state and walks the picked objects, and
 * OnClientExecute runs the same code so clients apply the change too. SerializeParameters stores
 * the state as its index in states, together with the serialized element list.
 */
using ARPGGame.Behaviors;
using ARPGGame.Behaviors.Enemies;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class ToggleImmortality : BaseScriptNode
    {
        /// <summary>
        /// Order matters: the constructor's state argument and the saved "state" value are indices
        /// into this array, where 0 is Enable, 1 is Disable and 2 is Toggle.
        /// </summary>
        public static readonly string[] states = new string[] { "Enable", "Disable", "Toggle" };

        /// <summary>
        /// state is an index into states, so a value outside 0–2 throws when the array is read.
        /// </summary>
        public ToggleImmortality(Sprite icon, Color color, int state)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("State", states[state], states, false),
                new WorldObjectScriptNodeParameter("Element", ValidParam, int.MaxValue)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            // Any actor is accepted; OnExecute skips actors whose behavior is not a
            // BaseEnemyBehavior.
            return obj is WorldActor;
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
            // A value that matches none of the three cases leaves every actor unchanged.
            switch ((string)Parameters[0].Value)
            {
                case "Enable":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        BaseEnemyBehavior behavior = ((WorldActor)obj).Behavior as BaseEnemyBehavior;
                        if (behavior != null)
                            behavior.Immortal = true;
                    }
                    break;
                case "Disable":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        BaseEnemyBehavior behavior = ((WorldActor)obj).Behavior as BaseEnemyBehavior;
                        if (behavior != null)
                            behavior.Immortal = false;
                    }
                    break;
                // Toggle flips each actor on its own, so a mixed group stays mixed: an immortal
                // actor becomes mortal while a mortal one becomes immortal.
                case "Toggle":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        BaseEnemyBehavior behavior = ((WorldActor)obj).Behavior as BaseEnemyBehavior;
                        if (behavior != null)
                            behavior.Immortal = !behavior.Immortal;
                    }
                    break;
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            sobj.Set("state", ToggleElement.StateFromString((string)Parameters[0].Value, states));
            sobj.Set("element", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return sobj;
        }
    }
}
