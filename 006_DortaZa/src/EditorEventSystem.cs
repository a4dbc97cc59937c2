/*
 * Derives from EventSystem but ignores subscriptions, returning 0 as the id and dropping
 * unsubscribes.
 */
using System;

namespace DortaZa
{
    public class EditorEventSystem : EventSystem
    {
        public EditorEventSystem(string[] events)
            : base(events)
        {
        }

        public override int Subscribe(string eventId, Action clbk)
        {
            return 0;
        }

        public override void Unsubscribe(string eventId, int callbackId)
        {
        }
    }
}
