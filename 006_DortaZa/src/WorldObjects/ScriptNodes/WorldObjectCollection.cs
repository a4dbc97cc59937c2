using System;
using System.Collections.Generic;

namespace DortaZa.WorldObjects.ScriptNodes
{
    /// <summary>
    /// Tells whether an object may be picked as a script-node parameter.
    /// </summary>
    public delegate bool WorldObjectParamValidity(WorldObject obj);

    /// <summary>
    /// A named set of objects that a script node offers to parameters (e.g. what it last
    /// spawned), read anew on each use. ID is its index on the owning node.
    /// </summary>
    public class WorldObjectCollection
    {
        private Func<IEnumerable<WorldObject>> collection;

        public int ID { get; private set; }
        public BaseScriptNode Owner { get; private set; }
        public string Name { get; private set; }

        public IEnumerable<WorldObject> Collection { get { return collection(); } }

        public WorldObjectCollection(int id, BaseScriptNode owner, string name, Func<IEnumerable<WorldObject>> collection)
        {
            this.ID = id;
            this.Owner = owner;
            this.Name = name;
            this.collection = collection;
        }
    }
}
