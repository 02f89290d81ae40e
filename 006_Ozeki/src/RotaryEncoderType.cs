
namespace Ozeki
{
    /// <summary>
    /// Encdoder channel type
    /// </summary>
    public enum RotaryEncoderType
    {
        /// <summary>
        /// Full cyclus, up to 100% stability with the correct counter limit value
        /// </summary>
        [OzA_NiceTypeName("FULL")]
        FULL = 0,
        /// <summary>
        /// HALF cyclus, low value times are less protected, but higher values are more protected against claitering.
        /// </summary>
        [OzA_NiceTypeName("HALF")]
        HALF = 1,
        /// <summary>
        /// Quad is the most sensitive option, can be the least bouncing protected.
        /// </summary>
        [OzA_NiceTypeName("QUAD")]
        QUAD = 2,
    }

}
