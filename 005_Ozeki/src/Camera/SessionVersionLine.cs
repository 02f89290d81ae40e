/*
 * Models the SDP version line ("v=") as a description line whose single stored part is the version
 * number. It is built either from a number or by parsing a line of SDP text; no parts reads as
 * version 0.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ozeki.Camera
{
    internal class SessionVersionLine : SessionDescriptionLine
    {
        public int Version
        {
            get
            {
                if (m_Parts.Count <= 0)
                    return 0;

                return int.Parse(m_Parts[0], CultureInfo.InvariantCulture);
            }
            set
            {
                m_Parts.Clear();
                m_Parts.Add(value.ToString());
            }
        }

        public SessionVersionLine(int version) : base('v', 0)
        {
            Version = version;
        }

        /// <summary>
        /// Reads sdpLines[index] and advances index past it even when the line is rejected, so a
        /// caller parsing a whole description continues at the next line.
        /// </summary>
        public SessionVersionLine(string[] sdpLines, ref int index) : base('v', 0)
        {
            try
            {
                string sdpLine = sdpLines[index++].Trim();
                if (sdpLine.StartsWith("v=") == false)
                    ExceptionExtensions.CreateAndRaiseException(this, "Invalid Version", null);

                sdpLine = CameraSessionDescription.CleanLineValue(sdpLine.Replace("v=", string.Empty));
                m_Parts.Add(sdpLine);
            }
            catch { throw; }
        }
    }
}
