using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// AlLinearLight state enum
    /// </summary>
    public enum SirenState
    {
        /// <summary>
        /// On state
        /// </summary>
        On = 0,
        /// <summary>
        /// Off state
        /// </summary>
        Off = 1,
    }
}
