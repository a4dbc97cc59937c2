using System.Linq;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

using DortaZa.Networking;

namespace ARPGGame.WorldItemBehaviors
{
	/// <summary>
	/// Husk of a world item. Taking it only increments the pickup count.
	/// </summary>
	public class WorldItemPickupHuskBehavior : WorldItemPickupBehavior
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the WorldItemPickupHuskBehavior class.
		/// </summary>
		/// <param name="p">Initial data.</param>
		/// <param name="resBank">Resource bank to pull necessary resources from.</param>
		public WorldItemPickupHuskBehavior(BehaviorData p, ResourceBank resBank)
			: base(p, resBank) { }

		#endregion

		#region Methods

		/// <summary>
		/// Takes the item.
		/// Does not care about player who takes it.
		/// </summary>
		/// <param name="item">Item.</param>
		/// <param name="plr">Player.</param>
		public override void TryPickup(WorldItem item, PlayerInfo plr)
		{
			// Cannot take?
			if (taken) return;

			// Notify
			Network.SendToHost("SyncedPickupTaken", item.NodeId);

			// Increment counter
			plr.Statistics.TakenPickup();

			// Taken
			taken = true;
		}

		#endregion

		#region Inherited Members

		/// <summary>
		/// Never used.
		/// </summary>
		protected override bool DoPickup(PlayerInfo plr)
		{
			// The TryPickup override above does not call this method; it notifies the host and
			// counts the pickup itself. Returning false reports the item as not picked up to any
			// caller that does reach this method.
			return false;
		}

		#endregion
	}
}
