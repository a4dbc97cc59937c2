/*
 * Defines the input state a player controller exposes: its binding, a Direction vector, an int
 * RestrictDirections, and a pair of bool properties per action, one plain and one Press. The four
 * attacks also have an Autofire property. Update takes an int named ms.
 */
using OpenTK;

using DortaZa;

namespace ARPGGame
{
    public interface IPlayerControls
    {
        IPlayerControlBinding Binding
        {
            get;
        }

        /// <summary>
        /// ControllerAction's Up, Down, Left and Right get no flags here; they appear only through
        /// Direction.
        /// </summary>
        Vector2 Direction
        {
            get;
        }

        int RestrictDirections
        {
            get;
        }

        bool Attack1
        {
            get;
        }

        bool Attack1Press
        {
            get;
        }

        /// <summary>
        /// ControllerAction has one Autofire action, but here it is split per attack,
        /// Attack1Autofire through Attack4Autofire.
        /// </summary>
        bool Attack1Autofire
        {
            get;
        }

        bool Attack2
        {
            get;
        }

        bool Attack2Press
        {
            get;
        }

        bool Attack2Autofire
        {
            get;
        }

        bool Attack3
        {
            get;
        }

        bool Attack3Press
        {
            get;
        }

        bool Attack3Autofire
        {
            get;
        }

        bool Attack4
        {
            get;
        }

        bool Attack4Press
        {
            get;
        }

        bool Attack4Autofire
        {
            get;
        }

        bool Potion
        {
            get;
        }

        bool PotionPress
        {
            get;
        }

        bool Back
        {
            get;
        }

        bool BackPress
        {
            get;
        }

        bool Menu
        {
            get;
        }

        bool MenuPress
        {
            get;
        }

        bool Info
        {
            get;
        }

        bool InfoPress
        {
            get;
        }

        bool Strafe
        {
            get;
        }

        bool StrafePress
        {
            get;
        }

        bool Hold
        {
            get;
        }

        bool HoldPress
        {
            get;
        }

        void Update(int ms);
    }
}
