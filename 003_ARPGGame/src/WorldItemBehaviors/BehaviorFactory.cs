/*
 * Maps string ids from level data to behavior objects for world items, actors and projectiles, and
 * restores saved actor behaviors. Each Produce method first stamps a difficulty variant onto the
 * BehaviorData, then picks a concrete class by id, passing the shared ResourceBank. Item
 * production depends on network role, with clients getting husk variants for some items. Unknown
 * ids fall back to a neutral item behavior or a passive actor behavior, while unknown projectile
 * ids yield null.
 */
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.Networking;
using ARPGGame.Behaviors;
using ARPGGame.Behaviors.Enemies.Composite;
using ARPGGame.Behaviors.Projectiles;
using ARPGGame.ScriptNodes;

namespace ARPGGame.WorldItemBehaviors
{
    public class BehaviorFactory : IWorldObjectBehaviorFactory 
    {
        /// <summary>
        /// Handed to the behavior constructors that take one; the factory never assigns it, so it
        /// must be set before any Produce call.
        /// </summary>
        public ResourceBank ResourceBank;

        public IWorldItemBehavior ProduceItemBehavior(String id, BehaviorData param)
        {
            // Set the variant based on the difficulty.
            switch (GameBase.Instance.Difficulty)
            {
                // The variant is written into param itself before param reaches a constructor; a
                // difficulty outside these three leaves param without a new variant.
                case Difficulty.EASY: param.SetVariant("easy"); break;
                case Difficulty.MEDIUM: param.SetVariant("medium"); break;
                case Difficulty.HARD: param.SetVariant("hard"); break;
            }

            // Client side only "memory" behaviors.
            if (Network.IsClient)
            {
                // On a client every item id the later switch knows returns here. Door, key, money,
                // life, collectable and upgrade get husk behaviors instead of the full classes,
                // while checkpoint, bomb, breakable, potion, food, mana and present use the same
                // class on both sides.
                switch (id)
                {
                    case "checkpoint": return new WorldItemCheckpointBehavior(param, ResourceBank);
                    case "bomb": return new WorldItemBombBehavior(param, ResourceBank);
                    case "door": return new WorldItemDoorHuskBehavior(param, ResourceBank);
                    case "key": return new WorldItemPickupHuskBehavior(param, ResourceBank);
                    case "money": return new WorldItemPickupHuskBehavior(param, ResourceBank);
                    case "life": return new WorldItemPickupLifeHuskBehavior(param, ResourceBank);
                    case "collectable": return new WorldItemPickupHuskBehavior(param, ResourceBank);
                    case "upgrade": return new WorldItemPickupHuskBehavior(param, ResourceBank);
                    case "breakable": return new WorldItemBreakableBehavior(param, ResourceBank);
                    case "potion": return new WorldItemPotionBehavior(param, ResourceBank);
                    case "food": return new WorldItemFoodBehavior(param, ResourceBank);
                    case "mana": return new WorldItemManaBehavior(param, ResourceBank);
                    case "present": return new WorldItemPresentBehavior(param, ResourceBank);
                }
            }

            // Reached on non-clients, and on clients only for ids absent from the switch above,
            // which then match nothing here either and drop to the neutral fallback.
            switch (id)
            {
                case "checkpoint":   return new WorldItemCheckpointBehavior(param, ResourceBank);
                case "bomb":         return new WorldItemBombBehavior(param, ResourceBank);
                case "breakable":    return new WorldItemBreakableBehavior(param, ResourceBank);
                case "key":          return new WorldItemKeyBehavior(param, ResourceBank);
                case "door":         return new WorldItemDoorBehavior(param, ResourceBank);
                case "food":         return new WorldItemFoodBehavior(param, ResourceBank);
                case "mana":         return new WorldItemManaBehavior(param, ResourceBank);
                case "potion":       return new WorldItemPotionBehavior(param, ResourceBank);
                case "money":        return new WorldItemMoneyBehavior(param, ResourceBank);
                case "life":         return new WorldItemLifeBehavior(param, ResourceBank);
                case "collectable":  return new WorldItemCollectableBehavior(param, ResourceBank);
                case "upgrade":      return new WorldItemUpgradeBehavior(param, ResourceBank);
                case "present":      return new WorldItemPresentBehavior(param, ResourceBank);
            }

            // If no behavior was found, just add a neutral behavior so it exists.
            return new WorldItemNeutralBehavior(id, param);
        }

