// Stands in for the host program's small helpers the serial device drivers use: invariant number
// text, null-safe event raising, rotation and sensor-reading values, and the one-time subscription
// power ("read" requests answered by the next reading).

using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// The trace levels of the hardware layer.
    /// </summary>
    public enum OzeTraceLevelHW
    {
        /// <summary>Verbose output.</summary>
        Verbose = 0,
        /// <summary>An error.</summary>
        Error = 1,
    }

    public static partial class OzLogger
    {
        /// <summary>
        /// Logs a line at a hardware trace level (Verbose as Trace, Error as Error).
        /// </summary>
        public static void Log(OzLogSource source, OzeTraceLevelHW level, string message)
        {
            Log(source, level == OzeTraceLevelHW.Error ? LogLevel.Error : LogLevel.Trace, message);
        }
    }

    /// <summary>
    /// String helpers of the host.
    /// </summary>
    public static partial class OzCommonStrings
    {
        /// <summary>Reads a number in invariant culture; a comma before the fraction counts as a dot ("12,5").</summary>
        public static bool TryToDoubleInvariant(this string text, out double value)
        {
            return double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Reads a number as <see cref="TryToDoubleInvariant"/> does (throws when it is not one).</summary>
        public static double ToDoubleInvariant(this string text)
        {
            return double.Parse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>A number as invariant text, e.g. "12.5".</summary>
        public static string FromDoubleInvariant(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>1 for true, 0 for false.</summary>
        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }
    }

    /// <summary>
    /// Null-safe event raising: a handler's exception goes to the error callback (or is dropped),
    /// and the other handlers still run.
    /// </summary>
    public static partial class OzEventArgsExtension
    {
        /// <summary>Raises the event; handler exceptions go to onError.</summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args, Action<Exception> onError)
        {
            if (handler == null)
            {
                return;
            }
            foreach (EventHandler<T> h in handler.GetInvocationList())
            {
                try
                {
                    h(sender, args);
                }
                catch (Exception ex)
                {
                    onError?.Invoke(ex);
                }
            }
        }

        /// <summary>Raises the event; handler exceptions are dropped.</summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            Raise(handler, sender, args, null);
        }

        /// <summary>Raises the event with empty arguments.</summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            Raise(handler, sender, EventArgs.Empty);
        }

        /// <summary>Raises the event; handler exceptions are dropped.</summary>
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler == null)
            {
                return;
            }
            foreach (EventHandler h in handler.GetInvocationList())
            {
                try
                {
                    h(sender, args);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// An angle in degrees. A reference type, so a missing angle can be null.
    /// </summary>
    public partial class OzRotation
    {
        /// <summary>The angle in degrees.</summary>
        public double Value { get; set; }

        /// <summary>An angle of the given degrees.</summary>
        public static OzRotation Degrees(double degrees)
        {
            return new OzRotation { Value = degrees };
        }

        /// <summary>The degrees in invariant culture.</summary>
        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Carries one sensor reading.
    /// </summary>
    public partial class OzSensorValueChangedArgs : EventArgs
    {
        /// <summary>The reading.</summary>
        public double Value { get; private set; }

        /// <summary>Creates the arguments for one reading.</summary>
        public OzSensorValueChangedArgs(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The one-time subscription power: a requester asks once (e.g. "read") and gets the next answer.
    /// </summary>
    public partial class OzPowerSubscribers : OzPower
    {
        /// <summary>The pending one-time requests.</summary>
        public OzSubscriptionManager SubscriptionManager { get; private set; }

        /// <summary>Creates the power.</summary>
        public OzPowerSubscribers()
        {
            SubscriptionManager = new OzSubscriptionManager(this);
        }
    }

    /// <summary>
    /// Keeps who asked for a one-time answer, per keyword, and sends them the answer.
    /// </summary>
    public partial class OzSubscriptionManager
    {
        private readonly OzPowerSubscribers _power;
        private readonly Dictionary<string, List<string>> _pending = new Dictionary<string, List<string>>();

        /// <summary>Creates the manager of a power.</summary>
        public OzSubscriptionManager(OzPowerSubscribers power)
        {
            _power = power;
        }

        /// <summary>Records that the message's sender waits for one answer to the keyword.</summary>
        public void ProcessOneTimeSubscribeInput(OzMessageDeliveryTask task, string keyword)
        {
            lock (_pending)
            {
                if (!_pending.TryGetValue(keyword, out var list))
                {
                    _pending[keyword] = list = new List<string>();
                }
                list.Add(task.Message.FromConnection);
            }
        }

        /// <summary>
        /// Sends the answer to everyone waiting for the keyword; false when no one was waiting.
        /// </summary>
        public bool ReturnResponseToOneTimeRequest(string keyword, string response)
        {
            List<string> list;
            lock (_pending)
            {
                if (!_pending.TryGetValue(keyword, out list))
                {
                    return false;
                }
                _pending.Remove(keyword);
            }
            foreach (var requester in list)
            {
                _power.Owner?.Msg.Out(new OzMessage { Text = response, ToConnection = requester });
            }
            return true;
        }
    }
}
