/*
 * Event arguments that carry one untyped payload object, set once at construction.
 */
using System;

namespace Ozeki.Camera
{
    internal class AttributesReceivedEventArgs : EventArgs
    {
        internal Object Data { get; private set; }

        internal AttributesReceivedEventArgs(Object data)
        {
            Data = data;
        }
    }
}
