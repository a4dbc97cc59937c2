/*
 * Turns picked script shapes into a shop zone. A player actor inside while the node is enabled
 * gets its Shop set to this node, and loses it on leaving or when the node becomes disabled.
 * Initialize subscribes the node to each shape, after which the shapes' enter, update and leave
 * callbacks drive the assignment. Update broadcasts enable changes from the server so that clients
 * follow.
 */
using System;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa;
using Color = DortaZa.Color;
using ARPGGame.Behaviors.Players;
using DortaZa.Networking;

namespace ARPGGame.ScriptNodes
{
    public class ShopArea : BaseScriptNode, IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Starts true, so a node that begins disabled broadcasts its state on its first server
        /// update.
        /// </summary>
        bool enabledLastFrame;

        public ShopArea(Sprite icon, Color color, string cats)
            : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new StringScriptNodeParameter("Categories", cats),
                new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue)
            };

            enabledLastFrame = true;
        }

        public string[] GetCategories()
        {
            // Categories are separated by spaces; repeated spaces yield empty entries because
            // Split keeps them.
            return ((string)Parameters[0].Value).Split(new char[] { ' ' });
        }

        public override void Initialize(WorldNode world)
        {
            foreach (WorldObject woj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
            {
                ScriptShape shape = (ScriptShape)woj;
                shape.Subscribe(this);
            }
        }

        public void OnUpdate(int ms, WorldActor actor)
        {
            if (!Enabled)
            {
                PlayerActorBehavior player = actor.Behavior as PlayerActorBehavior;
                // Clears the shop only if it is this one, leaving other shops' assignments intact.
                if (player != null && player.Shop == this)
                    player.Shop = null;
            }
            else
            {
                // Players already inside when the node becomes enabled get no OnEnter.
                PlayerActorBehavior player = actor.Behavior as PlayerActorBehavior;
                // Only an empty slot is filled, so a player already held by another shop keeps it,
                // whereas OnEnter replaces it.
                if (player != null && player.Shop == null)
                    player.Shop = this;
            }
        }

        public void OnLeave(WorldActor actor)
        {
            PlayerActorBehavior player = actor.Behavior as PlayerActorBehavior;
            if (player != null && player.Shop == this)
                player.Shop = null;
        }

        public void OnEnter(WorldActor actor)
        {
            PlayerActorBehavior player = actor.Behavior as PlayerActorBehavior;
            if (player != null && Enabled)
                player.Shop = this;
        }

        private static bool ValidParam(WorldObject obj)
        {
            return obj is ScriptShape;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Clients never send the message or update enabledLastFrame.
            if (Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            return base.Update(ms, worldNode);
        }

        public override bool SyncExecution
        {
            get
            {
                return false;
            }
        }

        public override void OnExecute()
        {
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            sobj.Set("cats", (string)Parameters[0].Value);
            sobj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return SValue.FromObject(sobj);
        }
    }
}
