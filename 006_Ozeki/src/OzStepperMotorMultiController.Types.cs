using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki {
    /// <summary>
    /// Configurages how Ozeki connects with the Stepper Motor Controller.
    /// </summary>
    [OzA_NiceTypeName("Stepper motor multi controller")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Stepper motor multi controller device.")]
    [OzA_Icon("StepperMotorMultiControllerTypeIcon.svg")]
    public class OzStepperMotorMultiControllerConfig : OzConf_DeviceSerial {

        /// <summary>
        /// This is the Arduino MEGA wiring for the Stepper Motor Controller's RAMPS_v14 preset.
        /// </summary>
        public const string WiringArdMegaRamps = "OzStepperMotorMultiController.png";
        /// <summary>
        /// This is the arduino MEGA wiring with A4988 drivers for the Stepper Motor Controller's RAMPS_v14 preset.
        /// </summary>
        public const string ArdMegaRampsA4988Driver = "OzStepperMotorMultiController2.png";

        /// <summary>
        /// Pin preset to use.
        /// </summary>
        [OzA_Form("pinPreset", Type = typeof(OzGPC_ComboBox_Enum<PinPreset>), Label = "Pin preset",
            TabPage = "General", GroupBox = "Device settings",
            Popup = "You can use two types of pin presets, you can control motors with.<br/><br/>RAMPS_v14:<br/>You have " +
                           "four motors.<br/>X step pin: A0<br/>X direction pin: A1<br/>X enable pin: 38<br/>Y step pin: A6" +
                           "<br/>Y direction pin: A7<br/>Y enable pin: A2<br/>Z step pin: 46<br/>Z direction pin: 48<br/>Z " +
                           "enable pin: 62<br/>A step pin: 26<br/>A direction pin: 28<br/>A enable pin: 24<br/><br/>LASERCUTTER:<br/>You " +
                           "have two motors, where X's direction is flipped.<br/>X step pin: 12<br/>X direction pin: 6<br/>X " +
                           "enable pin: 8<br/>Y step pin: 11<br/>Y direction pin: 5<br/>Y enable pin: 7<br/>")]
        public PinPreset PinPreset {
            get; set;
        }

        /// <summary>
        /// Add end stops to direction.
        /// </summary>
        [OzA_Form("endStops", Type = typeof(OzGPC_CheckBox)
            , Label = "Add end stops", TabPage = "General", GroupBox = "Device settings", Popup = @"You can use the motors with endstops, which if pushed it stops the motor. If you use RAMPS_v14 you need 3, on pins X: 2, Y: 15 and Z: 18. If you use the lasercutter preset, you need 2, on pins X: 3 and Y: 2.")]
        public bool AddEndStops { get; set; }

        /// <summary>
        /// Creates a bew Stepper Motor Multi Controller config.
        /// </summary>
        public OzStepperMotorMultiControllerConfig() {
            PinPreset = PinPreset.RAMPS_v14;
            AddEndStops = false;
        }
    }

    /// <summary>
    /// Stepper Motor Controller emulator.
    /// </summary>
    public class OzStepperMotorMultiControllerEmulator : DeviceEmulator {
        /// <summary>
        /// When a message is received from Ozeki.
        /// </summary>
        /// <param name="pdu">The received message.</param>
        public override void OnPDUReceived(OzPDULineProtocol pdu) {
            // For commands not listed in the switch, resp stays null and nothing is sent back.
            OzPDULineProtocol resp = null;
            var pduRespFound = false;

            // build the response for the recognized command
            switch (pdu.Command) {
                case "go":
                    resp = OzPDULineProtocol.CreatePDU("go_resp");

                    // The reply echoes only the axis keys present in the request, always in x, y,
                    // z, a, b, c order. For example, a go with y=200 and x=-50 produces a reply
                    // with x=-50 then y=200. Other request keys are not echoed here.
                    var axes = new string[] { "x", "y", "z", "a", "b", "c" };

                    for (int i = 0; i < axes.Length; i++) {
                        var parameter = axes[i];

                        // if message contained steps, respond in kind
                        if (pdu.Parameters.ContainsKey(parameter)) {
                            resp.Parameters.Add(parameter, pdu.Parameters[parameter]);
                        }
                    }
                    break;
                case "goinf":
                    resp = OzPDULineProtocol.CreatePDU("goinf_resp");
                    break;
                case "watchendstop":
                    resp = OzPDULineProtocol.CreatePDU("watchendstop_resp");
                    break;
                case "enable":
                    resp = OzPDULineProtocol.CreatePDU("enable_resp");

                    // axes is declared in the go section. All switch sections share one scope, so
                    // later sections reassign it instead of declaring it again.
                    axes = new string[] { "x", "y", "z", "a", "b", "c" };

                    for (int i = 0; i < axes.Length; i++) {
                        var parameter = axes[i];

                        // if message contained the axis, respond in kind
                        if (pdu.Parameters.ContainsKey(parameter)) {
                            resp.Parameters.Add(parameter, pdu.Parameters[parameter]);
                        }
                    }
                    break;
                case "disable":
                    resp = OzPDULineProtocol.CreatePDU("disable_resp");
                    axes = new string[] { "x", "y", "z", "a", "b", "c" };

                    for (int i = 0; i < axes.Length; i++) {
                        var parameter = axes[i];

                        // if message contained the axis, respond in kind
                        if (pdu.Parameters.ContainsKey(parameter)) {
                            resp.Parameters.Add(parameter, pdu.Parameters[parameter]);
                        }
                    }
                    break;
                case "setfeedpercent":
                    resp = OzPDULineProtocol.CreatePDU("setfeedpercent_resp");
                    // The reply is sent even when feedpercent is missing; in that case it carries
                    // only t and id, if those are present.
                    if (pdu.Parameters.ContainsKey("feedpercent"))
                        resp.Parameters.Add("feedpercent", pdu.Parameters["feedpercent"]);
                    break;
                case "stop":
                    resp = OzPDULineProtocol.CreatePDU("go_resp");
                    break;
                case "setstepanglediv":
                    resp = OzPDULineProtocol.CreatePDU("setstepanglediv_resp");

                    // The request carries a single axis value, so at most one loop pass matches.
                    // The comparison with == is case sensitive, so "X" matches nothing, and the
                    // reply then has neither axis nor stepanglediv.
                    axes = new string[] { "x", "y", "z", "a", "b", "c" };
                    foreach (var i in axes) {
                        if (pdu.Parameters.ContainsKey("axis") && pdu.Parameters["axis"] == i) {
                            resp.Parameters.Add("axis", pdu.Parameters["axis"]);
                            resp.Parameters.Add("stepanglediv", pdu.Parameters["stepanglediv"]);
                        }
                    }
                    break;
                case "setstepangle":
                    resp = OzPDULineProtocol.CreatePDU("setstepangle_resp");

                    axes = new string[] { "x", "y", "z", "a", "b", "c" };
                    foreach (var i in axes) {
                        if (pdu.Parameters.ContainsKey("axis") && pdu.Parameters["axis"] == i) {
                            resp.Parameters.Add("axis", pdu.Parameters["axis"]);
                            // The value is read from, and echoed under, the key setstepangle.
                            resp.Parameters.Add("setstepangle", pdu.Parameters["setstepangle"]);
                        }
                    }
                    break;
                case "setaccel":
                    // This reply carries no command values, only t and id when present.
                    resp = OzPDULineProtocol.CreatePDU("setaccel_resp");
                    break;
                case "setvelocity":
                    resp = OzPDULineProtocol.CreatePDU("setvelocity_resp");

                    axes = new string[] { "x", "y", "z", "a", "b", "c" };
                    foreach (var i in axes) {
                        // The check works the same way as in setstepanglediv: exactly one
                        // lowercase axis name must match, or the reply holds no axis and no
                        // velocity.
                        if (pdu.Parameters.ContainsKey("axis") && pdu.Parameters["axis"] == i) {
                            resp.Parameters.Add("axis", pdu.Parameters["axis"]);
                            resp.Parameters.Add("velocity", pdu.Parameters["velocity"]);
                        }
                    }
                    break;
            }


            // if a response message should be sent add id and configure parameters
            if (resp != null) {
                // t and id are added after the command-specific keys, and only when the request
                // has them. This lets the receiver pair the reply with its request.
                if (pdu.Parameters.ContainsKey("t"))
                    resp.Parameters.Add("t", pdu.Parameters["t"]);

                if (pdu.Parameters.ContainsKey("id"))
                    resp.Parameters.Add("id", pdu.Parameters["id"]);

                // A reply is sent only for recognized commands, and at most once per received
                // message.
                SendPDU(resp);
            }
        }
        /// <summary>
        /// This method can be used to simulate an endpoint reached event by sending an endpointreached message
        /// for the given axis.
        /// </summary>
        public void EndPointReached_(Axs.Name axis) {
            OzPDULineProtocol pdu = null;
            pdu = OzPDULineProtocol.CreatePDU("endpointreached");
            pdu.Parameters.Add("axis", axis.ToString());
            pdu.Parameters.Add("id", DeviceID);
            pdu.Parameters.Add("t", "100");
            SendPDU(pdu);
        }
    }

    /// <summary>
    /// Event arguments of an endstop hit.
    /// </summary>
    public class EndStopArgs : EventArgs {
        /// <summary>
        /// The endstop.
        /// </summary>
        public OzEndStop EndStop;

        /// <summary>
        /// Create a new endstop args.
        /// </summary>
        /// <param name="endStop">The endstop</param>
        public EndStopArgs(OzEndStop endStop) {
            EndStop = endStop;
        }
    }

    /// <summary>
    /// Containter class for an endstop.
    /// </summary>
    public class OzEndStop {
        /// <summary>
        /// Axis name.
        /// </summary>
        public Axs.Name Axis;

        private OzEndStopWatchMode _watchMode;

        /// <summary>
        /// End name.
        /// </summary>
        public XLimit.Name End;
        /// <summary>
        /// Button controller.
        /// </summary>
        public OzButtonController Button;

        /// <summary>
        /// Watch mode.
        /// </summary>
        public OzEndStopWatchMode WatchMode {
            // Every assignment raises OnEndStopModeChanged, even when the new mode equals the old
            // one.
            get => _watchMode;
            set {
                _watchMode = value;
                CallOnEndStopModeChanged();
            }
        }
        /// <summary>
        /// Called when the endstop mode changes.
        /// </summary>
        public event EventHandler OnEndStopModeChanged;
        /// <summary>
        /// Calls the event OnEndstopModeChanged.
        /// </summary>
        public void CallOnEndStopModeChanged() {
            OnEndStopModeChanged.Raise(this);
        }
        /// <summary>
        /// Called when endstop hit.
        /// </summary>
        public event EventHandler OnEndStopHit;
        /// <summary>
        /// Calls the OnEndStopHit event with the specified arguments.
        /// </summary>
        public void CallOnEndStopHit(EventArgs args = null) {
            // A null argument is replaced with EventArgs.Empty, so handlers never receive null
            // event data.
            if (args == null)
                args = EventArgs.Empty;
            OnEndStopHit.Raise(this, args);
        }
        /// <summary>
        /// Creates a new endstop instance.
        /// </summary>
        /// <param name="axs">Axis name.</param>
        /// <param name="end">End name.</param>
        /// <param name="button">Button controller.</param>
        public OzEndStop(Axs.Name axs, XLimit.Name end, OzButtonController button) {
            // These fields are set before WatchMode is assigned, so a mode-change handler would
            // already see Axis and End.
            Axis = axs;
            End = end;
            // This assignment raises OnEndStopModeChanged from inside the constructor, before any
            // handler can have subscribed.
            WatchMode = OzEndStopWatchMode.ReportAndStop;
            Button = button;
            // Button must be non-null; subscribing on a null reference throws
            // NullReferenceException. The subscription stays in place for the life of the button.
            Button.OnButtonStateChanged += Button_OnButtonChanged;
        }

        /// <summary>
        /// Every state change, both press and release, reports a hit with EventArgs.Empty. The
        /// button state is not passed on, and WatchMode is not checked here.
        /// </summary>
        private void Button_OnButtonChanged(object sender, ButtonChangedEventArgs e) {
            CallOnEndStopHit();
        }
    }

    /// <summary>
    /// Container class for an endstop controller.
    /// </summary>
    public class OzEndStopController {
        /// <summary>
        /// List of endstops.
        /// </summary>
        public List<OzEndStop> Endstops;

        /// <summary>
        /// Creates a new instance of the endstop controller.
        /// </summary>
        public OzEndStopController() {
            // The list starts empty. Endstops is a public field, so callers add to it or replace
            // it directly.
            Endstops = new List<OzEndStop>();
        }

        /// <summary>
        /// Set the endstop watch mode.
        /// </summary>
        public void SetEndstopWatchMode(Axs.Name axes, XLimit.Name end, OzEndStopWatchMode mode) {
            // When no end stop matches the axis and end, the call does nothing and reports no
            // error.
            var endstop = FindEndStop(axes, end);
            if (endstop != null) {
                endstop.WatchMode = mode;
            }
        }
        /// <summary>
        /// Checks if an endstop is present at a certain position.
        /// </summary>
        public bool IsEndStopPresent(Axs.Name ax, XLimit.Name ept) {
            return FindEndStop(ax, ept) != null;
        }
        /// <summary>
        /// If a endstop is active with a certain axis and end.
        /// </summary>
        public bool IsEndStopActive(Axs.Name ax, XLimit.Name ept) {
            // A missing end stop counts as inactive. Only ReportAndStop counts as active, so any
            // other mode returns false.
            var endstop = FindEndStop(ax, ept);
            if (endstop == null)
                return false;
            return endstop.WatchMode == OzEndStopWatchMode.ReportAndStop;
        }


        /// <summary>
        /// Called when an endstop is hit.
        /// </summary>
        public event EventHandler<EndStopArgs> OnEndStopHit;

        /// <summary>
        /// Calls the endstop hit event with the provided arguments.
        /// </summary>
        public void CallOnEndStopHit(EndStopArgs ax) {
            // Nothing in this class raises this automatically from the end stops' own OnEndStopHit
            // events; callers must invoke it.
            OnEndStopHit.Raise(this, ax);
        }

        /// <summary>
        /// Finds an endstop by axis and End.
        /// </summary>
        public OzEndStop FindEndStop(Axs.Name axis, XLimit.Name end) {
            // This is a linear scan in list order. If the same axis and end were added twice, only
            // the first entry is ever found.
            foreach (var endstop in Endstops) {
                if (endstop.Axis == axis && endstop.End == end) {
                    return endstop;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Event arguments for motor configuration.
    /// </summary>
    public class ConfigureEventArgs : EventArgs {
        /// <summary>
        /// Configurations.
        /// </summary>
        public Dictionary<string, string> Configurations {
            get;
            private set;
        }

        /// <summary>
        /// Axis name.
        /// </summary>
        public Axs.Name Axis {
            get;
            private set;
        }

        /// <summary>
        /// Integer value.
        /// </summary>
        public int Value {
            get;
            private set;
        }
        /// <summary>
        /// Double value.
        /// </summary>
        public double ValueD {
            get;
            private set;
        }

        /// <summary>
        /// Valuef.
        /// </summary>
        public double ValueF {
            get;
            private set;
        }

        /// <summary>
        /// Type.
        /// </summary>
        public string Type {
            get;
            private set;
        }
        /// <summary>
        /// Motor.
        /// </summary>
        public Motor Motor {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new instance of the configure event args.
        /// </summary>
        /// <param name="configurations">Configurations</param>
        public ConfigureEventArgs(Dictionary<string, string> configurations) {
            // Only Configurations is set; the axis, value, type and motor properties keep their
            // defaults.
            Configurations = configurations;
        }

        /// <summary>
        /// Creates a new instance of configure event args, which contains axis type and float value.
        /// </summary>
        /// <param name="axis">Name of the axis.</param>
        /// <param name="type">Type.</param>
        /// <param name="valueF">Float value.</param>
        public ConfigureEventArgs(Axs.Name axis, string type, float valueF) {
            // This overload sets only ValueF, and ValueD stays 0. The float is widened to double,
            // so 0.1f is stored as about 0.10000000149. An int argument also resolves to this
            // overload, because int to float is the better conversion than int to double.
            Axis = axis;
            Type = type;
            this.ValueF = valueF;
        }
        /// <summary>
        /// Creates a new instance of configure event args, which contains axis type and double value.
        /// </summary>
        /// <param name="axis">Name of the axis.</param>
        /// <param name="type">Type.</param>
        /// <param name="valueD">Double value.</param>
        public ConfigureEventArgs(Axs.Name axis, string type, double valueD) {
            Axis = axis;
            Type = type;
            // Only ValueD is set, and ValueF stays 0. A double argument, or a literal such as 2.5,
            // selects this overload.
            this.ValueD = valueD;
        }
        /// <summary>
        /// Creates a new instance of configure event args with a motor.
        /// </summary>
        /// <param name="motor">Motor</param>
        public ConfigureEventArgs(Motor motor) {
            // Only Motor is set. Configurations stays null and Axis, Type and the numeric values
            // keep their defaults.
            this.Motor = motor;
        }
    }

    /// <summary>
    /// Container for disable motor response event args.
    /// </summary>
    public class DisableMotorsRespEventArgs : EventArgs {
        /// <summary>
        /// Motor status.
        /// </summary>
        public MotorEnabledStatus Status {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new event args instance with the given status.
        /// </summary>
        /// <param name="status">Returns the status of the Disable Motors response</param>
        public DisableMotorsRespEventArgs(MotorEnabledStatus status) {
            Status = status;
        }
    }

    /// <summary>
    /// Container for enable motors response event args.
    /// </summary>
    public class EnableMotorsRespEventArgs : EventArgs {
        /// <summary>
        /// Motor status.
        /// </summary>
        public MotorEnabledStatus Status {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new event args instance with the given status.
        /// </summary>
        /// <param name="status">Returns the status of the Enable Motors response</param>
        public EnableMotorsRespEventArgs(MotorEnabledStatus status) {
            Status = status;
        }
    }

    /// <summary>
    /// Container for end point reached event args.
    /// </summary>
    public class EndPointReachedEventArgs : EventArgs {
        /// <summary>
        /// The reached axis.
        /// </summary>
        public Axs.Name Axis {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new instance of the end point reached event args with the given axis.
        /// </summary>
        /// <param name="axis">The reached axis.</param>
        public EndPointReachedEventArgs(Axs.Name axis) {
            Axis = axis;
        }
    }

    /// <summary>
    /// Container for an end stop hit with the given steps.
    /// </summary>
    public class EndStopHitArgs : EventArgs {
        /// <summary>
        /// Amount of steps.
        /// </summary>
        public int Steps;
        /// <summary>
        /// Creates a new instance of endstop hit event arguments.
        /// </summary>
        public EndStopHitArgs(int steps) {
            Steps = steps;
        }
    }

    /// <summary>
    /// Details of the endstop hit.
    /// </summary>
    public class EndStopHitEventArgs : EventArgs {
        /// <summary>
        /// Axis name.
        /// </summary>
        public Axs.Name Axis {
            get;
            private set;
        }
        /// <summary>
        /// End name.
        /// </summary>
        public XLimit.Name End {
            get;
            private set;
        }
        /// <summary>
        /// Button state - down or up.
        /// </summary>
        public bool ButtonState {
            // The value is true or false as passed in; this class does not define which of them
            // means pressed.
            get;
            private set;
        }
        /// <summary>
        /// The amount of steps made on this time.
        /// </summary>
        public int Steps {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new endstop hit event args instance.
        /// </summary>
        /// <param name="axis">Axis name.</param>
        /// <param name="end">End name.</param>
        /// <param name="buttonState">Button state.</param>
        /// <param name="steps">Amount of steps.</param>
        public EndStopHitEventArgs(Axs.Name axis, XLimit.Name end, bool buttonState, int steps) {
            Axis = axis;
            End = end;
            ButtonState = buttonState;
            Steps = steps;
        }
    }

    /// <summary>
    /// Controller error.
    /// </summary>
    public class ErrorEventArgs : EventArgs {
        /// <summary>
        /// Error code.
        /// </summary>
        public int ErrorCode {
            get;
            private set;
        }

        /// <summary>
        /// Creates a new error event args with the given code.
        /// </summary>
        public ErrorEventArgs(int errorcode) {
            ErrorCode = errorcode;
        }
    }

    /// <summary>
    /// Feedrate.
    /// </summary>
    public class FeedrateRespEventArgs : EventArgs {
        /// <summary>
        /// Percent value.
        /// </summary>
        public double FeedratePercent;
        /// <summary>
        /// Creates a new instance of the feedrate response event args.
        /// </summary>
        public FeedrateRespEventArgs(double feedratePercent) {
            FeedratePercent = feedratePercent;
        }
    }

    /// <summary>
    /// Acceleration value.
    /// </summary>
    public class GetAccelEventArgs : EventArgs {

        /// <summary>
        /// The acceleration value.
        /// </summary>
        public float Acceleration {
            get;
            private set;
        }
        /// <summary>
        /// Creates a new instance of the get acceleration event args.
        /// </summary>
        public GetAccelEventArgs(float accel) {
            Acceleration = accel;
        }
    }

    /// <summary>
    /// Maximum speed.
    /// </summary>
    public class GetMaxSpeedEventArgs : EventArgs {

        /// <summary>
        /// Speed value.
        /// </summary>
        public float speed {
            get;
            private set;
        }
        /// <summary>
        /// Creates a new instance of the get max speed event args.
        /// </summary>
        public GetMaxSpeedEventArgs(float speed) {
            this.speed = speed;
        }
    }

    /// <summary>
    /// Start speed.
    /// </summary>
    public class GetStartSpeedEventArgs : EventArgs {
        /// <summary>
        /// Initial speed.
        /// </summary>
        public float speed {
            get;
            private set;
        }
        /// <summary>
        /// Creates a new instance of the get start speed event args.
        /// </summary>
        public GetStartSpeedEventArgs(float speed) {
            this.speed = speed;
        }
    }

    /// <summary>
    /// Code for getting motor count.
    /// </summary>
    public class MotorCountEventArgs : EventArgs {
        /// <summary>
        /// Returned motor count.
        /// </summary>
        public int Count {
            get;
            private set;
        }
        /// <summary>
        /// Creates  new instance of motor count event args.
        /// </summary>
        public MotorCountEventArgs(int count) {
            Count = count;
        }
    }

    /// <summary>
    /// Code for getting motor detail.
    /// </summary>
    public class MotorDetailsEventArgs : EventArgs {
        /// <summary>
        /// Motor detail.
        /// </summary>
        public Motor Motor {
            get;
            private set;
        }
        /// <summary>
        /// Creates new instance of motor details event args.
        /// </summary>
        public MotorDetailsEventArgs(Motor motor) {
            this.Motor = motor;
        }
    }
}
