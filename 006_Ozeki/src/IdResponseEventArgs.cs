namespace Ozeki
{
    using System;

    /// <summary>
    /// This class represents the response for the device with an entity. It returns certain information to recognize the device in the Ozeki software.
    /// </summary>
    public class IdResponseEventArgs : EventArgs
    {
        /// <summary>
        /// The order number of the device.
        /// </summary>
        public int DeviceNumber { get; private set; }

        /// <summary>
        /// The ID of the device.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// This is a constructor for the class IdResponseEventArgs.
        /// </summary>
        /// <param name="deviceNumber">The order number of the device.</param>
        /// <param name="id">The ID of the device.</param>
        public IdResponseEventArgs(int deviceNumber, string id)
        {
            // Both values are stored as given: id is not checked for null or empty, and
            // deviceNumber is not range-checked.
            DeviceNumber = deviceNumber;
            Id = id;
        }
    }
}
