using System.Collections.Generic;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// Behaviour id and parameters of a loaded type. Named sets (variants, e.g. one per
    /// difficulty) override the unnamed set once chosen with SetVariant.
    /// </summary>
    public class BehaviorData
    {
        private SObject init;
        private Dictionary<string, SObject> data;
        private SObject variant;

        public string Id { get; private set; }

        public BehaviorData(string id, SObject init, Dictionary<string, SObject> data)
        {
            this.Id = id;
            this.init = init;
            this.data = data;
        }

        /// <summary>
        /// A name with no set falls back to the unnamed set alone.
        /// </summary>
        public void SetVariant(string name)
        {
            data.TryGetValue(name, out variant);
        }

        /// <summary>
        /// A missing value reads as a null SValue.
        /// </summary>
        public SValue Get(string name)
        {
            if (variant != null)
            {
                var value = variant.Get(name);
                if (!value.IsNull())
                    return value;
            }
            return init != null ? init.Get(name) : new SValue();
        }
    }
}
