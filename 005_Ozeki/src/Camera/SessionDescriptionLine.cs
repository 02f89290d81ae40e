using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// A line of a session description ("x=part part ..."): its type letter and its parts.
    /// </summary>
    internal abstract class SessionDescriptionLine
    {
        /// <summary>The parts of the line's value.</summary>
        protected readonly List<string> m_Parts;

        protected SessionDescriptionLine(char type, int partCount)
        {
            Type = type;
            m_Parts = new List<string>(partCount);
        }

        /// <summary>The type letter ('v', 'o', ...).</summary>
        public char Type { get; private set; }
    }

    /// <summary>
    /// Reads the lines of a camera's session description.
    /// </summary>
    internal static class CameraSessionDescription
    {
        /// <summary>The value of a line without the spaces and line ends around it.</summary>
        public static string CleanLineValue(string value)
        {
            return value.Trim();
        }
    }
}
