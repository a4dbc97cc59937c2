/*
 * Keeps each loaded resource in two dictionaries, one under its name and one under
 * ResourceBank.PathHash of that name, so callers can look it up by either. Add and Clear update
 * both dictionaries together. The typed queries scan the by-name table only.
 */
using System.Collections.Generic;

namespace DortaZa.ResourceLoading
{
    /// <summary> Loaded resources by name, and by the PathHash of the name. </summary>
    class ResourceList
    {
        private Dictionary<string, object> byName = new Dictionary<string, object>();
        private Dictionary<uint, object> byHash = new Dictionary<uint, object>();

        /// <summary>
        /// Adding a name again replaces the resource in both tables. If two names share a hash,
        /// byHash keeps the later one while byName keeps both.
        /// </summary>
        public void Add(string name, object res)
        {
            byName[name] = res;
            byHash[ResourceBank.PathHash(name)] = res;
        }

        public void Clear()
        {
            byName.Clear();
            byHash.Clear();
        }

        public bool Contains(string name)
        {
            return byName.ContainsKey(name);
        }

        public bool TryGetValue(string name, out object res)
        {
            return byName.TryGetValue(name, out res);
        }

        public bool TryGetValue(uint hash, out object res)
        {
            return byHash.TryGetValue(hash, out res);
        }

        /// <summary>
        /// Copies every resource that casts to T into the caller's dictionary. The dictionary is
        /// not cleared first, and an existing entry with the same name is overwritten.
        /// </summary>
        public void GetAllResources<T>(Dictionary<string, T> result) where T : class
        {
            foreach (var pair in byName)
            {
                var res = pair.Value as T;
                if (res != null)
                    result[pair.Key] = res;
            }
        }

        /// <summary>
        /// Adds the names of the resources of type T to the caller's set, keeping anything already
        /// in it.
        /// </summary>
        public void GetAllResourceNames<T>(HashSet<string> result) where T : class
        {
            foreach (var pair in byName)
                if (pair.Value is T)
                    result.Add(pair.Key);
        }
    }
}
