using System;
using System.Collections.Generic;
using System.Drawing;

using OpenTK;

using FarseerPhysics.Dynamics;

using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects
{
    public enum WorldObjectEvent
    {
        Hit, Destroyed, StateChanged
    }

    /// <summary>
    /// Anything placed in the world tree. Ids are handed out from NodeCount the first time an
    /// object's id is read, or set explicitly when they come from level data or the host.
    /// </summary>
    public abstract class WorldObject
    {
        public static int NodeCount;

        private int nodeId = -1;

        private List<Tuple<int, WorldObjectEvent, Action<WorldObject>>> callbacks;
        private int nextCallback;

        public abstract Vector2 Position { get; set; }
        public abstract RectangleF Bounds { get; }
        public abstract RectangleF Size { get; }
        public abstract int Layer { get; }
        public abstract Sprite Sprite { get; }
        public abstract Color SpriteColor { get; }
        public abstract Light Light { get; }
        public abstract Body PhysicsBody { get; }
        public abstract ShadowShape[] Shadows { get; }

        public bool Hidden { get; set; }

        public Prefab Prefab { get; set; }

        public IWorldItemProducer Producer { get; set; }

        /// <summary>
        /// Setting -1 gives the object the next free id; any id set keeps NodeCount above it.
        /// </summary>
        public int NodeId
        {
            get
            {
                if (nodeId < 0)
                    NodeId = -1;
                return nodeId;
            }
            set
            {
                nodeId = value < 0 ? NodeCount : value;
                if (nodeId >= NodeCount)
                    NodeCount = nodeId + 1;
            }
        }

        public bool HasId()
        {
            return nodeId >= 0;
        }

        public bool HasId(int id)
        {
            return nodeId >= 0 && nodeId == id;
        }

        public abstract bool Update(int ms, WorldNodeLeaf worldNode);
        public abstract void Activate();
        public abstract void Deactivate();
        public abstract void Dispose();

        public virtual bool IsStatic()
        {
            return false;
        }

        /// <summary>
        /// Returns true when the hit destroyed the object.
        /// </summary>
        public bool Hit(WorldObject attacker, int dmg, IBuff buff = null, bool canKill = true)
        {
            bool result = OnHit(attacker, dmg, buff, canKill);
            FireEvent(WorldObjectEvent.Hit);
            return result;
        }

        protected virtual bool OnHit(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            return false;
        }

        /// <summary>
        /// Called by the leaf that removes the object, before it is disposed.
        /// </summary>
        public void Destroyed(WorldNodeLeaf worldNode)
        {
            OnDestroy(worldNode);
            FireEvent(WorldObjectEvent.Destroyed);
        }

        protected virtual void OnDestroy(WorldNodeLeaf worldNode)
        {
        }

        /// <summary>
        /// Returns the id that RemoveEventCallback takes.
        /// </summary>
        public int AddEventCallback(WorldObjectEvent evnt, Action<WorldObject> callback)
        {
            if (callbacks == null)
                callbacks = new List<Tuple<int, WorldObjectEvent, Action<WorldObject>>>();

            callbacks.Add(Tuple.Create(nextCallback, evnt, callback));
            return nextCallback++;
        }

        public void RemoveEventCallback(int id)
        {
            if (callbacks != null)
                callbacks.RemoveAll(c => c.Item1 == id);
        }

        protected void FireEvent(WorldObjectEvent evnt)
        {
            if (callbacks == null)
                return;

            // A copy is walked, as a callback may add or remove callbacks.
            foreach (var c in callbacks.ToArray())
                if (c.Item2 == evnt)
                    c.Item3(this);
        }
    }
}
