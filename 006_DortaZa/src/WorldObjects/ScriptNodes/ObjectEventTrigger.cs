using System;
using System.Collections.Generic;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary> Scriptnode that triggers when an object event is triggered. </summary>
    public class ObjectEventTrigger : BaseScriptNode
    {
        private static string[] events = new string[]
        {
            "Hit", "Destroyed", "StateChanged"
        };
        private List<Tuple<WorldObject, int>> currEvents;

        /// <summary> Creates a new ObjectEventTrigger. </summary>
        public ObjectEventTrigger(Sprite icon, Color color, string evnt) : base(icon, color)
        {
            Parameters = new IScriptNodeParameter[] 
            {   
                new MultiChoiceScriptNodeParameter("Event", evnt, events, false),
                new WorldObjectScriptNodeParameter("Object", ValidParam, Int32.MaxValue)
            };
        }

        /// <summary> Initializes the node. </summary>
        public override void Initialize(WorldNode world)
        {
            currEvents = new List<Tuple<WorldObject, int>>();
            SetEventCallbacks();
        }

        // Sets up the event callbacks 
        private void SetEventCallbacks()
        {
            // Callbacks from the previous mapping are removed first, so rebuilding never registers
            // an object twice.
            foreach (var eventClbk in currEvents)
            {
                eventClbk.Item1.RemoveEventCallback(eventClbk.Item2);
            }
            currEvents.Clear();
            // An event string outside these three cases registers nothing.
            switch ((string)Parameters[0].Value)
            {
                case "Hit":
                    foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        currEvents.Add(Tuple.Create(obj, obj.AddEventCallback(
                            WorldObjectEvent.Hit, EventClbk)));
                    }
                    break;
                case "Destroyed":
                    foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        currEvents.Add(Tuple.Create(obj, obj.AddEventCallback(
                            WorldObjectEvent.Destroyed, EventClbk)));
                    }
                    break;
                case "StateChanged":
                    foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        currEvents.Add(Tuple.Create(obj, obj.AddEventCallback(
                            WorldObjectEvent.StateChanged, EventClbk)));
                    }
                    break;
            }
        }

        /// <summary> Called when the WorldObject is updated. </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Only the host decides what the event mapping should be.
            // This is necessary because only the host has the WorldObject's data.
            // Also, currEvents will be null instead of empty if the object was never
            // initialized, so we explicitly have to check for null here.
            if (!Networking.Network.IsClient &&
                ((WorldObjectScriptNodeParameter)Parameters[1]).HasDynamics() &&
                currEvents != null)
            {
                // Both sequences are walked in lockstep and compared by reference and position.
                // Any difference in order or length triggers a full rebuild.
                var enumerator1 = ((WorldObjectScriptNodeParameter)Parameters[1]).
                    Enumerate().GetEnumerator();
                // After the first MoveNext, Current is null when the sequence is empty. The null
                // tests in the loop rely on that.
                enumerator1.MoveNext();
                var enumerator2 = currEvents.GetEnumerator();
                enumerator2.MoveNext();

                bool hasChange = false;

                while (true)
                {
                    // The registered list is exhausted. The mapping changed only if the live
                    // selection still has an element.
                    if (enumerator2.Current == null)
                    {
                        // Could we move forward in the enumerator list?
                        hasChange = enumerator1.Current != null;
                        break;
                    }

                    if (enumerator1.Current != enumerator2.Current.Item1)
                    {
                        hasChange = true;
                        break;
                    }

                    var r1 = enumerator1.MoveNext();
                    var r2 = enumerator2.MoveNext();

                    // There's a difference, the iterator has ended prematurely.
                    if (r1 != r2)
                    {
                        hasChange = true;
                        break;
                    }

                    // Both must end at the same time.
                    if (!r1)
                        break;
                }

                if (hasChange)
                {
                    SetEventCallbacks();
                }
            }
            return base.Update(ms, worldNode);
        }

        /// <summary> Triggered when one of the events is triggered. </summary>
        private void EventClbk(WorldObject obj)
        {
            Execute();
        }

        /// <summary> True if a param is valid to be picked in the WorldObjectScriptNodeParameter. </summary>
        private bool ValidParam(WorldObject obj)
        {
            // Other script nodes cannot be picked as event sources.
            return obj is BaseScriptNode == false;
        }

        /// <summary> True if this node should synchronize its execution
        /// across all clients. </summary>
        public override bool SyncExecution
        {
            // this node already syncs through hit/destroyed/statechanged events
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
            SObject data = new SObject();
            data.Set("event", (string)Parameters[0].Value);
            data.Set("object", ScriptNodes.WorldObjectScriptNodeParameter.Serialize(
                (ScriptNodes.WorldObjectScriptNodeParameter)Parameters[1]));
            return data;
        }
    }
}
