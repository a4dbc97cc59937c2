/*
 * Keeps a map from each ControllerAction to a keyboard key, filled with a default layout by Reset,
 * which the constructor calls. Callers can change a binding directly with SetBinding or capture it
 * from the keyboard. To capture, they wait for IsReadyToBind to report that no key is held, then
 * call RebindAction while the new key is down. Both of these read controller.keyboard, so
 * controller must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa;

namespace ARPGGame
{
    public class PlayerKeyboardControlBinding : IPlayerControlBinding
    {
        /// <summary>
        /// Supplies the keyboard state read by IsReadyToBind and RebindAction; nothing in this
        /// class assigns it.
        /// </summary>
        internal PlayerKeyboardControls controller;
        private Dictionary<ControllerAction, Keys> keyBindings;
        public bool InvertAutofire;

        public string Name { get { return "o.keyboard"; } }
        public IPlayerControls Controller { get { return controller; } }

        public PlayerKeyboardControlBinding()
        {
            Reset();
        }

        /// <summary>
        /// Resets the key bindings to default values.
        /// </summary>
        public void Reset()
        {
            // Builds a new dictionary, so bindings made earlier by SetBinding or RebindAction are
            // discarded; Back and Menu both start on Escape.
            keyBindings = new Dictionary<ControllerAction, Keys>()
            {
                { ControllerAction.Up, Keys.W },
                { ControllerAction.Left, Keys.A },
                { ControllerAction.Down, Keys.S },
                { ControllerAction.Right, Keys.D },

                { ControllerAction.Attack1, Keys.Up },
                { ControllerAction.Attack2, Keys.Left },
                { ControllerAction.Attack3, Keys.Right },
                { ControllerAction.Attack4, Keys.Down },

                { ControllerAction.Potion, Keys.F },

                { ControllerAction.Info, Keys.Tab },
                { ControllerAction.Back, Keys.Escape },
                { ControllerAction.Menu, Keys.Escape },

                { ControllerAction.Strafe, Keys.Space },
                { ControllerAction.Hold, Keys.LeftShift },
                { ControllerAction.Autofire, Keys.LeftControl }
            };

            InvertAutofire = false;
        } // Reset()

        /// <summary>
        /// Converts a ControllerAction enumerator into a key enumerator according to the bindings.
        /// </summary>
        public Keys ActionToKey(ControllerAction action)
        {
            // An action with no entry in the dictionary makes this indexer throw
            // KeyNotFoundException.
            return keyBindings[action];
        }

        /// <summary>
        /// Determines if a keypress/button combination is suitable for binding.
        /// </summary>
        public bool IsReadyToBind => controller.keyboard != null && 
            System.Enum.GetValues(typeof(Keys)).Cast<Keys>().All(key => !controller.keyboard[key]);

        /// <summary>
        /// Rebinds a controller action to the currently active keypress.
        /// </summary>
        public bool RebindAction(ControllerAction action)
        {
            if (controller.keyboard == null)
                return false;

            // Keys are scanned in enum value order, so when several are held, the first one in
            // that order wins.
            foreach (var key in System.Enum.GetValues(typeof(Keys)).Cast<Keys>())
            {
                // Escape is skipped, so holding only Escape returns false, and Escape can be bound
                // only through SetBinding or Reset.
                if (key != Keys.Escape && controller.keyboard[key])
                {
                    // Nothing stops another action from already using the same key.
                    keyBindings[action] = key;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Binds another key to a controller action.
        /// </summary>
        public void SetBinding(ControllerAction action, Keys key)
        {
            keyBindings[action] = key;
        }
    }
}
