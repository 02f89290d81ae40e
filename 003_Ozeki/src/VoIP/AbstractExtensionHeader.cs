/*
 * Base for headers whose type is fixed to Extension by a sealed override and that carry a Name.
 * Equals compares only Name, so two such headers with the same name are equal whatever else they
 * hold.
 */
namespace Ozeki.VoIP
{
    public abstract class AbstractExtensionHeader : Header
    {
        /// <summary>
        /// Extension header name.
        /// Example of name field: "Reason".
        /// </summary>
        public string Name { get; private set; }
        protected AbstractExtensionHeader(string name)
        {
            this.Name = name;
        }
        public sealed override HeaderType HeaderType
        {
            get
            {
                return HeaderType.Extension;
            }
        }

        public override bool Equals(object obj)
        {
            AbstractExtensionHeader other = obj as AbstractExtensionHeader;
            if (other == null)
            {
                return false;
            }

            // This is an ordinal, case-sensitive match, and a null Name on this side throws.
            if (!this.Name.Equals(other.Name))
            {
                return false;
            }

            return true;
        }
    }
}
