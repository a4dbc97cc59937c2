/*
 * Fires once the number of players standing in the linked script shapes reaches the number of
 * players that have an actor. Initialize subscribes the node to every linked shape. The shapes
 * then call OnEnter and OnLeave, which keep the list of players inside. Only the non-client side
 * executes the node and sends enabled-state changes to everyone. Every machine shows an announce
 * text with the inside and total counts while anyone is inside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Behaviors.Players;
using ARPGGame.Menus;

namespace ARPGGame.ScriptNodes
{
    public class AllPlayersAreaTrigger : BaseScriptNode, IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Actors with a player or player husk behaviour that are currently inside a linked shape.
        /// </summary>
        List<WorldActor> insidePlayers;
        /// <summary>
        /// Enabled state last sent to clients. It starts true, so a node that starts enabled sends
        /// nothing on its first update.
        /// </summary>
        private bool enabledLastFrame;

        public AllPlayersAreaTrigger(Sprite icon, Color color, string msg)
            : base(icon, color)
        {
            insidePlayers = new List<WorldActor>();
            Parameters = new IScriptNodeParameter[]
			{
				new WorldObjectScriptNodeParameter("Shape", ValidParam, 1),
				new StringScriptNodeParameter("Message", msg),
			};
            enabledLastFrame = true;
        }

        public override void Initialize(DortaZa.WorldNode world)
        {
            // The parameter only accepts ScriptShape objects, so this cast holds. Without
            // subscribing, OnEnter and OnLeave would never be called.
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                ((ScriptShape)obj).Subscribe(this);
            }
        }

        public void OnUpdate(int ms, WorldActor actor)
        {
            //Nothing.
        }

        public void OnLeave(WorldActor actor)
        {
            if (actor.Behavior is PlayerActorBehavior ||
                actor.Behavior is PlayerActorHuskBehavior)
            {
              // List.Remove drops one occurrence. An actor that was never added leaves the list
              // unchanged.
              insidePlayers.Remove(actor);
            }
        }

        public void OnEnter(WorldActor actor)
        {
            if (actor.Behavior is PlayerActorBehavior || 
                (actor.Behavior is PlayerActorHuskBehavior && !insidePlayers.Contains(actor)))
            {
                insidePlayers.Add(actor);
                // For example, with three players that have actors, the node fires when the third
                // one enters. It fires again on each later entry while the count is still at least
                // the total. The total is counted fresh at each entry.
                if (insidePlayers.Count >= NumPlayers() && !Network.IsClient)
                {
                    Execute();
                }
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if(Enabled != enabledLastFrame && !Network.IsClient)
            {
                // The server sends the node id and the new state only when the state has changed
                // since the last send.
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            if (Enabled && insidePlayers.Count > 0)
            {
                GameHUD gameHud = GameBase.Instance.GetMenu<GameHUD>();
                if (gameHud != null)
                {
                    // The Message parameter is a LanguageManager key, with "num" and "tot" filled
                    // in. For example, 2 of 3 gives num=2 and tot=3. The text is set again with
                    // 500 on every update while anyone is inside.
                    gameHud.SetAnnounceText(LanguageManager.Get((string)Parameters[1].Value, "num", insidePlayers.Count.ToString(), "tot", NumPlayers().ToString()), 500, AnnounceTextType.SystemText);
                }
            }

            // Always returns false, and base.Update is not called here.
            return false;
        }

        private int NumPlayers()
        {
            int num = 0;
            foreach(PlayerInfo player in GameBase.Instance.Players)
            {
                // Players without an actor are left out of the total, so they don't block the
                // trigger.
                if(player.Actor != null)
                {
                    num++;
                }
            }

            return num;
        }

        private static bool ValidParam(WorldObject obj)
        {
            return (obj is ScriptShape);
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            res.Set("msg", SValue.FromString((string)Parameters[1].Value));
            return SValue.FromObject(res);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            //Nothing.
        }
    }

}
