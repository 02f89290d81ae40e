namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a Uri Header object.
    /// UriHeader contains a name and a value. Value is optional, so value can be null.
    /// </summary>
    public class UriHeader : ISIPCloneable<UriHeader>, ISIPMessagePart
    {
        /// <summary>
        /// Name of the Uri Header.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Value of the Uri Header (can be null if value is not present).
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// The constructor is used when a UriHeader has to be created that has only attribute name.
        /// In this case attribute Value is null.
        /// </summary>
        /// <param name="name">Name of the Uri Header.</param>
        public UriHeader(string name)
        {
            this.Name = name;
            this.Value = null;
        }
        /// <summary>
        /// The constructor is used when a UriHeader has to be created that has an attribute name and value as well.
        /// </summary>
        /// <param name="name">Name of the Uri Header.</param>
        /// <param name="value">Value of the Uri Header.</param>
        public UriHeader(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        /// <summary>
        /// Creates a deep copy of UriHeader object.
        /// </summary>
        /// <returns>A deep copy of UriHeader object.</returns>
        public UriHeader SIPClone()
        {
            return new UriHeader(this.Name, this.Value);
        }
        /// <summary>
        /// Returns Uri Header formatted as text that contains as much information about the object as you need.
        /// </summary>
        /// <returns>Uri Header formatted as text.</returns>
        public string SIPStringPart()
        {
            // A null Value prints the bare name. An empty Value prints "name=".
            if (this.Value == null)
            {
                return this.Name;
            }
            return this.Name + "=" + this.Value;
        }
        /// <summary>
        /// Determines whether the specified UriHeader is equals to the current UriHeader.
        /// </summary>
        /// <param name="obj">The UriHeader to compare with the current UriHeader.</param>
        /// <returns>True if the specified Uri Header is equal to the current Uri Header; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            UriHeader p = obj as UriHeader;
            if (p == null)
                return false;
            // The Name comparison is case-sensitive and throws when this Name is null. GetHashCode
            // is not overridden here.
            if (!this.Name.Equals(p.Name))
                return false;
            if (!string.Equals(this.Value, p.Value))
                return false;
            return true;
        }
    }
}
