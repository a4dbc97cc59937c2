/*
 * A checkpoint world item. On the host, a player touching it calls SetCheckpoint with the item's
 * node id and broadcasts the same id. SetCheckpoint walks every leaf of the base world, activating
 * checkpoints that carry the id and deactivating all others. Activation plays a sound, announces
 * it on the HUD, spawns optional gibs, moves the spawn position, saves on non-clients and switches
 * to the active sprite. A 500 ms reactivateTimer, counted down in OnUpdate, keeps touches from
 * firing repeatedly.
 */
using System;
using ARPGGame.Behaviors.Players;
using ARPGGame.Menus;
using DortaZa.Audio;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.Networking;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemCheckpointBehavior : IWorldItemBehavior
    {
        Sound sound;
        Sprite inactiveSpr;
        Sprite activeSpr;

        bool active = false;
        /// <summary>
        /// Cooldown in milliseconds. It is set to 500 on activation and on blocked touches, and
        /// OnUpdate counts it down.
        /// </summary>
        int reactivateTimer;
        GibStyle gib;

        public int Layer
        {
            get { return 0; }
        }

        public bool IsWalkable
        {
            get { return true; }
        }

        public bool CollisionResponse
        {
            get { return true; }
        }

        public WorldItemCheckpointBehavior(BehaviorData param, ResourceBank resBank)
        {
            sound = resBank.GetResource<Sound>(param.Get("snd").GetString());
            activeSpr = resBank.GetResource<Sprite>(param.Get("active-sprite").GetString());
            inactiveSpr = resBank.GetResource<Sprite>(param.Get("inactive-sprite").GetString());
            SValue g = param.Get("gib");
            if (g.Type == SValueType.String)
            {
                gib = resBank.GetResource<GibStyle>(g.GetString());
            }
        }

        public void Initialize(WorldItem worldItem)
        {
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            // Clients ignore the touch; only the host decides and broadcasts the checkpoint.
            if (Network.IsClient)
                return false;
            if (active && reactivateTimer > 0)
            {
                // Each touch re-arms the timer, so a player standing on an active checkpoint keeps
                // it from firing again until they leave for 500 ms.
                reactivateTimer = 500;
                return false;
            }
            if (actor.Category != ActorCategory.Player)
            {
                return false;
            }
            IActorBehaviour behavior = actor.Behavior;
            // A player or husk with noSave above zero cannot trigger the checkpoint, and the
            // cooldown is re-armed.
            if (behavior is PlayerActorBehavior && ((PlayerActorBehavior)behavior).noSave > 0)
            {
                reactivateTimer = 500;
                return false;
            }
            if(behavior is PlayerActorHuskBehavior && ((PlayerActorHuskBehavior)behavior).noSave > 0)
            {
                reactivateTimer = 500;
                return false;
            }
            SetCheckpoint(worldItem.NodeId);
            Network.SendToAll("SetCheckpoint", worldItem.NodeId);
            // Collision always returns false here, whatever the outcome.
            return false;
        }
        private void Activate(WorldItem item)
        {
            // The same guard as in OnCollision applies, because SetCheckpoint can also be reached
            // from the network message.
            if (active && reactivateTimer > 0)
            {
                return;
            }
            reactivateTimer = 500;
            sound.Play3D(item.Position, false, -1);
            GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
            if (hud != null)
            {
                hud.SetAnnounceText(LanguageManager.Get("active-checkpoint"), 2500, AnnounceTextType.SystemText);
            }
            if (gib != null)
            {
                WorldGib.SpawnGibs(item.Position, gib, 1.0f);
            }
            // Respawn now happens at this checkpoint's position.
            GameBase.Instance.spawnPos = item.Position;
            if(!Network.IsClient)
                GameBase.Instance.SaveGame(true);
            active = true;
            item.sprite = activeSpr;
        }

        private void Deactivate(WorldItem item)
        {
            active = false;
            item.sprite = inactiveSpr;
        }

        /// <summary>
        /// Static, so both the local collision and the network handler can call it with just a node
        /// id. Checkpoints without that id are switched to inactive.
        /// </summary>
        public static void SetCheckpoint(int nodeId)
        {
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (WorldObject obj in leaf.AllItems())
                    {
                        if (obj is WorldItem)
                        {
                            WorldItem item = (WorldItem)obj;
                            WorldItemCheckpointBehavior behavior = item.Behavior as WorldItemCheckpointBehavior;
                            if (behavior != null)
                            {
                                if (item.HasId(nodeId))
                                {
                                    behavior.Activate(item);
                                }
                                else
                                {
                                    behavior.Deactivate(item);
                                }
                            }
                        }
                    }
                });
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(DortaZa.WorldObjects.WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {

        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            // Decrements only while positive, so it stops at or just below zero. For example, 500
            // ms in 16 ms steps ends at -12.
            if (reactivateTimer > 0)
                reactivateTimer -= ms;
            return false;
        }

        public bool IsStatic()
        {
            return false;
        }
    }
}
