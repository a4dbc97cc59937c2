using System.Linq;
using DortaZa;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
	/// <summary>
	/// Behavior for present pickups.
	/// </summary>
	public class WorldItemPresentBehavior : WorldItemPickupBehavior
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the WorldItemPresentBehavior class.
		/// </summary>
		/// <param name="param">Data.</param>
		/// <param name="resBank">Resource bank to pull necessary resources from.</param>
		public WorldItemPresentBehavior(BehaviorData param, ResourceBank resBank)
			: base(param, resBank)
		{
		}

		#endregion

		#region Inherited Members

		/// <summary>
		/// Picks up the item.
		/// </summary>
		/// <param name="plr">Player info.</param>
		/// <returns><tt>True</tt> if successful, <tt>false</tt> otherwise.</returns>
		protected override bool DoPickup(PlayerInfo plr)
		{
			// Only the local player's pickup grants the achievement. A remote player's pickup
			// still succeeds but grants nothing on this machine.
			if (plr.IsLocalPlayer)
				AchievementManager.Instance.GotPresent();

			// Succeeds for every player, local or not.
			return true;
		}

		#endregion
	}
}
