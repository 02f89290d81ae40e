using System;
using System.Collections.Generic;
using Ozeki.Camera;

namespace Ozeki.Media
{
    /// <summary>
    /// Opens the camera a connection string names. The string is "key=value;" pairs (keys in any
    /// case): Host (the camera's address, e.g. an rtsp:// URI), User, Password and Transport (UDP
    /// or TCP, UDP when left out). A string without a Host names no camera (USB cameras are not
    /// supported here).
    /// </summary>
    public static class ConnectionParser
    {
        /// <summary>
        /// The camera of the connection string, or null when it names none.
        /// </summary>
        public static ICamera ParseToCamera(string connectionString)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (connectionString ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    values[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
            if (!values.TryGetValue("Host", out string host) || string.IsNullOrEmpty(host))
            {
                return null;
            }
            values.TryGetValue("User", out string user);
            values.TryGetValue("Password", out string password);
            values.TryGetValue("Transport", out string transport);
            CameraTransportType transportType = string.Equals(transport, "TCP", StringComparison.OrdinalIgnoreCase) ? CameraTransportType.TCP : CameraTransportType.UDP;
            return new IPCamera(host, user ?? string.Empty, password ?? string.Empty, transportType);
        }
    }
}
