/*
 * Event data with the same shape, one message string stored as given by the constructor, null
 * included.
 */
using System;

namespace Ozeki
{
    public class OzRF24TransceiverArgs : EventArgs
    {
        public string Message { get; private set; }

        public OzRF24TransceiverArgs(string message)
        {
            Message = message;
        }

    }
}
