/*
 * Public event arguments carrying the updated camera attributes, assigned once at construction.
 */
using System;

namespace Ozeki.Camera
{
    public class PropertyUpdateEventArgs : EventArgs
    {
        public IPCameraAttributes UpdatedProperties { get; private set; }

        internal PropertyUpdateEventArgs(IPCameraAttributes updatedProperties)
        {
            UpdatedProperties = updatedProperties;
        }
    }
}
