/*
 * Carries a temperature, and optionally a heater state, to temperature controller events; with the
 * one-argument constructor, State keeps its type's default value.
 */
using Ozeki;
using System;

namespace Ozeki
{
    public class OzHeaterEventArgs : EventArgs
    {
        public OzTemperature Temperature { get; private set; }

        public OzTemperatureController.HeaterState State { get; private set; }

        public OzHeaterEventArgs(OzTemperature temp)
        {
            Temperature = temp;
        }
        public OzHeaterEventArgs(OzTemperature temp, OzTemperatureController.HeaterState state)
        {
            Temperature = temp;
            State = state;
        }
    }
}
