/*
 * Wraps a string-keyed dictionary so that reads never give a null reference. A missing key, or a
 * stored null, reads as a fresh Null SValue, and storing null stores a Null SValue. Enumeration
 * gives the stored pairs, including keys that were explicitly set to null.
 */
using System.Collections;
using System.Collections.Generic;

namespace DortaZa
{
    /// <summary> A dictionary of named SValues. A missing key reads as a null SValue. </summary>
    public class SObject : IEnumerable<KeyValuePair<string, SValue>>
    {
        private Dictionary<string, SValue> values = new Dictionary<string, SValue>();

        internal int Count { get { return values.Count; } }

        public SValue this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        public SValue Get(string key)
        {
            SValue value;
            if (values.TryGetValue(key, out value) && value != null)
                return value;
            // The fresh Null is not stored, so reading a key does not add it and Count stays the
            // same.
            return new SValue();
        }

        public void Set(string key, SValue value)
        {
            // Set always stores an entry, so Count includes keys that were set to null.
            values[key] = value ?? new SValue();
        }

        public IEnumerator<KeyValuePair<string, SValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }
}
