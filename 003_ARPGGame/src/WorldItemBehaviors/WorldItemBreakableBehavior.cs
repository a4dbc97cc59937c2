/*
 * A destructible world item. A hit destroys it unless ignore-trap-damage is set and the attacker
 * is not an actor. Before destroying the item locally it broadcasts the removal and, for a player
 * attacker, records the kill in that player's statistics. On destruction it spawns particles,
 * plays a sound, spawns loot when not a client and spawns optional gibs. Its layer comes from the
 * data, defaulting to 20.
 */
using System;
using System.Text;
using OpenTK;
using DortaZa.Audio;
using DortaZa;
using ARPGGame.Behaviors.Players;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.WorldItemBehaviors;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemBreakableBehavior : IWorldItemBehavior
    {
        private bool noTrapDmg;
        Sound destroySnd;
        Sprite destroySprite;
        LootTable loot;
        GibStyle gib;
        int layer;

        public int Layer
        {
            get { return layer; }
        }

        public bool IsWalkable
        {
            get { return true; }
        }

        public bool CollisionResponse
        {
            get { return true; }
        }

        public WorldItemBreakableBehavior(BehaviorData p, ResourceBank resBank)
        {
            this.destroySnd = resBank.GetResource<Sound>(p.Get("destroy-snd").GetString());
            this.destroySprite = resBank.GetResource<Sprite>(p.Get("destroy-particle").GetString());
            SValue l = p.Get("loot");
            if (l.Type != SValueType.Null)
            {
                loot = new LootTable(l, resBank);
            }
            SValue n = p.Get("ignore-trap-damage");
            // An absent key means trap damage is accepted. Any other type is read as a boolean.
            noTrapDmg = (n.Type == SValueType.Null) ? false : n.GetBoolean();
            SValue g = p.Get("gib");
            if (g.Type == SValueType.String)
            {
                gib = resBank.GetResource<GibStyle>(g.GetString());
            }

            SValue la = p.Get("layer");
            // An absent layer falls back to 20, the same layer the bomb and door items use.
            layer = (la.Type == SValueType.Null) ? 20 : la.GetInteger();
        }

        public void Initialize(WorldItem worldItem)
        {
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            return true;
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(DortaZa.WorldObjects.WorldObject attacker, WorldItem item, int dmg)
        {
            if (noTrapDmg)
            {
                // With noTrapDmg set, a null or non-actor attacker leaves the item intact and the
                // method returns false.
                if (attacker == null || !(attacker is WorldActor))
                    return false;
            }

            // Only attackers driven by PlayerActorBehavior count toward breakable statistics.
            if (attacker is WorldActor && ((WorldActor)attacker).Behavior is PlayerActorBehavior)
            {
                PlayerActorBehavior b = ((WorldActor)attacker).Behavior as PlayerActorBehavior;
                b.PlayerInfo.Statistics.DestroyedBreakable();
            }
            // Peers are told to remove the same node before the item is destroyed here, which
            // triggers OnDestroy.
            Network.SendToAll("RemoveItem", item.NodeId);
            item.Destroy();
            return true;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.33f, destroySprite, Vector2.Zero, 1f, 0.125f, 150, 30, 25);
            destroySnd.Play3D(worldItem.Position, false, -1);
            // Only a non-client spawns loot, into the leaf passed to OnDestroy.
            if (loot != null && !Network.IsClient)
            {
                loot.SpawnLoot(worldNode, worldItem.Position);
            }
            if (gib != null)
            {
                WorldGib.SpawnGibs(worldItem.Position, gib, 1.0f);
            }
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            return false;
        }

        public bool IsStatic()
        {
            return true;
        }
    }
}
