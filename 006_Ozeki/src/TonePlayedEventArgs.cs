/*
 * Carries the frequency and duration of a played tone; both are set once in the constructor.
 */
using System;

namespace Ozeki
{
    public class TonePlayedEventArgs : EventArgs
    {
        public int Frequency { get; private set; }

        public int Duration { get; private set; }

        public TonePlayedEventArgs(int freq, int duration)
        {
            Frequency = freq;
            Duration = duration;
        }
    }
}
