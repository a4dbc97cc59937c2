/*
 * Lists fifteen bindable actions: four directions, four attacks and seven utility actions.
 */
using DortaZa;

namespace ARPGGame
{
	public enum ControllerAction
	{
		Up, Down, Left, Right,
		Attack1, Attack2, Attack3, Attack4,
		Potion, Back, Menu, Info, Strafe, Hold, Autofire
	}
}
