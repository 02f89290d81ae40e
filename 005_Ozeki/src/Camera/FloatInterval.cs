/*
 * Serializable pair of float bounds; code in this assembly can create an empty (0, 0) interval and
 * later reset both bounds together.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "FloatInterval", Namespace = "Ozeki.Camera")]
    public class FloatInterval
    {
        [DataMember]
        public float Min { get; private set; }

        [DataMember]
        public float Max { get; private set; }

        internal FloatInterval() : this(0.0f, 0.0f)
        {
        }

        public FloatInterval(float min, float max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Replaces both bounds at once and stores them as given, with no ordering check.
        /// </summary>
        internal void SetInterval(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public override string ToString()
        {
            // Bounds 0.5 and 2 yield "(0.5, 2)" under a culture that uses a dot separator.
            return String.Format("({0}, {1})", Min, Max);
        }
    }
}
