namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a Uri Parameter object.
    /// UriParameter contains a name and a value. Value is optional, so value can be null.
    /// </summary>
    public class UriParameter : ISIPCloneable<UriParameter>, ISIPMessagePart
    {
        /// <summary>
        /// Name of the Uri Parameter.
        /// </summary>
        public virtual string Name { get; private set; }
        /// <summary>
        /// Value of the Uri Parameter (can be null if value is not present).
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// The constructor is used when a UriParameter has to be created that has only attribute name.
        /// In this case attribute Value is null.
        /// </summary>
        /// <param name="name">Name of the Uri Parameter.</param>
        public UriParameter(string name)
        {
            this.Name = name;
            this.Value = null;
        }
        /// <summary>
        /// The constructor is used when a UriParameter has to be created that has an attribute name and value as well.
        /// </summary>
        /// <param name="name">Name of the Uri Parameter.</param>
        /// <param name="value">Value of the Uri Parameter.</param>
        public UriParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        /// <summary>
        /// Creates a deep copy of UriParameter object.
        /// </summary>
        /// <returns>A deep copy of UriParameter object.</returns>
        public UriParameter SIPClone()
        {
            return new UriParameter(this.Name, this.Value);
        }
        /// <summary>
        /// Returns Uri Parameter formatted as text that contains as much information about the object as you need.
        /// </summary>
        /// <returns>Uri Parameter formatted as text.</returns>
        public string SIPStringPart()
        {
            if (this.Value == null)
            {
                return this.Name;
            }
            return this.Name + "=" + this.Value;
        }
        /// <summary>
        /// Determines whether the specified UriParameter is equals to the current UriParameter.
        /// </summary>
        /// <param name="obj">The UriParameter to compare with the current UriParameter.</param>
        /// <returns>True if the specified Uri Parameter is equal to the current Uri Parameter; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            UriParameter p = obj as UriParameter;
            if (p == null)
                return false;
            // Uses string equality operators, so two null names are equal. The comparison is
            // case-sensitive.
            if (this.Name != p.Name)
                return false;
            if (this.Value != p.Value)
                return false;
            return true;
        }
    }
}
