using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a SIP header.
    /// </summary>
    public class SIPHeader
    {
        /// <summary>
        /// Gets the name of the header.
        /// </summary>
        public string HeaderName { get; private set; }

        /// <summary>
        /// Gets or sets the value of the header.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Creates a new instance of SIP header class with the specified name and value.
        /// </summary>
        public SIPHeader(string headerName, string value)
        {
            HeaderName = headerName;

            // A null value is rejected so Equals and GetHashCode can call Value members without a
            // null check; a null name is not rejected.
            if (value == null) throw new ArgumentException("Value cannot be null");
            Value = value;
        }

        /// <summary>
        /// Returns true if the two SIP headers are the same.
        /// </summary>
        /// <remarks>Note that this method compares all properties of the instances.</remarks>
        public override bool Equals(object obj)
        {
            SIPHeader other = obj as SIPHeader;
            if (other == null) 
            {
                return false;
            }

            // header name
            if (!HeaderName.Equals(other.HeaderName))
            {
                return false;
            }

            // header value
            if (!Value.Equals(other.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code of the instance.
        /// </summary>
        public override int GetHashCode()
        {
            return HeaderName.GetHashCode() + Value.GetHashCode();
        }
    }
}
