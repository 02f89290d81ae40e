/*
 * Carries a button's new on/off state as read-only event data.
 */
using System;

namespace Ozeki
{
    public class ButtonChangedEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public ButtonChangedEventArgs(bool state)
        {
            State = state;
        }
    }
}
