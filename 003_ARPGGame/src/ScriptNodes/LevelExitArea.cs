/*
 * Changes the level once every player with a live actor is standing inside a linked script shape.
 * Initialize subscribes the node to that shape, and the shape's enter and leave callbacks maintain
 * the exitingPlayers list. Each Update compares that list with the number of players that have an
 * actor and shows a progress announcement. On the server it then triggers Execute, whose OnExecute
 * calls ChangeLevel with the stored level name and start id.
 */
using System;
using System.Collections.Generic;
using ARPGGame.Behaviors.Players;
using ARPGGame.Menus;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class LevelExitArea : BaseScriptNode, IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Actors with a player or player-husk behavior that are currently inside the shape;
        /// OnEnter adds to it and OnLeave removes from it.
        /// </summary>
        private List<WorldActor> exitingPlayers;
        /// <summary>
        /// Starts true, so the first Update sends a broadcast only if the node is disabled by then.
        /// </summary>
        private bool enabledLastFrame;

        public LevelExitArea(Sprite icon, Color color, string newLevel, int lvlStartId) : base(icon, color, true)
        {
            exitingPlayers = new List<WorldActor>();
            // Indices are fixed: 0 is the level name, 1 the start id (0 to 255) and 2 the single
            // trigger shape. Initialize, SerializeParameters and OnExecute read them by position.
            base.Parameters = new IScriptNodeParameter[]
            {
                new StringScriptNodeParameter("New level", newLevel),
                new IntegerScriptNodeParameter("Level start id", lvlStartId, 0, 255),
                new WorldObjectScriptNodeParameter("Shape",
                    ValidParam, 1),
            };
            enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            foreach (ScriptShape shape in ((WorldObjectScriptNodeParameter)Parameters[2]).Enumerate())
            {
                shape.Subscribe(this);
            }
        }

        public void OnUpdate(int ms, WorldActor actor) { }

        public void OnLeave(WorldActor actor)
        {
            if (actor.Behavior is PlayerActorBehavior || actor.Behavior is PlayerActorHuskBehavior)
            {
                exitingPlayers.Remove(actor);
            }
        }

        public void OnEnter(WorldActor actor)
        {
            if (actor.Behavior is PlayerActorBehavior || (actor.Behavior is PlayerActorHuskBehavior && !exitingPlayers.Contains(actor)))
            {
                exitingPlayers.Add(actor);
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Enable-sync fix
            if (Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            if (Enabled && exitingPlayers.Count > 0)
            {
                int count = 0;
                foreach (PlayerInfo player in GameBase.Instance.Players)
                {
                    if (player.Actor != null)
                    {
                        count++;
                    }
                }
                // Example: with three players holding actors and two of them inside the shape, 2
                // >= 3 fails, so nothing happens and the HUD shows 2 of 3. The level change starts
                // only where Network.IsClient is false.
                if (exitingPlayers.Count >= count && !Network.IsClient)
                {
                    Execute();
                }
                // The announcement is refreshed on every Update while anyone is inside.
                GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
                if (hud != null)
                {
                    hud.SetAnnounceText(LanguageManager.Get("exit-level",
                        "num", exitingPlayers.Count.ToString(), "tot", count.ToString()), 500, AnnounceTextType.SystemText);
                }
            }

            return false;
        }

        private static bool ValidParam(WorldObject obj)
        {
            return obj is ScriptShape;
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("level", SValue.FromString((string)Parameters[0].Value));
            obj.Set("start id", SValue.FromInteger((int)Parameters[1].Value));
            obj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            return SValue.FromObject(obj);
        }

        public override bool SyncExecution => false;
        public override void OnExecute()
        {
            GameBase.Instance.ChangeLevel((string)Parameters[0].Value, (int)Parameters[1].Value, null);
        }
    }
}
