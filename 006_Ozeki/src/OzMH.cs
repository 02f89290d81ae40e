using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// A device that the message handlers (OzMH_*) can answer through: its help text and its
    /// output to the message engine.
    /// </summary>
    public interface IOzMH
    {
        /// <summary>The help text of the device's chat commands.</summary>
        string GetHelpMsg();

        /// <summary>Sends a text to the message engine.</summary>
        void Out_ToEngine(string text);
    }

    /// <summary>
    /// A device whose "help" message OzMH_Help answers.
    /// </summary>
    public interface IOzMH_Help : IOzMH
    {
    }

    /// <summary>
    /// A device that OzMH_SwitchController switches on and off.
    /// </summary>
    public interface IOzMH_SwitchController
    {
        /// <summary>Switches the output on (true) or off (false).</summary>
        void SendSwitchOnOff(bool state, OzMessage msg);
    }

    /// <summary>
    /// A device whose PWM value OzMH_SwitchControllerWithPWM sets.
    /// </summary>
    public interface IOzMH_SwitchControllerWithPWM
    {
        /// <summary>Sets the PWM value (0-255).</summary>
        void SendPwmChange(double pwm);
    }

    /// <summary>
    /// A sensor that OzMH_AnalogSensor asks for a reading.
    /// </summary>
    public interface IOzMH_AnalogSensor
    {
        /// <summary>Requests one reading for the message.</summary>
        void RequestReading(OzMessage msg);
    }

    /// <summary>
    /// An RGB sensor whose thresholds OzMH_RGB_Sensor compares readings with.
    /// </summary>
    public interface IOzMH_RGB_Sensor
    {
        /// <summary>The change per channel that counts as significant (0 = off).</summary>
        OzRgbData GetSignificantChangeThreshold();

        /// <summary>The upper limit per channel (0 = off).</summary>
        OzRgbData GetAboveLimit();

        /// <summary>The lower limit per channel (0 = off).</summary>
        OzRgbData GetBelowLimit();
    }

    /// <summary>
    /// Answers the "help" chat message with the device's help text.
    /// </summary>
    public static class OzMH_Help
    {
        /// <summary>
        /// "help" (any case) sends the help text to the engine and returns Processed; anything
        /// else returns Continue.
        /// </summary>
        public static OzProcResult In(IOzMH device, string text, OzMessage msg)
        {
            if (string.Equals((text ?? "").Trim(), "help", StringComparison.OrdinalIgnoreCase))
            {
                device.Out_ToEngine(device.GetHelpMsg());
                return OzProcResult.Processed;
            }
            return OzProcResult.Continue;
        }
    }

    /// <summary>
    /// Takes the system messages meant for the device layer itself. No such message is defined for
    /// these devices, so every text goes on to the device's own handlers.
    /// </summary>
    public static class OzMH_SystemMessages
    {
        /// <summary>
        /// Returns Continue: the text is left to the next handler.
        /// </summary>
        public static OzProcResult In(IOzMH device, string text, OzMessage msg)
        {
            return OzProcResult.Continue;
        }
    }

    /// <summary>
    /// On/off chat commands of switch-like devices.
    /// </summary>
    public static class OzMH_SwitchController
    {
        /// <summary>
        /// Texts that mean "on" (matched case-insensitively).
        /// </summary>
        public static readonly string[] OnPatterns = new string[] { @"^\s*on\s*$", @"^\s*(turn|switch)\s+on\s*$", @"^\s*start\s*$" };

        /// <summary>
        /// Texts that mean "off" (matched case-insensitively).
        /// </summary>
        public static readonly string[] OffPatterns = new string[] { @"^\s*off\s*$", @"^\s*(turn|switch)\s+off\s*$", @"^\s*stop\s*$" };

        /// <summary>
        /// Switches the device on or off for a matching text and returns Processed; otherwise
        /// Continue.
        /// </summary>
        public static OzProcResult In(IOzMH_SwitchController device, string text, OzMessage msg)
        {
            if (Matches(text, OnPatterns))
            {
                device.SendSwitchOnOff(true, msg);
                return OzProcResult.Processed;
            }
            if (Matches(text, OffPatterns))
            {
                device.SendSwitchOnOff(false, msg);
                return OzProcResult.Processed;
            }
            return OzProcResult.Continue;
        }

        /// <summary>
        /// The help lines of the on/off commands.
        /// </summary>
        public static string GetHelp()
        {
            return "<B>on</B> - Switch on<BR>\n<B>off</B> - Switch off<BR>\n";
        }

        internal static bool Matches(string text, string[] patterns)
        {
            foreach (var p in patterns)
            {
                if (Regex.IsMatch(text ?? "", p, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// PWM chat commands: an absolute value (0-255) or a percentage ("50%").
    /// </summary>
    public static class OzMH_SwitchControllerWithPWM
    {
        /// <summary>
        /// A number sets the PWM value, a number with "%" sets it as a percentage of 255; both
        /// return Processed. Anything else returns Continue.
        /// </summary>
        public static OzProcResult In(IOzMH_SwitchControllerWithPWM device, string text)
        {
            var t = (text ?? "").Trim();
            bool percent = t.EndsWith("%");
            if (percent)
            {
                t = t.Substring(0, t.Length - 1).Trim();
            }
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return OzProcResult.Continue;
            }
            device.SendPwmChange(percent ? value * 255 / 100 : value);
            return OzProcResult.Processed;
        }

        /// <summary>
        /// The help lines of the PWM commands.
        /// </summary>
        public static string GetHelp()
        {
            return "<B>0-255</B> - PWM value<BR>\n<B>0-100%</B> - PWM value in percent<BR>\n";
        }
    }

    /// <summary>
    /// The "read" chat command of sensors.
    /// </summary>
    public static class OzMH_AnalogSensor
    {
        /// <summary>
        /// "read" (any case) requests a reading and returns Processed; anything else Continue.
        /// The sender is registered for the one-time "read" answer when the device has the
        /// subscribers power.
        /// </summary>
        public static OzProcResult In(IOzMH_AnalogSensor device, string text, OzMessage msg)
        {
            if (string.Equals((text ?? "").Trim(), "read", StringComparison.OrdinalIgnoreCase))
            {
                if (device is OzC c && c.PowerHost.HasPower<OzPowerSubscribers>())
                {
                    c.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ProcessOneTimeSubscribeInput(new OzMessageDeliveryTask(msg), "read");
                }
                device.RequestReading(msg);
                return OzProcResult.Processed;
            }
            return OzProcResult.Continue;
        }

        /// <summary>
        /// The help line of the "read" command.
        /// </summary>
        public static string GetHelp()
        {
            return "<B>read</B> - Read the current value<BR>\r\n";
        }
    }

    /// <summary>
    /// Compares RGB readings with the sensor's thresholds. A channel whose threshold is 0 is off.
    /// </summary>
    public static class OzMH_RGB_Sensor
    {
        /// <summary>
        /// True when a channel changed by at least its threshold since the previous reading.
        /// </summary>
        public static bool IsSignificantChange(IOzMH_RGB_Sensor sensor, OzRgbData value, OzRgbData previous)
        {
            var th = sensor.GetSignificantChangeThreshold();
            return Changed(value.Red, previous.Red, th.Red) || Changed(value.Green, previous.Green, th.Green) || Changed(value.Blue, previous.Blue, th.Blue);
        }

        /// <summary>
        /// True when a channel went above its limit with this reading.
        /// </summary>
        public static bool IsAbove(IOzMH_RGB_Sensor sensor, OzRgbData value, OzRgbData previous)
        {
            var l = sensor.GetAboveLimit();
            return WentAbove(value.Red, previous.Red, l.Red) || WentAbove(value.Green, previous.Green, l.Green) || WentAbove(value.Blue, previous.Blue, l.Blue);
        }

        /// <summary>
        /// True when a channel went below its limit with this reading.
        /// </summary>
        public static bool IsBelow(IOzMH_RGB_Sensor sensor, OzRgbData value, OzRgbData previous)
        {
            var l = sensor.GetBelowLimit();
            return WentBelow(value.Red, previous.Red, l.Red) || WentBelow(value.Green, previous.Green, l.Green) || WentBelow(value.Blue, previous.Blue, l.Blue);
        }

        private static bool Changed(double value, double previous, double threshold)
        {
            return threshold > 0 && Math.Abs(value - previous) >= threshold;
        }

        private static bool WentAbove(double value, double previous, double limit)
        {
            return limit > 0 && value > limit && previous <= limit;
        }

        private static bool WentBelow(double value, double previous, double limit)
        {
            return limit > 0 && value < limit && previous >= limit;
        }
    }

    /// <summary>
    /// Sends a button's state changes to the message engine as "on"/"off", either at once or
    /// through a sliding window: the last state is sent once no other change came for the window.
    /// </summary>
    public class OzMH_ButtonController : IDisposable
    {
        private readonly OzButtonController _device;
        private readonly object _sync = new object();
        private Timer _timer;
        private bool _pendingState;

        /// <summary>
        /// Creates the handler of that button.
        /// </summary>
        public OzMH_ButtonController(OzButtonController device)
        {
            _device = device;
        }

        /// <summary>
        /// Sends the state, or (with the sliding window) restarts the window with it.
        /// </summary>
        public void Out(bool state, bool useSlidingWindow, int windowSizeSeconds)
        {
            if (!useSlidingWindow || windowSizeSeconds <= 0)
            {
                Send(state);
                return;
            }
            lock (_sync)
            {
                _pendingState = state;
                if (_timer == null)
                {
                    _timer = new Timer(_ => { bool s; lock (_sync) { s = _pendingState; } Send(s); });
                }
                _timer.Change(TimeSpan.FromSeconds(windowSizeSeconds), Timeout.InfiniteTimeSpan);
            }
        }

        private void Send(bool state)
        {
            _device.Out_ToEngine(state ? "on" : "off");
        }

        /// <summary>
        /// Stops the window; a pending state is dropped.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
