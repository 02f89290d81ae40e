/*
 * Internal event arguments that expose the IPCameraAttributes given at construction, read-only to
 * handlers.
 */
using System;

namespace Ozeki.Camera
{
    internal class SetAttributesCompletedEventArgs : EventArgs
    {
        public IPCameraAttributes SetAttributes { get; private set; }

        internal SetAttributesCompletedEventArgs(IPCameraAttributes setAttributes)
        {
            SetAttributes = setAttributes;
        }
    }
}
