namespace ARPGGame
{
	/// <summary>
	/// Kind of content a mod provides.
	/// </summary>
	public enum ModificationType
	{
		Campaign,
		/// <summary>
		/// An old campaign created in a version prior to 1.0.0. Main purpose is backwards compatability.
		/// </summary>
		OldCampaign100,

		/// <summary>
		/// Game mode types follow the campaign kinds.
		/// </summary>
		HeroDefense,

		Survival,

		UserMade
	}
}
