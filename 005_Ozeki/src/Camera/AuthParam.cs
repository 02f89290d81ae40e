using System.Runtime.Serialization;
using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// Contains authentication parameters.
    /// </summary>
    [DataContract(Name = "AuthParam", Namespace = "Ozeki.Camera")]
    public class AuthParam : IRtspString
    {

        /// <summary>
        /// Gets or sets the name of the authentication parameter.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the authentication parameter.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the string element of the RTSP authentication parameter in Base64 string format.
        /// </summary>
        /// <value>The base64 string parameter.</value>
        [DataMember]
        public string Base64String { get; set; }

        /// <summary>
        /// Creates the name/value form; Base64String stays null, so ToRtspString uses the quoted
        /// format.
        /// </summary>
        internal AuthParam(string name, string authValue)
        {
            Name = name;
            Value = authValue;
        }

        /// <summary>
        /// Creates the pre-encoded form, which ToRtspString writes out as it is, without Name or
        /// Value.
        /// </summary>
        internal AuthParam(string base64)
        {
            Base64String = base64;
        }

        /// <summary>
        /// Initializes a new, empty instance of <see cref="AuthParam"/>.
        /// </summary>
        public AuthParam()
        {
        }

        /// <summary>
        /// Gets the value of the authentication parameter.
        /// </summary>
        /// <returns>The value of the authentication parameter.</returns>
        public string GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Returns the RTSP string of this object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public string ToRtspString()
        {
            // A non-empty Base64String takes precedence over Name and Value.
            if (string.IsNullOrEmpty(Base64String))
            {
                // For example, name "realm" with value "x" gives realm="x"; Value is written into
                // the quotes unchanged.
                var builder = new System.Text.StringBuilder();
                builder.Append(Name);
                builder.Append("=\"");
                builder.Append(Value);
                builder.Append("\"");

                return builder.ToString();
            }
            else
            {
                return Base64String;
            }
        }

        /// <summary>
        /// Returns the RTSP string representation of the object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public override string ToString()
        {
            return ToRtspString();
        }
    }
}
