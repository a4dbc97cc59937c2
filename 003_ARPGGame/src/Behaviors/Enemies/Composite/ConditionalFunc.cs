/*
 * Names the six comparison kinds, Less through NotEqual, as enum values.
 */
namespace ARPGGame.Behaviors.Enemies.Composite
{
	enum ConditionalFunc
	{
		Less, Greater, Equal, LessOrEqual, GreaterOrEqual, NotEqual
	}
}
