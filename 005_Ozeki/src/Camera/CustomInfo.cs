/*
 * Mutable name/value pair with an optional scope, exposed through ICustomInfo and shown as "Name -
 * Value".
 */
namespace Ozeki.Camera
{
    public class CustomInfo : ICustomInfo
    {
        public string Name { get; set; }

        public string Value { get; set; }

        internal bool IsFixed { get; set; }

        public string Scope { get; set; }

        public CustomInfo() { }

        /// <summary>
        /// Scope defaults to an empty string here, while the parameterless constructor leaves all
        /// three properties null.
        /// </summary>
        public CustomInfo(string name, string value, string scope = "")
        {
            this.Name = name;
            this.Value = value;
            this.Scope = scope;
        }

        public override string ToString()
        {
            // For Name "Fps" and Value "25" this yields "Fps - 25", and a null part renders as
            // empty text.
            return $"{Name} - {Value}";
        }
    }
}
