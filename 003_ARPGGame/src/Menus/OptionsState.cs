/*
 * Nine pages of the options menu, from Main to AdvGfx.
 */
#region Using Statements
#endregion

namespace ARPGGame.Menus
{
    enum OptionsState
    {
        Main, Game, Graphics, Sound, Controls, Resolution, Rebind, Bind, AdvGfx
    }
}
