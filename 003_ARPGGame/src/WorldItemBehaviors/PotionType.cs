/*
 * Four potion kinds, with None as the enum's default zero value.
 */
namespace ARPGGame.WorldItemBehaviors
{
	public enum PotionType
	{
		None,
		Immortality,

		Rejuvenation,

		Damage
	}
}