        /// <summary>
        /// Actor behaviors do not depend on the network role; clients and non-clients get the same
        /// class for an id.
        /// </summary>
        public IActorBehaviour ProduceActorBehavior(String id, BehaviorData param)
        {
            // Set the variant based on the difficulty.
            switch (GameBase.Instance.Difficulty)
            {
                case Difficulty.EASY: param.SetVariant("easy"); break;
                case Difficulty.MEDIUM: param.SetVariant("medium"); break;
                case Difficulty.HARD: param.SetVariant("hard"); break;
            }

            switch (id)
            {
                // === Actors ===
                case "composite": return new CompositeActorBehavior(param, ResourceBank);
                case "melee": return new MeleeActorBehavior(param, ResourceBank);
                case "ranged": return new RangedActorBehavior(param, ResourceBank);
                case "spawner": return new SpawnerActorBehavior(param, ResourceBank);
                case "bomb": return new BombActorBehavior(param, ResourceBank);
                case "tower-nova": return new TowerNovaActorBehavior(param, ResourceBank);
                case "tower-tracking": return new TowerTrackingActorBehavior(param, ResourceBank);
                case "tower-flower": return new TowerFlowerActorBehavior(param, ResourceBank);
                case "caster": return new CasterActorBehavior(param, ResourceBank);
                case "boss-maggot": return new BossMaggotActorBehavior(param, ResourceBank);
                case "boss-knight": return new BossKnightActorBehavior(param, ResourceBank);
                case "boss-lich": return new BossLichActorBehavior(param, ResourceBank);
                case "boss-dragon": return new BossDragonActorBehavior(param, ResourceBank);
                case "boss-worm": return new BossWormActorBehavior(param, ResourceBank);
            }

            // If no behavior was found, just add a passive behavior so it doesn't move.
            return new PassiveActorBehaviour(1);
        }

        /// <summary>
        /// Callers must handle null, which is returned for any id not listed here, such as "laser".
        /// </summary>
        public IProjectileBehavior ProduceProjectileBehavior(String id, BehaviorData param)
        {
            switch (GameBase.Instance.Difficulty)
            {
                case Difficulty.EASY: param.SetVariant("easy"); break;
                case Difficulty.MEDIUM: param.SetVariant("medium"); break;
                case Difficulty.HARD: param.SetVariant("hard"); break;
            }

            // Check against producable projectiles.
            switch (id)
            {
                case "spray": return new SprayBehavior(param, ResourceBank);
                case "seeker": return new SeekerBehavior(param, ResourceBank);
                case "explode": return new ExplodeBehavior(param, ResourceBank);
                case "penetrating": return new PenetratingBehavior(param, ResourceBank);
                case "neutral": return new NeutralBehavior(param, ResourceBank);
            }

            return null;
        }

        /// <summary>
        /// Builds the producer straight from id and param, with no id lookup and no difficulty
        /// variant.
        /// </summary>
        public CustomBuffProducer ProduceCustomBuff(UInt32 id, BehaviorData param)
        {
            return new CustomBuffProducer(id, param);
        }

        /// <summary>
        /// Loads custom actor behavior for a script node within the specifiec world node.
        /// </summary>
        public void LoadActorBehavior(WorldNode world, SObject save, WorldActor actor)
        {
            // Climbs to the root node, so MovingEnemyBehavior.Load receives the top-level world
            // instead of the nested node passed in.
            while (world.Parent != null) { world = world.Parent; }

            // Only saved entries whose type is "moveai" load anything; any other type is ignored.
            switch (save.Get("type").GetString())
            {
                case "moveai":
                    MovingEnemyBehavior.Load(world, save, actor, ResourceBank); break;

                default: break;
            }
        }
    }
}
