/*
 * Holds a camera's network settings in a form DataContract serialization can handle. Only members
 * marked DataMember are serialized; the internal Device* properties are a second, unserialized set
 * with the same shape. Of all the properties, only UseDHCP raises PropertyChanged, so binding to
 * the others gives no change notifications.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki.Camera {
    /// <summary>
    /// Fixing Name and Namespace keeps the serialized contract the same even if the CLR type is
    /// renamed or moved.
    /// </summary>
    [DataContract(Name = "CameraNetworkConfig", Namespace = "Ozeki.Camera")]
    public class CameraNetworkConfig : INotifyPropertyChanged {
        bool _useDHCP;
        [DataMember]
        public bool UseDHCP {
            get { return _useDHCP; }
            set {
                _useDHCP = value;
                // Also raised when the value is set to what it already was.
                OnPropertyChanged("UseDHCP");
            }
        }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public string Netmask { get; set; }
        [DataMember]
        public string DefaultGateway { get; set; }
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public string DNS { get; set; }
        [DataMember]
        public CameraNetworkHost NTP { get; set; }

        /// <summary>
        /// These have no DataMember, so a serialize round trip leaves them at their defaults.
        /// </summary>
        internal bool DeviceUseDHCP { get; set; }
        internal string DeviceIPAddress { get; set; }
        internal string DeviceNetmask { get; set; }
        internal string DeviceDefaultGateway { get; set; }
        internal string DeviceHostName { get; set; }
        internal string DeviceDNS { get; set; }
        internal CameraNetworkHost DeviceNTP { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
