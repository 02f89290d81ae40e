using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The kinds of answer a dial plan gives.
    /// </summary>
    public enum RoutingResultType
    {
        /// <summary>Call a destination (<see cref="Destination"/>).</summary>
        Destination,
        /// <summary>Redirect the caller (<see cref="RedirectDestination"/>).</summary>
        Redirect,
        /// <summary>Refuse the call (<see cref="RejectDestination"/>).</summary>
        Reject,
    }

    /// <summary>
    /// The outcome of routing a call.
    /// </summary>
    public enum RoutingResultStatus
    {
        /// <summary>An extension was found: the session starts.</summary>
        Connect,
        /// <summary>The dialed extension does not exist.</summary>
        ExtensionNotFound,
        /// <summary>The extension was tried and could not take the call, and the dial plan has no other.</summary>
        ExtensionNotAvailable,
        /// <summary>The dial plan redirects the caller.</summary>
        Redirection,
        /// <summary>The dial plan refuses the call.</summary>
        Reject,
    }

    /// <summary>
    /// Why a call is routed: a new call, or a re-route after the last destination failed.
    /// </summary>
    public enum RoutingState
    {
        /// <summary>A new call.</summary>
        Calling,
        /// <summary>The last destination was busy.</summary>
        Busy,
        /// <summary>The last destination did not answer within the ring time.</summary>
        NoAnswer,
        /// <summary>The last destination was not found.</summary>
        NotFound,
        /// <summary>The last destination failed otherwise.</summary>
        Error,
    }

    /// <summary>
    /// A destination of a call: an extension by its ID, with the dialed info the callee sees.
    /// </summary>
    public class Destination : IDialplanResult
    {
        /// <summary>Creates an empty destination.</summary>
        public Destination()
        {
            AdditionalParameters = new Dictionary<string, string>();
        }

        /// <summary>Creates the destination of an extension.</summary>
        public Destination(string extensionID)
            : this()
        {
            ExtensionID = extensionID;
        }

        /// <summary>Creates the destination of what was dialed.</summary>
        public Destination(DialInfo dialInfo)
            : this(dialInfo?.Dialed)
        {
            DialInfo = dialInfo;
        }

        /// <summary>The ID of the extension called.</summary>
        public string ExtensionID { get; set; }

        /// <summary>What the callee is told was dialed (null: what the caller dialed).</summary>
        public DialInfo DialInfo { get; set; }

        /// <summary>The ring time in seconds (0: the call manager's default).</summary>
        public int RingTime { get; set; }

        /// <summary>Values the dial plan hands on to the called extension.</summary>
        public Dictionary<string, string> AdditionalParameters { get; set; }

        /// <summary>Always <see cref="RoutingResultType.Destination"/>.</summary>
        public RoutingResultType Type => RoutingResultType.Destination;

        /// <summary>Two destinations are equal when they name the same extension.</summary>
        public override bool Equals(object obj)
        {
            return obj is Destination other && string.Equals(ExtensionID, other.ExtensionID, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return ExtensionID == null ? 0 : ExtensionID.ToLowerInvariant().GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return ExtensionID;
        }
    }

    /// <summary>
    /// A dial plan's answer that refuses the call.
    /// </summary>
    public class RejectDestination : IDialplanResult
    {
        /// <summary>Creates the refusal; a status code of 0 keeps the error of the last attempt, or Busy Here.</summary>
        public RejectDestination(int statusCode = 0, string reasonPhrase = null)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>The status code of the answer.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase of the answer.</summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>Always <see cref="RoutingResultType.Reject"/>.</summary>
        public RoutingResultType Type => RoutingResultType.Reject;
    }

    /// <summary>
    /// The error a call that could not be connected is answered with.
    /// </summary>
    public partial class RoutingErrorResponse
    {
        /// <summary>Creates the error of a status code.</summary>
        public RoutingErrorResponse(int statusCode, string reasonPhrase = null)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>Creates the error of a response code.</summary>
        public RoutingErrorResponse(ResponseCodes code)
            : this((int)code)
        {
        }

        /// <summary>The status code.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase (null: the standard one).</summary>
        public string ReasonPhrase { get; private set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return StatusCode + " " + ReasonPhrase;
        }
    }

    /// <summary>
    /// The destinations tried for each call, by the caller's Call-ID.
    /// </summary>
    public class RoutingHistory
    {
        private readonly Dictionary<string, List<Destination>> _history = new Dictionary<string, List<Destination>>();

        /// <summary>Adds a destination tried for the call.</summary>
        public void Add(string callID, Destination destination)
        {
            if (callID == null || destination == null)
                return;

            lock (_history)
            {
                if (!_history.TryGetValue(callID, out var list))
                    _history[callID] = list = new List<Destination>();
                list.Add(destination);
            }
        }

        /// <summary>The destinations tried for the call, in order (empty when none).</summary>
        public List<Destination> GetRoutingHistory(string callID)
        {
            lock (_history)
            {
                return callID != null && _history.TryGetValue(callID, out var list) ? new List<Destination>(list) : new List<Destination>();
            }
        }
    }

    /// <summary>
    /// What the router looks extensions up in, and where it writes the destinations tried.
    /// </summary>
    public interface IRoutingContainer
    {
        /// <summary>The extension of the ID, or null.</summary>
        IExtensionBase GetExtension(string extensionID);

        /// <summary>The destinations tried per call.</summary>
        RoutingHistory RoutingHistory { get; }
    }

    /// <summary>
    /// The state of routing a call: who calls, what was dialed, what was tried and how it failed.
    /// </summary>
    public partial class RouteParams
    {
        /// <summary>Creates the parameters of a new call.</summary>
        public RouteParams()
        {
            PreExistingRouteSet = new List<Destination>();
            RouteState = RoutingState.Calling;
        }

        /// <summary>The Call-ID of the caller's leg.</summary>
        public string CallID { get; set; }

        /// <summary>The caller's extension.</summary>
        public IExtensionBase SourceExtension { get; set; }

        /// <summary>What the caller dialed first.</summary>
        public DialInfo SourceInitialDialInfo { get; set; }

        /// <summary>What is to be called now.</summary>
        public Destination Dialed { get; set; }

        /// <summary>The dialed info of what is called now.</summary>
        public DialInfo DialInfo => Dialed?.DialInfo ?? SourceInitialDialInfo;

        /// <summary>Why the call is routed.</summary>
        public RoutingState RouteState { get; set; }

        /// <summary>The error of the last attempt, the caller's answer when nothing else is found.</summary>
        public RoutingErrorResponse Error { get; set; }

        /// <summary>The destination tried last.</summary>
        public Destination PrevDialedDestination { get; set; }

        /// <summary>The destinations already tried.</summary>
        public List<Destination> PreExistingRouteSet { get; private set; }

        /// <summary>The IDs the session is created with.</summary>
        public SessionIds SessionIds { get; set; }

        /// <summary>True for a call that came in to the PBX (answered with an error when not connected).</summary>
        public bool IsIncomingCall { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Caller: " + SourceExtension?.ExtensionID);
            sb.Append("; Dialed: " + Dialed);
            sb.Append("; State: " + RouteState);
            if (Error != null)
                sb.Append("; Error: " + Error);
            if (PreExistingRouteSet.Count > 0)
                sb.Append("; Tried: " + string.Join(",", PreExistingRouteSet));
            return sb.ToString();
        }
    }

    /// <summary>
    /// What a dial plan is shown of a call being routed.
    /// </summary>
    public class RouteInfo
    {
        /// <summary>Creates the view of the parameters (with another destination to be called, when one is given).</summary>
        public RouteInfo(RouteParams routeParams, Destination dialed = null)
        {
            CallID = routeParams.CallID;
            CallerExtension = routeParams.SourceExtension;
            Dialed = dialed ?? routeParams.Dialed;
            DialInfo = routeParams.DialInfo;
            RouteState = routeParams.RouteState;
            Error = routeParams.Error;
            PrevDialedDestination = routeParams.PrevDialedDestination;
            PreExistingRouteSet = routeParams.PreExistingRouteSet.AsReadOnly();
        }

        /// <summary>The Call-ID of the caller's leg.</summary>
        public string CallID { get; private set; }

        /// <summary>The caller's extension.</summary>
        public IExtensionBase CallerExtension { get; private set; }

        /// <summary>What is to be called.</summary>
        public Destination Dialed { get; private set; }

        /// <summary>The dialed info.</summary>
        public DialInfo DialInfo { get; private set; }

        /// <summary>Why the call is routed.</summary>
        public RoutingState RouteState { get; private set; }

        /// <summary>The error of the last attempt.</summary>
        public RoutingErrorResponse Error { get; private set; }

        /// <summary>The destination tried last.</summary>
        public Destination PrevDialedDestination { get; private set; }

        /// <summary>The destinations already tried.</summary>
        public IReadOnlyList<Destination> PreExistingRouteSet { get; private set; }
    }

    /// <summary>
    /// The outcome of routing: the status and, for a connect, the extension and how to call it.
    /// </summary>
    public class RoutingResult
    {
        /// <summary>Creates the result.</summary>
        public RoutingResult(RoutingResultStatus status, IDialplanResult dialplanResult = null)
        {
            Status = status;
            DialplanResult = dialplanResult;
        }

        /// <summary>The outcome.</summary>
        public RoutingResultStatus Status { get; private set; }

        /// <summary>What the dial plan answered.</summary>
        public IDialplanResult DialplanResult { get; private set; }

        /// <summary>The destination connected to.</summary>
        public Destination DialplanDestination => DialplanResult as Destination;

        /// <summary>The extension connected to.</summary>
        public IExtensionBase DestinationExtension { get; internal set; }

        /// <summary>The dialed info the callee gets.</summary>
        public DialInfo CalleeDialInfo { get; internal set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Status + (DestinationExtension != null ? " " + DestinationExtension.ExtensionID : "");
        }
    }

    /// <summary>
    /// Finds the extension a call goes to: asks the dial plan, looks the destination up and asks
    /// the extension status checker (when set) whether it can take the call, and while a
    /// destination is not found or busy asks the dial plan again with the failure, until it
    /// connects, redirects, refuses or has nothing more.
    /// </summary>
    public class CallRouter
    {
        /// <summary>The most destinations tried for one routing.</summary>
        public const int MaxAttempts = 10;

        private readonly int _ringTime;
        private readonly IRoutingContainer _routingContainer;
        private readonly IDialplanProvider _dialplanProvider;

        /// <summary>Creates the router; the ring time is the default of the destinations.</summary>
        public CallRouter(int ringTime, IRoutingContainer routingContainer, IDialplanProvider dialplanProvider)
        {
            _ringTime = ringTime;
            _routingContainer = routingContainer;
            _dialplanProvider = dialplanProvider;
        }

        /// <summary>Asked before a found extension is called (null: every extension is available).</summary>
        public IExtensionStatusChecker ExtensionStatusChecker { get; set; }

        /// <summary>The parameters of the last attempt (with its state and error).</summary>
        public RouteParams LastRouteParams { get; private set; }

        /// <summary>Routes through the dial plan.</summary>
        public RoutingResult Route(RouteParams routeParams)
        {
            LastRouteParams = routeParams;
            for (int attempt = 0; attempt < MaxAttempts; attempt++)
            {
                var dialplanResult = _dialplanProvider.GetDestination(new RouteInfo(routeParams));
                if (dialplanResult == null)
                    break;

                switch (dialplanResult.Type)
                {
                    case RoutingResultType.Redirect:
                        return new RoutingResult(RoutingResultStatus.Redirection, dialplanResult);
                    case RoutingResultType.Reject:
                        return new RoutingResult(RoutingResultStatus.Reject, dialplanResult);
                }

                var destination = (Destination)dialplanResult;
                var result = Connect(routeParams, destination);
                if (result != null)
                    return result;

                routeParams.PrevDialedDestination = destination;
                routeParams.PreExistingRouteSet.Add(destination);
            }

            return NotConnected(routeParams);
        }

        /// <summary>Routes to the destination without the dial plan.</summary>
        public RoutingResult RouteWithoutDialplan(RouteParams routeParams, Destination destination)
        {
            LastRouteParams = routeParams;
            routeParams.Dialed = destination;
            return Connect(routeParams, destination) ?? new RoutingResult(routeParams.RouteState == RoutingState.Busy
                ? RoutingResultStatus.ExtensionNotAvailable : RoutingResultStatus.ExtensionNotFound, destination);
        }

        /// <summary>The result of calling the destination, or null with the failure (not found, busy) in the parameters.</summary>
        private RoutingResult Connect(RouteParams routeParams, Destination destination)
        {
            _routingContainer.RoutingHistory.Add(routeParams.CallID, destination);
            var extension = destination.ExtensionID == null ? null : _routingContainer.GetExtension(destination.ExtensionID);
            var status = extension == null ? ExtensionStatus.NotFound
                : ExtensionStatusChecker?.CheckStatus(new RouteInfo(routeParams, destination))?.Status ?? ExtensionStatus.Available;
            if (status != ExtensionStatus.Available)
            {
                // A busy extension fails as one that answered Busy Here does.
                bool busy = status == ExtensionStatus.Busy;
                routeParams.RouteState = busy ? RoutingState.Busy : RoutingState.NotFound;
                routeParams.Error = new RoutingErrorResponse(busy ? ResponseCodes.BusyHere : ResponseCodes.NotFound);
                return null;
            }

            if (destination.RingTime <= 0)
                destination.RingTime = _ringTime;

            return new RoutingResult(RoutingResultStatus.Connect, destination)
            {
                DestinationExtension = extension,
                CalleeDialInfo = destination.DialInfo ?? routeParams.DialInfo,
            };
        }

        private static RoutingResult NotConnected(RouteParams routeParams)
        {
            // Only a destination that was never found is "not found"; one that was found and
            // failed (busy, no answer, error) is "not available".
            var status = routeParams.RouteState == RoutingState.Calling || routeParams.RouteState == RoutingState.NotFound
                ? RoutingResultStatus.ExtensionNotFound
                : RoutingResultStatus.ExtensionNotAvailable;
            return new RoutingResult(status);
        }
    }

    /// <summary>
    /// The dial plan used when none is set: a new call goes to the extension of the dialed number;
    /// a call whose destination failed is not re-routed.
    /// </summary>
    public class DefaultDialplanProvider : IDialplanProvider
    {
        /// <summary>The name of the dial plan.</summary>
        public string Name => "Default dial plan";

        /// <summary>The dialed destination of a new call, otherwise null.</summary>
        public IDialplanResult GetDestination(RouteInfo routeInfo)
        {
            if (routeInfo.RouteState != RoutingState.Calling || routeInfo.Dialed == null)
                return null;
            return routeInfo.Dialed;
        }

        /// <summary>The default session mode.</summary>
        public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
        {
            return defaultSessionMode;
        }
    }
}
