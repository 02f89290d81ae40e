using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class defines a Camera Port object.
    /// This is basically a containier class that stores all the settings of the
    /// port value of the camera.
    /// </summary>
    [DataContract(Name = "CameraPort",Namespace = "Ozeki.Camera")]
    public class CameraPort : ICameraPort
    {

        /// <summary>
        /// Denotes whether the port is supported or not.
        /// </summary>
        [DataMember]
        public bool Enabled
        {
            // The private setters still allow the data contract serializer to fill these members
            // during deserialization.
            get;
            private set;
        }

        /// <summary>
        /// Returns the protocol name of the port.
        /// </summary>
        [DataMember]
        public CameraProtocolType Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Retruns the port number.
        /// </summary>
        [DataMember]
        public int[] Port
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructs a new instance of the CameraPort object.
        /// </summary>
        public CameraPort()
        {
        }

        /// <summary>
        /// Constructs a new instance of the CameraPort object.
        /// </summary>
        /// <param name="name">The Enumeration Protocol Name</param>
        /// <param name="supported">The state of that protocol name (supported or not)</param>
        /// <param name="port">Port numbers that belongs to this named object</param>
        public CameraPort(CameraProtocolType name, bool supported, int[] port = null)
        {
            Name = name;
            Enabled = supported;
            // A null port becomes a one-element array holding 0, so Port[0] in ToString is valid
            // for this constructor. The parameterless constructor leaves Port null.
            Port = port ?? new int[1];
        }

        /// <summary>
        /// Returns the Port Protocol Name and first port value as a string.
        /// </summary>
        /// <returns>As string representation of object</returns>
        public override string ToString()
        {
            // Only the first port is shown; any further entries are omitted.
            return string.Format("{0} - {1}", Name, Port[0]);
        }

        /// <summary>
        /// This is value equality over Enabled, Name and the port contents in order, so {554, 80}
        /// differs from {80, 554}.
        /// </summary>
        public static bool operator ==(CameraPort a, CameraPort b)
        {
            if (ReferenceEquals(a, b))
                return true;

            // The casts to object avoid calling this operator recursively.
            if ((object)a == null || (object)b == null)
                return false;

            return a.Enabled == b.Enabled &&
                   a.Name == b.Name &&
                   ArraysEqual(a.Port, b.Port);
        }

        public static bool operator !=(CameraPort a, CameraPort b)
        {
            return !(a == b);
        }

        private static bool ArraysEqual<T>(T[] a, T[] b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            // Arrays of different lengths are unequal, for example {554} and {554, 8554}.
            if (a.Length != b.Length) return false;

            // The default comparer compares int elements by value.
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!comparer.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }
    }
}
