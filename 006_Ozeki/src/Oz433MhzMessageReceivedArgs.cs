/*
 * Event data that wraps a single text message, set once in the constructor and read-only to other
 * code.
 */
using System;

namespace Ozeki
{
    public class Oz433MhzMessageReceivedArgs : EventArgs
    {
        public string Message { get; private set; }

        public Oz433MhzMessageReceivedArgs(string message)
        {
            Message = message;
        }

    }
}
