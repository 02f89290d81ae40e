using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// Date header class.
    /// </summary>
    public class DateHeader : BaseRtspHeader, ICloneable<DateHeader>
    {

        /// <summary>
        /// Gets the date as string.
        /// </summary>
        /// <value>The date as string.</value>
        public string Date { get; private set; }

        internal DateHeader(string date)
          : base("Date")
        {
            Date = date;
        }

        /// <summary>
        /// Creates a new <see cref="DateHeader"/> with the copy of all the fields of this DateHeader.
        /// </summary>
        /// <returns>The cloned DateHeader.</returns>
        public DateHeader Clone()
        {
            return new DateHeader(Date);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            return Date;
        }
    }

    /// <summary>
    /// <para>Represents a generic RTSP header</para>
    /// <para>This can represent generic headers.</para>
    /// </summary>
    public class GenericRtspHeader : BaseRtspHeader, ICloneable<GenericRtspHeader>
    {
        /// <summary>
        /// Gets the value of the generic header.
        /// </summary>
        /// <value>The value of the generic header.</value>
        public string Value { get; private set; }

        internal GenericRtspHeader(string name, string value)
          : base(name)
        {
            Value = value;
        }

        /// <summary>
        /// Creates a new <see cref="GenericRtspHeader"/> with the copy of all the fields of this GenericRtspHeader.
        /// </summary>
        /// <returns>The cloned GenericRtspHeader.</returns>
        public GenericRtspHeader Clone()
        {
            return new GenericRtspHeader(Name, Value);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            return Value;
        }
    }

    /// <summary>
    /// Contains RTSP method list as headers.
    /// </summary>
    public class PublicHeader : BaseRtspHeader, ICloneable<PublicHeader>
    {

        private List<RtspMethod> _methods;

        /// <summary>
        /// Gets the RTSP methods as an enumerable.
        /// </summary>
        /// <value>The RTSP methods as an enumerable.</value>
        public IEnumerable<RtspMethod> Methods
        {
            get
            {
                lock (Sync)
                {
                    // Returns the live list; the lock only covers fetching the reference, not
                    // later enumeration by the caller.
                    return _methods;
                }
            }
        }

        internal PublicHeader(List<RtspMethod> methods)
         : base("Public")
        {
            // Stores the caller's list itself rather than a copy, so later changes the caller
            // makes to that list show up in Methods and in GetValue.
            _methods = methods;
        }

        /// <summary>
        /// Creates a new <see cref="PublicHeader"/> with the copy of all the fields of this PublicHeader.
        /// </summary>
        /// <returns>The cloned PublicHeader.</returns>
        public PublicHeader Clone()
        {
            // ToList gives the clone its own list, so adding to one header's list does not change
            // the other.
            return new PublicHeader(Methods.ToList());
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            // Held for the whole loop so the list is not enumerated while another thread holding
            // Sync changes it.
            lock (Sync)
            {
                var methodStrings = new List<string>();

                foreach (var method in _methods)
                {
                    methodStrings.Add(method.AsRtspString());
                }

                // Produces a comma-separated list with no spaces, one entry per method in list
                // order; an empty list yields an empty string.
                return string.Join(",", methodStrings);
            }
        }
    }

    /// <summary>
    /// Contains start and stop time of an RTSP stream.
    /// </summary>
    public class RangeHeader : BaseRtspHeader, ICloneable<RangeHeader>
    {

        /// <summary>
        /// Gets the type of the range. Either ntp or time.
        /// </summary>
        /// <value>The type of the range.</value>
        public RtspRangeType Type { get; private set; }

        /// <summary>
        /// Gets the start time of the RTSP stream.
        /// </summary>
        /// <value>The start time.</value>
        public string StartTime { get; private set; }

        /// <summary>
        /// Gets the stop time of the RTSP stream.
        /// </summary>
        /// <value>The stop time.</value>
        public string StopTime { get; private set; }

        /// <summary>
        /// StopTime defaults to empty, which leaves the range open-ended after the dash.
        /// </summary>
        internal RangeHeader(RtspRangeType type, string startTime, string stopTime = "")
         : base("Range")
        {
            Type = type;
            StartTime = startTime;
            StopTime = stopTime;
        }

        /// <summary>
        /// Creates a new <see cref="RangeHeader"/> with the copy of all the fields of this RangeHeader.
        /// </summary>
        /// <returns>The cloned RangeHeader.</returns>
        public RangeHeader Clone()
        {
            return new RangeHeader(Type, StartTime, StopTime);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            // Output is the range type, "=", start, "-", stop; for example start "0.000" with no
            // stop gives the type string followed by "=0.000-".
            var builder = new StringBuilder();
            builder.Append(Type.ToRtspString());
            builder.Append("=");
            builder.Append(StartTime);
            builder.Append("-");
            builder.Append(StopTime);

            return builder.ToString();
        }
    }

    /// <summary>
    /// Contains a list of streams and their respective parameters.
    /// </summary>
    public class RtpInfoHeader : BaseRtspHeader, ICloneable<RtpInfoHeader>
    {

        private List<RtpInfo> _rtpInfos;

        /// <summary>
        /// Gets a list of different (streaming) entities with different scale and run-time parameters.
        /// </summary>
        /// <value>The rtp infos.</value>
        public IEnumerable<RtpInfo> RtpInfos
        {
            get
            {
                lock (Sync)
                {
                    return _rtpInfos;
                }
            }
        }

        /// <summary>
        /// Keeps the given list as the backing store, so entries added through AddRtpInfo also
        /// appear in the caller's list.
        /// </summary>
        internal RtpInfoHeader(List<RtpInfo> rtpInfos)
         : base("RTP-Info")
        {
            _rtpInfos = rtpInfos;
        }

        /// <summary>
        /// Creates a new <see cref="RtpInfoHeader"/> with the copy of all the fields of this RtpInfoHeader.
        /// </summary>
        /// <returns>The cloned RtpInfoHeader.</returns>
        public RtpInfoHeader Clone()
        {
            // Copies the entries into a new list, but the RtpInfo objects themselves are shared
            // between original and clone.
            return new RtpInfoHeader(RtpInfos.ToList());
        }

        /// <summary>
        /// Adds an RtpInfo object to the list.
        /// </summary>
        /// <param name="info">An <see cref="RtpInfo"/> object.</param>
        public void AddRtpInfo(RtpInfo info)
        {
            // Sync guards every access to _rtpInfos so adds cannot overlap with GetValue
            // enumerating it.
            lock (Sync)
            {
                _rtpInfos.Add(info);
            }
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {

            // The strings are built under the lock, but the join runs after it is released because
            // it only touches the local list.
            var strings = new List<string>();

            lock (Sync)
            {
                foreach (var info in _rtpInfos)
                {
                    strings.Add(info.ToRtspString());
                }
            }

            // Entries are comma-separated in insertion order, for example
            // "url=a;seq=5,url=b;seq=7".
            return string.Join(",", strings);
        }
    }

    /// <summary>
    /// Contains a RTSP stream and its parameters that can be different from the original stream settings.
    /// </summary>
    public class RtpInfo : IRtspString
    {

        /// <summary>
        /// Each RtpInfo has its own lock object, separate from the Sync of the header that holds
        /// it.
        /// </summary>
        private object _sync;
        private List<RtpInfoParam> _parameters;

        /// <summary>
        /// Gets the RTSP stream url.
        /// </summary>
        /// <value>The stream URL.</value>
        public string StreamUrl { get; private set; }

        /// <summary>
        /// Gets the parameters of the stream, the scale parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public IEnumerable<RtpInfoParam> Parameters
        {
            get
            {
                lock (_sync)
                {
                    return _parameters;
                }
            }
        }

        /// <summary>
        /// Starts with an empty parameter list that AddRtpInfo fills in later.
        /// </summary>
        internal RtpInfo(string streamUrl)
          : this(streamUrl, new List<RtpInfoParam>())
        {
        }

        internal RtpInfo(string streamUrl, List<RtpInfoParam> parameters)
        {
            _sync = new object();

            StreamUrl = streamUrl;
            _parameters = parameters;
        }

        /// <summary>
        /// Despite its name, this appends a single parameter to this stream entry rather than a
        /// whole RtpInfo.
        /// </summary>
        internal void AddRtpInfo(RtpInfoParam infoParam)
        {
            lock (_sync)
            {
                _parameters.Add(infoParam);
            }
        }

        /// <summary>
        /// Returns the RTSP string of the RTP info object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public string ToRtspString()
        {
            var strings = new List<string>();

            // Parameters takes _sync again inside this block; Monitor locks are re-entrant on the
            // same thread, so this does not deadlock.
            lock (_sync)
            {
                foreach (var param in this.Parameters)
                {
                    strings.Add(param.ToRtspString());
                }

                // Parameters follow the url and are joined with ';', for example url "a" with seq
                // 5 and rtptime 100 gives "url=a;seq=5;rtptime=100".
                return string.Format("url={0};{1}", StreamUrl, string.Join(";", strings));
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

    /// <summary>
    /// Contains an RtpInfo parameter.
    /// </summary>
    public abstract class RtpInfoParam : IRtspString
    {

        /// <summary>
        /// Returns the RTSP string of the info param.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public abstract string ToRtspString();

        /// <summary>
        /// Explicit interface implementation that forwards to the abstract method, so callers
        /// through IRtspString reach the subclass override.
        /// </summary>
        string IRtspString.ToRtspString()
        {
            return ToRtspString();
        }
    }

    /// <summary>
    /// Contains rtptime parameter of an rtp-info header.
    /// </summary>
    public class RtpInfoRtpTimeParam : RtpInfoParam
    {

        /// <summary>
        /// Gets the rtp time.
        /// </summary>
        /// <value>The rtp time.</value>
        public int RtpTime { get; private set; }

        /// <summary>
        /// The unsigned 32-bit RTP time is stored in a signed int (a time above int range reads
        /// negative; cast it to uint) and printed unsigned in decimal by ToRtspString.
        /// </summary>
        internal RtpInfoRtpTimeParam(int rtpTime)
        {
            RtpTime = rtpTime;
        }

        /// <summary>
        /// Returns the RTSP string of the RTP info param.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public override string ToRtspString()
        {
            // For example, RtpTime 100 is written as "rtptime=100".
            var builder = new StringBuilder();

            builder.Append("rtptime=");
            builder.Append((uint)RtpTime);

            return builder.ToString();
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

    /// <summary>
    /// Contains seq parameter of rtp-info header.
    /// </summary>
    public class RtpInfoSeqParam : RtpInfoParam
    {

        /// <summary>
        /// Gets the sequence number.
        /// </summary>
        /// <value>The sequence number.</value>
        public int Seq { get; private set; }

        internal RtpInfoSeqParam(int seq)
        {
            Seq = seq;
        }

        /// <summary>
        /// Returns the RTSP string of the RTP info param.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public override string ToRtspString()
        {
            // For example, Seq 5 is written as "seq=5".
            var builder = new StringBuilder();

            builder.Append("seq=");
            builder.Append(Seq);

            return builder.ToString();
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

    /// <summary>
    /// Represents the request line of an RTSP request.
    /// </summary>
    public class RtspRequestLine : IRtspString, ICloneable<RtspRequestLine>
    {
        /// <summary>
        /// Gets the RTSP method.
        /// </summary>
        /// <value>The RTSP method.</value>
        public RtspMethod Method { get; private set; }

        /// <summary>
        /// Gets the location of the asset where the method should be applied.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; private set; }

        /// <summary>
        /// Gets the RTSP protocol version.
        /// </summary>
        /// <value>The RTSP protocol version.</value>
        public string Version { get; private set; }

        /// <summary>
        /// Initializes a new instance of an RtspRequestLine.
        /// </summary>
        /// <param name="method">The RTSP method.</param>
        /// <param name="location">The location of the asset where the method should be applied.</param>
        /// <param name="version">The RTSP protocol version.</param>
        public RtspRequestLine(RtspMethod method, string location, string version)
        {
            Method = method;
            Location = location;
            Version = version;
        }

        /// <summary>
        /// Creates a new <see cref="RtspRequestLine"/> with the copy of all the fields of this RtspRequestLine.
        /// </summary>
        /// <returns>The cloned RtspRequestLine.</returns>
        public RtspRequestLine Clone()
        {
            return new RtspRequestLine(Method, Location, Version);
        }

        /// <summary>
        /// Returns the string representation of the object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public override string ToString()
        {
            // Labelled form meant for diagnostics; ToRtspString produces the form that goes on the
            // wire.
            var builder = new StringBuilder();
            builder.Append("Method: ");
            builder.Append(Method);
            builder.Append(", Location: ");
            builder.Append(Location);
            builder.Append(", Version: ");
            builder.Append(Version);

            return builder.ToString();
        }

        /// <summary>
        /// Returns the RTSP string of this object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public string ToRtspString()
        {
            // Wire form is method, location and version separated by single spaces; Method is
            // written through its default ToString.
            var builder = new StringBuilder();
            builder.Append(Method);
            builder.Append(" ");
            builder.Append(Location);
            builder.Append(" ");
            builder.Append(Version);

            return builder.ToString();
        }
    }

    /// <summary>
    /// Represents the first line of an RTSP response.
    /// </summary>
    public class RtspResponseStatusLine : IRtspString
    {

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public RtspStatusCode Status { get; private set; }

        internal RtspResponseStatusLine(string version, RtspStatusCode status)
        {
            Version = version;
            Status = status;
        }

        /// <summary>
        /// Returns the RTSP string of this object.
        /// </summary>
        /// <returns>The RTSP string.</returns>
        public string ToRtspString()
        {

            // Status line is the version, one space, then the status code's own RTSP string.
            var builder = new StringBuilder();
            builder.Append(Version);
            builder.Append(" ");
            builder.Append(Status.ToRtspString());

            return builder.ToString();
        }
    }

    /// <summary>
    /// Contains the name of the server.
    /// </summary>
    public class ServerHeader : BaseRtspHeader, ICloneable<ServerHeader>
    {

        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; private set; }

        internal ServerHeader(string serverName)
          : base("Server")
        {
            ServerName = serverName;
        }
        /// <summary>
        /// Creates a new <see cref="ServerHeader"/> with the copy of all the fields of this ServerHeader.
        /// </summary>
        /// <returns>The cloned ServerHeader.</returns>
        public ServerHeader Clone()
        {
            return new ServerHeader(ServerName);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            return ServerName;
        }
    }

    /// <summary>
    /// Contains session information.
    /// </summary>
    public class SessionHeader : BaseRtspHeader, ICloneable<SessionHeader>
    {

        /// <summary>
        /// Gets the session ID.
        /// </summary>
        /// <value>The session ID.</value>
        public string Session { get; private set; }

        /// <summary>
        /// Gets the timeout of the session.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SessionHeader"/> has timeout.
        /// </summary>
        /// <value><c>true</c> if this instance has timeout; otherwise, <c>false</c>.</value>
        public bool HasTimeout { get; private set; }

        /// <summary>
        /// A call with only a session string binds here rather than to the overload with an
        /// optional timeout, so HasTimeout stays false.
        /// </summary>
        internal SessionHeader(string session)
         : base("Session")
        {
            Session = session;
            HasTimeout = false;
        }

        /// <summary>
        /// Any call that passes a timeout marks HasTimeout true, even when the timeout passed is
        /// zero.
        /// </summary>
        internal SessionHeader(string session, int timeout = 0)
          : base("Session")
        {
            Session = session;
            Timeout = timeout;
            HasTimeout = true;
        }
        /// <summary>
        /// Creates a new <see cref="SessionHeader"/> with the copy of all the fields of this SessionHeader.
        /// </summary>
        /// <returns>The cloned SessionHeader.</returns>
        public SessionHeader Clone()
        {
            // Picks the constructor that matches HasTimeout so the clone keeps the same timeout
            // flag.
            if (HasTimeout)
            {
                return new SessionHeader(Session, Timeout);
            }

            return new SessionHeader(Session);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            // Only the session ID is emitted; Timeout is not part of the string.
            return Session;
        }
    }

    /// <summary>
    /// Represents a generic destination transport parameter.
    /// </summary>
    public class DestinationTransportParam : TransportParam
    {

        /// <summary>
        /// Gets the destination.
        /// </summary>
        /// <value>The destination.</value>
        public string Destination { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="DestinationTransportParam"/>.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public DestinationTransportParam(string destination)
           : base(TransportParamType.Destination)
        {
            Destination = destination;
        }

        /// <summary>
        /// Gets the destination as string.
        /// </summary>
        /// <returns>The destination as string.</returns>
        protected override string GetValue()
        {
            return Destination;
        }
    }

    /// <summary>
    /// Represents a generic transport parameter.
    /// </summary>
    public class GenericTransportParam : TransportParam
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="GenericTransportParam"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        public GenericTransportParam(string type, string value)
          : base(type)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="GenericTransportParam"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        public GenericTransportParam(TransportParamType type, string value)
          : base(type)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value as string.
        /// </summary>
        /// <returns>The value as string.</returns>
        protected override string GetValue()
        {
            return Value;
        }
    }

    /// <summary>
    /// Represents an interleaved transport parameter.
    /// </summary>
    public class InterleavedTransportParam : TransportParam
    {
        /// <summary>
        /// Gets the first interleaved channel.
        /// </summary>
        /// <value>The first channel.</value>
        public int FirstChannel { get; private set; }

        /// <summary>
        /// Gets the last interleaved channel.
        /// </summary>
        /// <value>The last channel.</value>
        public int? LastChannel { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="InterleavedTransportParam"/>.
        /// </summary>
        /// <param name="data">The data retrieved from the RTSP response.</param>
        public InterleavedTransportParam(string data)
          : base(TransportParamType.Interleaved)
        {
            // data must not be null, because ParseData splits it without a null check.
            ParseData(data);
        }

        /// <summary>
        /// Gets the channels as string.
        /// </summary>
        /// <returns>The channels as string.</returns>
        protected override string GetValue()
        {
            // For example, channels 0 and 1 give "0-1", and channel 3 alone gives "3".
            if (LastChannel.HasValue)
            {
                var builder = new StringBuilder();
                builder.Append(FirstChannel);
                builder.Append("-");
                builder.Append(LastChannel);

                return builder.ToString();
            }
            else
            {
                return FirstChannel.ToString();
            }
        }

        private void ParseData(string data)
        {
            // Accepts "first" or "first-last"; any parts after the second are ignored.
            var values = data.Split('-');
            int channel = 0;

            // If the first part is not a number, FirstChannel stays at its default of 0.
            if (int.TryParse(values[0], out channel))
            {
                FirstChannel = channel;
            }

            // LastChannel stays null unless a second numeric part is present, which is what makes
            // GetValue print a single channel.
            if (values.Length > 1 && values[1] != null && int.TryParse(values[1], out channel))
            {
                LastChannel = channel;
            }
        }
    }

    /// <summary>
    /// Represents a generic port transport parameter.
    /// </summary>
    public class PortTransportParam : TransportParam
    {

        /// <summary>
        /// Gets the RTP port.
        /// </summary>
        /// <value>The RTP port.</value>
        public int RtpPort { get; private set; }

        /// <summary>
        /// Gets the RTCP port.
        /// </summary>
        /// <value>The RTCP port.</value>
        public int? RtcpPort { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="PortTransportParam"/>.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="rtpPort">The RTP port.</param>
        /// <param name="rtcpPort">The RTCP port.</param>
        public PortTransportParam(TransportParamType type, int rtpPort, int? rtcpPort = null)
           : base(type)
        {
            // A null RTCP port means GetValue prints only the RTP port.
            RtpPort = rtpPort;
            RtcpPort = rtcpPort;
        }

        /// <summary>
        /// Creates a new <see cref="PortTransportParam"/> with ClientPort type.
        /// </summary>
        /// <param name="rtpPort">The RTP port.</param>
        /// <param name="rtcpPort">The RTCP port.</param>
        /// <returns>The newly created <see cref="PortTransportParam"/>.</returns>
        public static PortTransportParam CreateClientPort(int rtpPort, int? rtcpPort = null)
        {
            return new PortTransportParam(TransportParamType.ClientPort, rtpPort, rtcpPort);
        }

        /// <summary>
        /// Creates a new <see cref="PortTransportParam"/> with ServerPort type.
        /// </summary>
        /// <param name="rtpPort">The RTP port.</param>
        /// <param name="rtcpPort">The RTCP port.</param>
        /// <returns>The newly created <see cref="PortTransportParam"/>.</returns>
        public static PortTransportParam CreateServerPort(int rtpPort, int? rtcpPort = null)
        {
            return new PortTransportParam(TransportParamType.ServerPort, rtpPort, rtcpPort);
        }

        /// <summary>
        /// Creates a new <see cref="PortTransportParam"/> with port type.
        /// </summary>
        /// <param name="rtpPort">The RTP port.</param>
        /// <param name="rtcpPort">The RTCP port.</param>
        /// <returns>The newly created <see cref="PortTransportParam"/>.</returns>
        public static PortTransportParam CreatePort(int rtpPort, int? rtcpPort = null)
        {
            return new PortTransportParam(TransportParamType.Port, rtpPort, rtcpPort);
        }

        /// <summary>
        /// Returns the channels as string.
        /// </summary>
        /// <returns>The channels as string.</returns>
        protected override string GetValue()
        {
            // For example, RtpPort 5000 and RtcpPort 5001 give "5000-5001"; with no RTCP port the
            // result is "5000".
            if (RtcpPort.HasValue)
            {
                var builder = new StringBuilder();
                builder.Append(RtpPort);
                builder.Append("-");
                builder.Append(RtcpPort);

                return builder.ToString();
            }
            else
            {
                return RtpPort.ToString();
            }
        }
    }

    /// <summary>
    /// Represents a generic ttl transport parameter.
    /// </summary>
    public class TtlTransportParam : TransportParam
    {
        /// <summary>
        /// Gets the ttl.
        /// </summary>
        /// <value>The ttl.</value>
        public int Ttl { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="TtlTransportParam"/>.
        /// </summary>
        /// <param name="ttl">The ttl.</param>
        public TtlTransportParam(int ttl)
          : base(TransportParamType.Ttl)
        {
            Ttl = ttl;
        }

        /// <summary>
        /// Gets the ttl as string.
        /// </summary>
        /// <returns>The ttl as string.</returns>
        protected override string GetValue()
        {
            return Ttl.ToString();
        }
    }

    /// <summary>
    /// Contains information about the client.
    /// </summary>
    public class UserAgentHeader : BaseRtspHeader, ICloneable<UserAgentHeader>
    {

        /// <summary>
        /// Gets user agent information.
        /// </summary>
        /// <value>The user agent.</value>
        public string UserAgent { get; private set; }

        internal UserAgentHeader(string userAgent)
         : base("User-Agent")
        {
            UserAgent = userAgent;
        }

        /// <summary>
        /// Creates a new <see cref="UserAgentHeader"/> with the copy of all the fields of this UserAgentHeader.
        /// </summary>
        /// <returns>The cloned UserAgentHeader.</returns>
        public UserAgentHeader Clone()
        {
            return new UserAgentHeader(UserAgent);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            return UserAgent;
        }
    }

    /// <summary>
    /// Contains RTSP version information.
    /// </summary>
    public class VersionHeader : BaseRtspHeader, ICloneable<VersionHeader>
    {
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the version as a string.
        /// </summary>
        /// <value>The version string.</value>
        public string VersionString
        {
            get
            {
                // For example, Version "1.0" gives "RTSP/1.0"; GetValue returns only the bare
                // Version.
                return string.Format("RTSP/{0}", Version);
            }
        }

        internal VersionHeader(string version)
          : base("Version")
        {
            Version = version;
        }

        /// <summary>
        /// Creates a new <see cref="VersionHeader"/> with the copy of all the fields of this VersionHeader.
        /// </summary>
        /// <returns>The cloned VersionHeader.</returns>
        public VersionHeader Clone()
        {
            return new VersionHeader(Version);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string GetValue()
        {
            return Version;
        }
    }
}
