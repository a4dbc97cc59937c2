/*
 * Sets, adds or removes the upgrades of the listed categories for the local player, then sends the
 * resulting upgrade set to everyone and refreshes the player's actor. SyncExecution is true, and
 * OnClientExecute runs the same code, so each machine changes only its own local player. Set
 * clears all upgrades and then adds. Add repeatedly activates whatever upgrades are available in
 * the categories. Remove takes out the listed categories' upgrades, and also any active upgrade
 * that requires a removed one, directly or through a chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Behaviors.Players;

namespace ARPGGame.ScriptNodes
{
    public class ChangeUpgrades : BaseScriptNode
    {
        /// <summary>
        /// Index order matters: 0 is Set, 1 is Add and 2 is Remove. It must match the mod checks in
        /// OnExecute and the saved "mod" value.
        /// </summary>
        static readonly string[] modifiers = { "Set", "Add", "Remove" };

		public ChangeUpgrades(Sprite icon, Color color, int mod, string cats)
			: base(icon, color)
		{
            Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers, false),
				new StringScriptNodeParameter("Categories", cats)
			};
        }

        public override bool SyncExecution
        {
            get { return true; }
        }

        public override void OnExecute()
        {
            int mod = ToggleElement.StateFromString((string)Parameters[0].Value, modifiers);
            // Categories are separated by spaces. For example, "armor weapons" gives two names,
            // and a double space gives an empty name.
            string[] categories = ((string)Parameters[1].Value).Split(' ');

            foreach (PlayerInfo player in GameBase.Instance.Players)
            {
                // Only the local player is changed. Other machines change their own local player
                // when they run OnClientExecute.
                if (player.IsLocalPlayer)
                {
                    //Clear all upgrades.
                    if (mod == 0)
                    {
                        // Set starts from no upgrades, then goes on to the Add branch below.
                        player.TweakData.ClearUpgrades();
                    }

                    //Add/Set upgrades.
                    if (mod == 0 || mod == 1)
                    {
                        //Activate upgrades till no more activatable upgrades are found.
                        List<Upgrade> activateUps;
                        do
                        {
                            // The loop keeps running passes while a pass finds any available
                            // upgrades. For example, if B requires A, the first pass activates A,
                            // the second activates B, and the third finds nothing.
                            activateUps = player.TweakData.GetAvailableUpgrades(categories);
                            foreach (Upgrade up in activateUps)
                            {
                                player.TweakData.ActivateUpgrade(up.ID);
                            }
                        } while (activateUps.Count > 0);
                    }

                    //Remove upgrades.
                    if (mod == 2)
                    {
                        //Gather upgrades from all categories.
                        List<string> removeUpgradeIds = new List<string>();
                        // These are the IDs in the listed categories, whether or not they are
                        // active.
                        foreach (string category in categories)
                        {
                            List<Upgrade> ups = player.TweakData.GetUpgrades(category);
                            foreach (Upgrade up in ups)
                            {
                                removeUpgradeIds.Add(up.ID);
                            }
                        }

                        //Keep removing upgrades till nothing more has been removed.
                        bool removedMore = false;
                        // Each pass removes active upgrades whose ID is listed or that require a
                        // listed ID, and adds their IDs to the list. For example, if C is listed,
                        // D requires C and E requires D, then D and E are removed too, in this
                        // pass or a later one.
                        do
                        {
                            removedMore = false;
                            // The active list is fetched fresh for each pass, because the previous
                            // pass's removals changed it.
                            List<Upgrade> currQuedUpgrades = player.TweakData.GetActiveUpgrades();
                            foreach (Upgrade up in currQuedUpgrades)
                            {
                                bool removeUp = false;
                                if (removeUpgradeIds.Contains(up.ID))
                                {
                                    removeUp = true;
                                }
                                else
                                {
                                    foreach (string req in up.Requrements)
                                    {
                                        if (removeUpgradeIds.Contains(req))
                                        {
                                            removeUpgradeIds.Add(up.ID);
                                            removeUp = true;
                                            break;
                                        }
                                    }
                                }

                                if (removeUp)
                                {
                                    player.TweakData.RemoveUpgrade(up.ID);
                                    removedMore = true;
                                }
                            }
                        } while (removedMore);
                    }

                    //Send player upgrades.
                    Network.SendToAll("SetPlayerUpgrades", player.TweakData.SaveActiveUpgrades());
                    ((PlayerActorBehavior)player.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
                }
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("mod", (SValue)ToggleElement.StateFromString((string)Parameters[0].Value, modifiers));
            res.Set("cats", (string)Parameters[1].Value);
            return res;
        }
    }
}
