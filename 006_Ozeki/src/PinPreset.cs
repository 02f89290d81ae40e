using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Preset pin data
    /// </summary>
    public enum PinPreset : byte
    {
        /// <summary>
        /// The AlLinear CNC drawing machine's original layout on the Arduino MEGA with RAMPS 1.4 extension board
        /// </summary>
        [OzA_NiceTypeName("RAMPS_v14")]
        RAMPS_v14 = 0,
        /// <summary>
        /// For simple laser cutting, when the drawing machine doesn't work anymore and reworking it would be too expensive (e.g. in an art gallery)
        /// </summary>
        [OzA_NiceTypeName("LASERCUTTER")]
        LASERCUTTER = 1
    }
}
