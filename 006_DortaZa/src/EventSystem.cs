/*
 * Runs named events and time-delayed work off a millisecond clock that only Update moves forward.
 * Subscribers are kept per event name with a growing id, which Unsubscribe uses to remove them,
 * and FireEvent calls them in the order they subscribed. Delayed callbacks and delayed script
 * executions sit in two lists sorted by due time, and Update runs and removes every entry that has
 * come due. Pending script executions can be saved as node ids with their remaining delays, then
 * scheduled again on load against the current clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;

namespace DortaZa
{
    /// <summary>
    /// Time is an absolute due time on the EventSystem clock, not a delay.
    /// </summary>
    struct DelayedCallback
    {
        public int Time;
        public Action Callback;

        public DelayedCallback(int time, Action clbk)
        {
            this.Time = time;
            this.Callback = clbk;
        }
    }

    struct DelayedScriptExecution
    {
        public int Time;
        public BaseScriptNode ScriptNode;

        public DelayedScriptExecution(int time, BaseScriptNode sNode)
        {
            this.Time = time;
            this.ScriptNode = sNode;
        }
    }

    public class EventSystem
    {
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created instance.
        /// </summary>
        public static EventSystem Instance;

        public readonly String[] GameEvents;

        int time;
        List<DelayedCallback> delayedCallbacks;
        List<DelayedScriptExecution> delayedScripts;
        /// <summary>
        /// Maps an event name to its (subscription id, callback) pairs. Names given to the
        /// constructor are present from the start; Subscribe adds any others.
        /// </summary>
        Dictionary<String, List<Tuple<int, Action>>> callbacks;

        public EventSystem(params String[] events)
        {
            Instance = this;
            currId = 1;
            time = 0;
            delayedCallbacks = new List<DelayedCallback>();
            delayedScripts = new List<DelayedScriptExecution>();
            GameEvents = events;
            callbacks = new Dictionary<string, List<Tuple<int, Action>>>();
            foreach (var item in events)
            {
                callbacks.Add(item, new List<Tuple<int, Action>>());
            }
        }

        /// <summary>
        /// Empties every list but keeps the event names as keys, and restarts both the id counter
        /// and the clock.
        /// </summary>
        public void Clear()
        {
            delayedCallbacks.Clear();
            delayedScripts.Clear();
            foreach (var callback in callbacks.Values)
            {
                callback.Clear();
            }
            currId = 1;
            time = 0;
        }

        int currId;

        /// <summary>
        /// Ids start at 1 and grow with each subscription, across all events, until Clear. An
        /// unknown event name gets its own list.
        /// </summary>
        public virtual int Subscribe(String eventId, Action clbk)
        {
            if (!callbacks.TryGetValue(eventId, out var lst))
            {
                lst = new List<Tuple<int, Action>>();
                callbacks.Add(eventId, lst);
            }

            int id = currId++;
            lst.Add(new Tuple<int, Action>(id, clbk));
            return id;
        }

        public virtual void Unsubscribe(String eventId, int callbackId)
        {
            if (!callbacks.TryGetValue(eventId, out var lst)) { return; }
            // The break right after Remove ends the enumeration, which a List would otherwise
            // reject once it has been modified.
            foreach (var item in lst)
            {
                if (item.Item1 == callbackId)
                {
                    lst.Remove(item);
                    break;
                }
            }
        }

        public void FireEvent(String eventId)
        {
            if (!callbacks.TryGetValue(eventId, out var lst)) { return; }
            // Iterating a snapshot lets callbacks subscribe or unsubscribe while the event fires.
            foreach (var item in lst.ToArray())
            {
                item.Item2();
            }
        }

        public void AddDelayedCallback(int delay, Action clbk)
        {
            int callTime = time + delay;
            DelayedCallback ins = new DelayedCallback(callTime, clbk);

            // Inserts before the first entry that is due strictly later. This keeps the list
            // sorted and keeps entries with equal due times in the order they were added: due
            // times [100, 200] plus a new 200 puts the new entry last.
            for (int i = 0; i < delayedCallbacks.Count; i++)
            {
                if (delayedCallbacks[i].Time > callTime)
                {
                    delayedCallbacks.Insert(i, ins);
                    return;
                }
            }

            delayedCallbacks.Add(ins);
        }

        public void AddDelayedScriptExecution(int delay, BaseScriptNode scriptNode)
        {
            int callTime = time + delay;
            DelayedScriptExecution ins = new DelayedScriptExecution(callTime, scriptNode);

            for (int i = 0; i < delayedScripts.Count; i++)
            {
                if (delayedScripts[i].Time > callTime)
                {
                    delayedScripts.Insert(i, ins);
                    return;
                }
            }

            delayedScripts.Add(ins);
        }

        /// <summary>
        /// Moves the clock forward, then runs entries from the front of each list while they are
        /// due at or before the new time, and removes them with one RemoveRange. Callbacks run
        /// before scripts. At time 900, with entries due at 950 and 1200, Update(100) runs only the
        /// first.
        /// </summary>
        public void Update(int ms)
        {
            time += ms;

            int i = 0;
            for (; i < delayedCallbacks.Count; i++)
            {
                if (delayedCallbacks[i].Time > time)
                {
                    break;
                }
                else
                {
                    delayedCallbacks[i].Callback();
                }
            }
            if (i > 0)
            {
                delayedCallbacks.RemoveRange(0, i);
            }

            i = 0;
            for (; i < delayedScripts.Count; i++)
            {
                if (delayedScripts[i].Time > time)
                {
                    break;
                }
                else
                {
                    delayedScripts[i].ScriptNode.Execute();
                }
            }
            if (i > 0)
            {
                delayedScripts.RemoveRange(0, i);
            }
        }

        public SValue SaveDelayedScriptExecution()
        {
            List<SValue> items = new List<SValue>();
            foreach (var item in delayedScripts)
            {
                SObject obj = new SObject();
                obj.Set("node", item.ScriptNode.NodeId);
                // Stores the remaining delay rather than the due time, so loading against a reset
                // clock keeps the same spacing: an entry due at 1500 when the clock reads 1000
                // saves 500.
                obj.Set("delay", (item.Time - time));
                items.Add(obj);
            }
            return items.ToArray();
        }

        public void LoadDelayedScriptExecution(SValue data, Dictionary<int, WorldObject> allObjects)
        {
            // Anything but an array is ignored, and an entry is skipped when its node id is
            // unknown or doesn't belong to a script node.
            if (data.Type != SValueType.Array) { return; }

            var items = data.GetArray();
            foreach (var item in items)
            {
                var obj = item.GetObject();
                if (allObjects.TryGetValue(obj.Get("node").GetInteger(), out var node) &&
                    node is BaseScriptNode sNode)
                {
                    AddDelayedScriptExecution(obj.Get("delay").GetInteger(), sNode);
                }
            }
        }
    }
}
