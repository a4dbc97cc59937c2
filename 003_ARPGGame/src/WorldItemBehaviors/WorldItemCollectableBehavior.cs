using System.Linq;
using DortaZa;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
	/// <summary>
	/// Standard pickup behavior. Item must be picked up in order to be used.
	/// </summary>
	public class WorldItemCollectableBehavior : WorldItemPickupBehavior
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the WorldItemCollectableBehavior class.
		/// </summary>
		/// <param name="param">Data.</param>
		/// <param name="resBank">Resource bank to pull necessary resources from.</param>
		public WorldItemCollectableBehavior(BehaviorData param, ResourceBank resBank)
			: base(param, resBank) { }

		#endregion

		#region Inherited Members

		/// <summary>
		/// Picks up the item.
		/// </summary>
		/// <param name="plr">Player info.</param>
		/// <returns><tt>True</tt> if successful, <tt>false</tt> otherwise.</returns>
		protected override bool DoPickup(PlayerInfo plr)
		{
			// Counted for whichever player picks it up, local or remote. There is no cap or check
			// here, so each successful pickup adds exactly one.
			plr.Collectables += 1;
			// Always reports success; nothing here can refuse the pickup.
			return true;
		}

		#endregion
	}
}
