/*
 * A named binding exposing its IPlayerControls, a readiness flag, a bool-returning RebindAction
 * per ControllerAction, and Reset.
 */
using System;

using OpenTK;

namespace ARPGGame
{
    public interface IPlayerControlBinding
    {
        String Name
        {
            get;
        }

        IPlayerControls Controller
        {
            get;
        }

        bool IsReadyToBind
        {
            get;
        }

        bool RebindAction(ControllerAction action);
        void Reset();
    }
}
