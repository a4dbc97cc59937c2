namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary> Scriptnode that triggers at regular frequencies. </summary>
    public class TimerTrigger : BaseScriptNode
    {
        private int frequency;
        private int time;

        /// <summary> Creates a new TimerTrigger. </summary>
        public TimerTrigger(Sprite icon, Color color, int freq) : base(icon, color)
        {
            Parameters = new IScriptNodeParameter[] 
            {   
                new IntegerScriptNodeParameter("Frequency", freq, 1, 100000)
            };
            frequency = freq;
            time = freq;
        }

        /// <summary> Called when the WorldObject is updated. </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // The timer counts down. The loop fires once for each whole period that has passed, so
            // a large ms can trigger several times in one update. For example, with frequency 100,
            // time 30 and ms 250, time becomes -220 and the node executes three times, ending at
            // 80.
            time -= ms;
            while (time < 0)
            {
                // frequency must be positive, or this loop never ends. The parameter's lower bound
                // of 1 keeps it positive.
                time += frequency;
                Execute();
            }
            return base.Update(ms, worldNode);
        }

        /// <summary> True if this node should synchronize its execution
        /// across all clients. </summary>
        public override bool SyncExecution
        {
            // This node already syncs through time updates.
            get { return false;}
        }

        /// <summary> Actual execution routine for the ScriptNode. </summary>
        public override void OnExecute()
        {
            // Do nothing.
        }

        /// <summary> Serializes the parameters for this node. </summary>
        public override SValue SerializeParameters()
        {
            return SValue.FromInteger((int)Parameters[0].Value);
        }

        /// <summary> Saves the script node for an ingame save. </summary>
        public override void DoSave(SObject save)
        {
            // Only the countdown is saved. The frequency comes back from the serialized
            // parameters.
            save["time"] = this.time;
        }

        /// <summary> Loads the script node for an ingame save. </summary>
        public override void DoLoad(SObject save, WorldNode world)
        {
            this.time = save["time"].GetInteger();
        }
    }
}
