using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// This is the device handler for a serial microcontroller that drives several stepper motors.
    /// Outgoing commands are queued through AppendToCommandQ, and device lines arrive through
    /// DoDataReceived.
    /// </summary>
    [OzA_Icon("StepperMotorMultiControllerTypeIcon.svg", CircuitSymbol = "StepperMotorMultiControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("Stepper motor multi controller", ShortName = "Stepper Motor")]
    [OzA_Description("Stepper motors are the most precise motors available. You can order them to move exactly 1.8/16 = 0.1125 degrees/step\r\n" +
                            "                        in each direction. Although this can depend on the motortype. These orders are given out in the form of PWM signals.\r\n" +
                            "                        These signals are square signal. You can read more about PWM on the internet. Everytime the signal jumps to HIGH state\r\n" +
                            "                        the motor turns a step. Our stepper motor devicehandler can control multiple stepper motors simultaneously.\r\n" +
                            "                        It is also capable to handle two endstops for each motor, which are capable to keep the motors moving between\r\n" +
                            "                        a minimum and maximum range.",
        Description100 = "Move multiple stepper motors and use minimum and maximum endstops for each. These are high precision motors.")]
    [Serializable]
    [System.Runtime.Serialization.DataContract(Name = "OzStepperMotorMultiController", Namespace = "Ozeki")]
    public class OzStepperMotorMultiController : OzC_DeviceSerial, IStepperMotorMultiController, IOzHelp
    {
        public const string Stepper_Icon = "StepperMotorMultiControllerTypeIcon.svg";

        /// <summary>
        /// List of motors added to the <see cref="OzStepperMotorMultiController"/>. Some of the events use its information to identify the axis.
        /// </summary>
        public List<Motor> Motors { get; set; }

        private OzEndStopController _endStopController;

        private bool _motorsEnabledByDefault;

        private NumberFormatInfo _nfi;

        /// <summary>
        /// Ozeki.Ext.HW.Sensors doesn't include every command the microcontroller can respond. To send other special commands to the device,
        /// you can use the <see cref="OzEndStopController"/>. This command return the instance of the <see cref="OzEndStopController"/>.
        /// </summary>
        public OzEndStopController EndStopController { get => _endStopController; private set => _endStopController = value; }

        /// <summary>
        /// This command returns the instance of the OzekiEndStopController.
        /// To send special commands to the microcontroller, that's not included by the OzekiStepperMotorMultiController by default.
        /// </summary>
        public OzEndStopController GetEndStopController()
        {
            return _endStopController;
        }
        /// <summary>
        /// This propety sets the microstepping on the selected device. This mostly affects the precision of the motor. Usually the following values are used: 
        /// 1: Full step
        /// 2: Half step
        /// 4: Performance option
        /// 8: high precision option
        /// 16: high precision option version 2
        /// More than 16: No specified
        /// Note: Combining the number of steps taken and microstepping you can control the distance the motor will move.
        /// </summary>
        public int MicroStep { get; set; }

        /// <summary>
        /// Ozeki.Ext.HW.Sensors doesn't support 6 motors by default. This command add a motor object to the
        /// <see cref="OzStepperMotorMultiController"/>'s <see cref="Motors"/> list, but you also need to add endstops to make the motor moveable later on.
        /// You use the "add" command too add <see cref="OzEndStop"/>s, which checks from the <see cref="Motors"/> list and adds them to the right motor object.
        /// </summary>
        /// <param name="ax">The axis of the motor</param>
        public void AddMotor(Axs.Name ax)
        {
            // There is no duplicate check. A second motor on an axis already present is never
            // reached by AddEndStop or IsEndStopActive, because both stop at the first match.
            Motor mt = new Motor();
            mt.Axis = ax;
            Motors.Add(mt);
        }
        /// <summary>
        /// This method adds an endstop to the <see cref="OzEndStopController"/>'s <see cref="OzEndStopController.Endstops"/> list, hence it also adds the endstop to the 
        /// specific <see cref="Motor"/> in the <see cref="Motors"/> list (specified by the axis).
        /// </summary>
        /// <param name="endStop">The endstop which needs to be added.</param>
        public void AddEndStop(OzEndStop endStop)
        {
            // The endstop joins the controller's list and gets its handlers before any motor is
            // matched. It therefore stays registered and forwards events even when no motor in
            // Motors has its axis.
            EndStopController.Endstops.Add(endStop);
            endStop.OnEndStopHit += EndStopMin_OnEndStopHit;
            endStop.OnEndStopModeChanged += EndStop_OnEndStopModeChanged;

            foreach (var mt in Motors)
            {
                if (mt.Axis == endStop.Axis)
                {
                    // Only MinX is treated as the minimum end. Every other XLimit value is stored
                    // as EndStopMax.
                    if (endStop.End == XLimit.Name.MinX)//minimum endstop
                    {
                        mt.EndStopMin = endStop;
                    }
                    else //maximum endstop
                    { 
                        mt.EndStopMax = endStop;
                    }
                    // Only the first motor with a matching axis receives the endstop. An endstop
                    // already stored on that end of that motor is replaced, while its handlers
                    // stay attached and it stays in the controller list.
                    break;
                }
            }
        }

        /// <summary>
        /// When an endstops watch mode was changed, this event is called. It sends an serial command to the microcontroller that sets the watch mode
        /// to the set state.
        /// </summary>
        private void EndStop_OnEndStopModeChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so this handler may only be attached to OzEndStop
            // instances.
            var changed = (OzEndStop)sender;

            // Every mode change is queued to the device as a watchendstop command, so the device
            // follows the local mode.
            SendWatchEndStop(changed.Axis, changed.End, changed.WatchMode);
        }
        /// <summary>
        /// When an endstop reaches the set watch moide, the <see cref="EndStopController"/>'s <see cref="OzEndStopController.OnEndStopHit"/> event
        /// is called. The <see cref="OzEndStopController"/>'s <see cref="OzEndStopController.OnEndStopHit"/> event arguments contain the <see cref="OzEndStop"/>
        /// that send out this events.
        /// </summary>
        private void EndStopMin_OnEndStopHit(object sender, EventArgs e)
        {
            // This re-raises the hit on the controller's OnEndStopHit with the endstop that fired
            // as the argument. It is attached to minimum and maximum endstops alike.
            EndStopController.CallOnEndStopHit(new EndStopArgs((OzEndStop)sender));
        }

        /// <summary>
        /// This function handles the incoming serial commands. First it identifies the received command with a switch statement.
        /// Depending on the commnd it calls the right function to handle the command. At the default option it handles the unidentified commands.
        /// Every command can call a different event from <see cref="OzStepperMotorMultiController"/>, <see cref="OzC_Device"/> or <see cref="OzHW"/>.
        /// </summary>
        /// <param name="d"> The serial data to handle.</param>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            // An exception thrown by a handler below is logged here and the line is reported as
            // not handled (false) instead of propagating. Examples are int.Parse on a malformed
            // count or step value, and a duplicate axis key in go_resp.
            try
            {
                // Every known response except endstophit first signals that the device is ready.
                // endstophit arrives as an event from the device and leaves readiness untouched.
                switch (d.Command)
                {
                    case "goinf_resp":
                        CallOnDeviceReady();
                        GoInfResp();
                        return true;

                    case "go_resp":
                        CallOnDeviceReady();
                        GoResp(d);
                        return true;

                    case "enable_resp":
                        CallOnDeviceReady();
                        EnableResp(d);
                        return true;

                    case "endpointreached": // An endpoint is reached
                        CallOnDeviceReady();
                        if (d.Parameters.ContainsKey("axis"))
                        {
                            Axs.FromString(d.Parameters["axis"]);
                        }
                        return true;


                    case "watchendstop_resp":
                        CallOnDeviceReady();
                        WatchEndStopResp();
                        return true;

                    case "getnumofmotors_resp":
                        CallOnDeviceReady();
                        GetNumOfMotorsResp(d);
                        return true;

                    case "endstophit":
                        EndStopHitEvent(d);
                        return true;

                    // An unknown command returns false, so the caller can tell the line was not
                    // handled.
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Stepper motor controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception x)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching in OzekiStepperMotorMultiController. Command: " + d.Command + ". " + x.Message);
                return false;
            }
        }

        /// <summary>
        /// Controls is the endstop set (with the min and max options) to watch the selected motor or not.
        /// </summary>
        /// <returns>For example if the motor's MIN is set to wathc, the IsEndStopActive(ax, MinX) will return true and false for <see cref="XLimit.Name">MaxX/MaxY/MaxZ</see>.</returns>
        public bool IsEndStopActive(Axs.Name ax, XLimit.Name ept)
        {
            // The first motor whose axis matches decides the result.
            foreach (var mt in Motors)
            {
                if (mt.Axis == ax)
                {
                    // This reports whether an endstop object is assigned to that end, not what its
                    // watch mode is. Only MaxX and MinX are compared, so any other XLimit value
                    // yields false.
                    if ((ept == XLimit.Name.MaxX && mt.EndStopMax != null)
                        || (ept == XLimit.Name.MinX && mt.EndStopMin != null))
                    {
                        return true;
                    }

                    return false;
                }
            }
            // An axis with no motor in Motors counts as inactive.
            return false;
        }

        #region commands sent by DEVICE to .NET

        /// <summary>
        /// This command is needed for a safe serial connection in the Open event of the device.
        /// This is the first event the device sends after a serial connection has been established.
        /// This event only sends information to .NET. No response action is required from .NET,
        /// because this command signals .NET that the device is present.
        /// This is mandatory, otherwise the device would not connect to the .NET system assuming 
        /// that there are no devices connected.
        /// </summary>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n" +
                                                            "                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=A47vvH&type=OzStepperMotorMultiController&pos=2&name=MySteppermotors&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzStepperMotorMultiController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MySteppermotors")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            return base.OnWelcome(d);
        }
        /// <summary>
        /// Steps the stepper motor on the 'x', 'y', 'z', 'a', 'b', 'c' axes the specified number of steps.
        /// The 'go_resp' command will be sent back to .net when stepping a motor is ready.
        /// </summary>
        /// <param name="steps">Dictionary. Axis - Stepnumber. Negative value determines negative range (minuses direction per axis). Positive value determines positive range (plus direction per axis)</param>
        /// <param name="speed">By default it is -1, if it is greater than 0, then it uses it, otherwise it's ignored.(Speed overrides the current value.)</param>
        /// <param name="enableAfterSteps">When true - sends the eas=1 after the steps, to stop the motor in enabled state, Enabled means that you will NOT be able to rotate the motor by hand, only with the serial commands given form the device. See also the "Enable" command.</param>
        /// <example>
        /// Example
        /// <br/>
        /// <code>
        ///	//Moves all motors
        ///	c=go&x=10&y=10&z=10&a=50&b=50&c=50&spd=100&eas=1&t=0&id=IqlZci
        ///	//Moves only the x, y, b motors
        ///	c=go&x=10&y=-100&b=30&spd=4000&eas=0&t=14&id=IqlZci
        ///	</code>
        /// </example>
        [OzA_CommandName("Go command")]
        [OzA_CommandInfo("This command steps the motors with a chosen number of steps in a chosen " +
                            "direction with a chosen speed. (The speed is equal for all of the motors " +
                            "included in the command.) It also sets the motorstate to Enabled. Otherwise " +
                            "the motor couldn't make the steps. The eas parameter determines if the " +
                            "motorstate should be set to enabled or disabled after making the steps " +
                            "or stopping.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Moves all motors<br/>c=go&x=10&y=10&z=10&a=50&b=50&c=50&spd=100&eas=1&t=0&id=IqlZci<br/>")]
        [OzA_Example("//Moves only the x, y, b motors<br/>c=go&x=10&y=-100&b=30&spd=4000&eas=0&t=14&id=IqlZci")]
        [OzA_DeviceParameter_C("go")]
        [OzA_DeviceParameter(Parameter = "x, y, z, a, b, c", Type = "Long Int", Value = "-200000 to 200000",
                                Functionality = "Determines which motor needs to move, in which direction and how much steps. " +
                                "Motors can be <x, y, z, a, b, c>. The sign of the stepnumber determines the stepping " +
                                "direction.")]
        [OzA_DeviceParameter(Parameter = "spd", Type = "Float", Value = "1-20000",
                                Functionality = "Sets the the given motors \"Steps / Sec\" value. In other words it sets the " +
                                "motorspeed.")]
        [OzA_DeviceParameter(Parameter = "eas", Type = "Bool", Value = "0,1",
                                Functionality = "1 enables the motors after the steps and 0 disables the motors.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Step(Dictionary<Axs.Name, int> steps, double speed = -1 /* >0 */, MotorEnabledOption enableAfterSteps = MotorEnabledOption.DefaultPolicy)
        {
            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "go" };

            // Zero counts are dropped, so the device is never told to move an axis by nothing.
            // {X:10, Y:0, B:-30} goes out as "x=10&b=-30".
            foreach (var an_axis_steps in steps)
            {
                if (an_axis_steps.Value != 0)
                {
                    // Keys are the lower-case enum names, so Axs.Name.X is sent as "x".
                    command.Parameters.Add(an_axis_steps.Key.ToString().ToLower(), an_axis_steps.Value.ToString());
                }

            }

            // When the dictionary is empty or every count is zero, nothing is queued. No go_resp
            // and no OnStepsCompleted will follow.
            if (command.Parameters.Count == 0)//No need to send
            {
                return;
            }

            // A speed of zero or below, including the default -1, omits spd, and the device keeps
            // its current speed.
            if (speed > 0)
            {
                // Math.Round rounds to even, so 150.4 becomes 150, 2.5 becomes 2 and 3.5 becomes
                // 4. The device always receives a whole number.
                speed = Math.Round(speed);
                command.Parameters.Add("spd", speed.ToString());
            }

            // DefaultPolicy follows the last EnableMotors or DisableMotors call on this instance.
            // The flag is false until one of them has run, so Step and StepToInfinity send eas=0
            // by default and leave the motors disabled once they stop.
            if ((enableAfterSteps == MotorEnabledOption.Enabled) || (enableAfterSteps == MotorEnabledOption.DefaultPolicy && _motorsEnabledByDefault))
            {
                command.Parameters.Add("eas", "1");
            }
            else
            {
                command.Parameters.Add("eas", "0");
            }

            // The command is only queued here. The result arrives later as go_resp, which
            // DoDataReceived routes to GoResp.
            AppendToCommandQ(command);

        }
        /// <summary>
        /// This command returns the number of motor steps when a motor finishes the steps.
        /// </summary>
        [OzA_CommandName("Response to Go command")]
        [OzA_CommandInfo("The response arrive after the motors stop. This could be the end of stepping, this could be by hitting the endstop or by ordering a stop command.")]
        [OzA_Example("//Moves all motors - response<br/>c=go_resp&x=10&y=10&z=10&a=50&b=50&c=50&spd=100&eas=1&t=3&id=IqlZci<br/>")]
        [OzA_Example("//Moves only the x, y, b motors - response<br/>c=go_resp&x=10&y=-100&b=30&spd=4000&eas=0&t=14&id=IqlZci")]
        [OzA_DeviceParameter_C("go_resp", Functionality = "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "x, y, z, a, b, c", Type = "Long Int", Value = "-200000 to 200000",
                                Functionality = "Determines which motor needs to move, in which direction and how much steps. " +
                                "Motors can be <x, y, z, a, b, c>.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GoResp(OzPDULineProtocol d)
        {
            Dictionary<Axs.Name, int> axes = new Dictionary<Axs.Name, int>();
            foreach (var key in d.Parameters.Keys)
            {
                Axs.Name name = Axs.FromString(key);
                int steps;
                // A key is kept only if FromString maps it to a defined axis and its value parses
                // as an int. Anything else is dropped without a log entry, so "x=10&y=abc" gives
                // only the X entry.
                if (name != Axs.Name.UndefinedAxis && int.TryParse(d.Parameters[key], out steps))//Tartsak így mert így garantált hogy csak elfogadott axisnevek és int-ek!!
                {
                    // Dictionary.Add throws if two parameter keys map to the same axis.
                    // DoDataReceived then logs the error and returns false, and no
                    // OnStepsCompleted is raised for that line.
                    axes.Add(name, steps);
                }
            }


            CallOnStepCompleted(axes); // Who was called from the device
        }
        /// <summary>
        /// Steps the stepper motor on the given axis infinitely or until the corresponding endstop is reached. To stop the motor before this
        /// it has to be sent a Stop command or one should hit the endstop manually.
        /// The "goinf_resp" command will be sent to .net when the motor stops due to stop command or endstop hit.
        /// </summary>
        /// <param name="steps">The end of each axis determines the direction: the minimum end gives the negative direction, the maximum end the positive direction.</param>
        /// <param name="speed">By default it is -1, if it is greater than 0, then it uses it, otherwise it's ignored.(Speed overrides the current value.)</param>
        /// <param name="time">Not used.</param>
        /// <param name="enableAfterSteps">When true - sends the eas=1 after the steps, to stop the motor in enabled state, Enabled means that you will NOT be able to rotate the motor by hand, only with the serial commands given form the device. See also the "Enable" command.</param>
        [OzA_CommandName("Go Inf command")]
        [OzA_CommandInfo("This command steps the motors continually until an endstop is reached, a physical obstacle is reached or a \"stop\" command is sent. It steps the motors in a chosen direction with a chosen speed. (The speed is equal for all of the motors included in the command.) It also determines if the motorstate should be set to enabled or disabled after stopping at an endstop. (It will only stop at an endstop if the state of the endstop is set to 1. See below the \"Watch EndStop\" command.)")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Moves all motors to infinity<br/>c=goinf&x=100&y=100&z=100&a=100&b=100&c=100&spd=100&eas=1&t=37&id=IqlZci<br/>")]
        [OzA_Example("//Moves only the x motor to infinity<br/>c=goinf&x=100&spd=100&eas=1&t=40&id=IqlZci")]
        [OzA_DeviceParameter_C("goinf")]
        [OzA_DeviceParameter(Parameter = "x, y, z, a, b, c", Type = "Int", Value = "-32768 to 32767",
                                Functionality = "Determines which motors need to move infinitly in which direction. " +
                                "The direction is determined by the sign of the value. The value is irrelevant, only " +
                                "the sign matters. Motors can be <x, y, z, a, b, c>.")]
        [OzA_DeviceParameter(Parameter = "spd", Type = "Float", Value = "1-20000",
                                Functionality = "Sets the the given motors \"Steps / Sec\" value. In other words it sets the " +
                                "motorspeed.")]
        [OzA_DeviceParameter(Parameter = "eas", Type = "Bool", Value = "0,1",
                                Functionality = "1 enables the motors after reaching the endstop or receiving a " +
                                "\"stop\" command, 0 disables the motors.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void StepToInfinity(Dictionary<Axs.Name, XLimit.Name> steps, double speed = -1 /* >0 */, double time = 0, MotorEnabledOption enableAfterSteps = MotorEnabledOption.DefaultPolicy)
        {
            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "goinf" };

            foreach (var an_axis in steps)
            {
                int stepvalue;

                // The device reads only the sign, so the magnitude is fixed at 100. MinX sends
                // "-100", and every other end value sends "100", the positive direction.
                if (an_axis.Value == XLimit.Name.MinX)
                {
                    stepvalue = -1;
                }
                else
                {
                    stepvalue = 1;
                }

                //Add any Axis (a motor) to the message to invoke...
                command.Parameters.Add(an_axis.Key.ToString().ToLower(), (stepvalue * 100).ToString());
            }

            // This follows the same speed rule as Step: values of zero or below are omitted, and
            // positive values are rounded to even.
            if (speed > 0)
            {
                speed = Math.Round(speed);
                command.Parameters.Add("spd", speed.ToString());
            }

            // This follows the same enable rule as Step. Here eas takes effect when the motors
            // stop at an endstop or on a stop command.
            if ((enableAfterSteps == MotorEnabledOption.Enabled) || (enableAfterSteps  == MotorEnabledOption.DefaultPolicy && _motorsEnabledByDefault))
            {
                command.Parameters.Add("eas", "1");
            }
            else
            {
                command.Parameters.Add("eas", "0");
            }

            AppendToCommandQ(command);
        }
        [OzA_CommandName("Response to Go Inf command")]
        [OzA_Example("c=goinf_resp&id=IqlZci&t=37")]
        [OzA_DeviceParameter_C("goinf_resp", "Identifies the response.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GoInfResp()
        {

        }
        /// <summary>
        /// The stop command is part of the class but there's no need to call it explicitly See Step/StepToInfinity function.
        /// </summary>
        [OzA_CommandName("Stop command")]
        [OzA_CommandInfo("This command stops every motor when it is given out by the .net. As a response you get a \"go_resp\" with the steps the motor(s) made.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("//Stops all motors<br/>c=stop&t=25&id=IqlZci")]
        [OzA_DeviceParameter_C("stop")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void StopUrgent()
        {
            OzPDULineProtocol command = OzPDULineProtocol.CreatePDU("stop");

            // This goes into the protocol's urgent queue instead of AppendToCommandQ, so the stop
            // does not wait behind go or goinf commands still queued. The device answers with
            // go_resp carrying the steps made, not with a separate stop response.
            DeviceManager.Protocol.AddToCommandQAsUrgent(command);
        }

        /// <summary>
        /// This command sets the state of the motor to enabled or disabled state. The difference between the two state is that in enabled state you can't turn the motor manually,
        /// you can only turn the motor with "go" or "goinf" commands, but if you set the motor to disabled state, it is possible to turn the motor by hand.
        /// Be aware that in disabled state the motor can't be turned by the microcontroller.
        /// </summary>
        /// <param name="values"></param>
        public void SendEnable(Dictionary<string, int> values)
        {
            // Keys are sent exactly as given, so callers must pass the device's lower-case axis
            // letters. Unlike EnableMotors and DisableMotors, this method leaves the default
            // enable policy untouched.
            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "enable" };

            foreach (var axis in values)
            {
                command.Parameters.Add(axis.Key, axis.Value.ToString());
            }
            AppendToCommandQ(command);
        }

        /// <summary>
        /// Sets the state of all available axes motors to disabled state.
        /// </summary>
        public void DisableMotors()
        {
            List<Axs.Name> axes = Axs.AvailableAxes;
            DisableMotors(axes);
        }
        /// <summary>
        /// Sets the state of the given axes motors to disabled state.
        /// </summary>
        public void DisableMotors(List<Axs.Name> axes)
        {
            // This clears the default enable policy for every later Step and StepToInfinity call,
            // even when only some axes are disabled here.
            _motorsEnabledByDefault = false;
            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "enable" };

            foreach (var axis in axes)
            {
                //Add any Axis (a motor) to the message to invoke...
                command.Parameters.Add(Axs.ToString(axis), "0");
            }
            AppendToCommandQ(command);
        }
        /// <summary>
        /// Sets the state of all available axes motors to enabled state.
        /// </summary>
        public void EnableMotors()
        {
            List<Axs.Name> axes = Axs.AvailableAxes;
            EnableMotors(axes);
        }
        /// <summary>
        /// Sets the state of the given axes motors to enabled state.
        /// </summary>
        [OzA_CommandName("Enable command")]
        [OzA_CommandInfo("This command sets the state of given motors to enabled or disabled state. The difference between the two state is that in enabled state you can't turn the motor manually, you can only turn the motor with \"go\" or \"goinf\" commands, but if you set the motor to disabled state, it is possible to turn the motor by hand. Be aware that in disabled state the motor can't be turned by the microcontroller.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=enable&x=1&y=1&z=0&a=1&b=0&c=1&t=1&id=IqlZci")]
        [OzA_DeviceParameter_C("enable")]
        [OzA_DeviceParameter(Parameter = "x, y, z, a, b, c", Type = "Bool", Value = "0, 1",
                                Functionality = "1 enables the motor on a given axis. 0 disables it.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void EnableMotors(List<Axs.Name> axes)
        {
            // This sets the default enable policy for every axis, even when the list names only
            // one axis.
            _motorsEnabledByDefault = true;
            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "enable" };

            foreach (var axis in axes)
            {
                //Add any Axis (a motor) to the message to invoke...
                command.Parameters.Add(Axs.ToString(axis), "1");
            }
            AppendToCommandQ(command);
        }
        [OzA_CommandName("Response to Enable command")]
        [OzA_Example("c=enable_resp&x=1&y=1&z=0&a=1&b=0&c=1&t=1&id=IqlZci")]
        [OzA_DeviceParameter_C("enable_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "x, y, z, a, b, c", Type = "Bool", Value = "0, 1",
                                Functionality = "1 confirms that the motor is enabled, 0 shows it's disabled.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void EnableResp(OzPDULineProtocol d)
        {
            MotorEnabledStatus statuses = new MotorEnabledStatus();
            foreach (var key in d.Parameters.Keys)
            {
                int value;
                // A value that does not parse is passed on as 0. Every key of the line, including
                // t and id, is handed to SetByParam unfiltered.
                int.TryParse(d.Parameters[key], out value);

                statuses.SetByParam(key, value);
            }
            // This is raised for every enable_resp, whether the request enabled or disabled
            // motors.
            CallOnEnableMotorsCompleted(statuses);
        }

        /// <summary>
        /// Sets the watch mode of the endstop on the given end of the given axis.
        /// </summary>
        /// <param name="axis">Determines the watched axis.</param>
        /// <param name="type">Determines which end of the axis is watched. Can be: MinX, MinY, MinZ, MaxX, MaxY, MaxZ</param>
        /// <param name="mode">Determines the mode. Defines three states:
        /// <code>
        /// 0: Disabled. Ignores endstop controls.
        /// 1: Watch mode. When the endstop is met the motor stops.
        /// 2: Watch mode, sends event info when endstop is reached.
        /// </code>
        /// </param>
        [OzA_CommandName("WatchEndstop command")]
        [OzA_CommandInfo("Sets the endstop watching options on a give axis. You need to set the type of the endstop (min, max) and the state of the endstop.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=watchendstop&axis=y&end=min&state=0&id=IqlZci&t=2")]
        [OzA_DeviceParameter_C("watchendstop")]
        [OzA_DeviceParameter(Parameter = "axis", Type = "Char", Value = "x, y, z, a, b, c",
                                Functionality = "Selects the axis of the endstop.")]
        [OzA_DeviceParameter(Parameter = "end", Type = "String", Value = "min, max",
                                Functionality = "The type of the endstop is \"max\" if the motor needs to turn in the positive direction to reach the endstop otherwise it's \"min\".")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Byte", Value = "0, 1, 2",
                                Functionality = "0: Disables the endstop.<br/>1: Enables the endstop." +
                                "In this state the motor stops at every endstop and the microcontroller sends out a \"go_resp\".<br/>2: Switch to report only mode." +
                                "This doesn't stop the motor, but it sends an \"endstophit\" event on both entering and leaving the endstop.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendWatchEndStop(Axs.Name axis, XLimit.Name type, OzEndStopWatchMode mode)
        {
            // The axis is sent as its lower-case enum name, so Axs.Name.Y goes out as "y".
            string axisParam = axis.ToString().ToLower();
            string typeParam = type.ToString().StartsWith("Min", StringComparison.Ordinal) ? "min" : "max";
            // The state is sent as the enum's integer value, so the OzEndStopWatchMode members
            // must keep the numbers 0, 1 and 2 that the device expects.
            string editModeParam = ((int)mode).ToString();

            OzPDULineProtocol command = new OzPDULineProtocol() { Command = "watchendstop" };

            command.Parameters.Add("axis", axisParam);
            command.Parameters.Add("end", typeParam);
            command.Parameters.Add("state", editModeParam);
            AppendToCommandQ(command);
        }
        /// <summary>
        /// If the 'watchendstop' quest was recognized by microcontroller, it sends a confirmation back to the .NET system. 
        /// It is used after a serial connection has been established.
        /// </summary>
        [OzA_CommandName("Response to WatchEndstop command")]
        [OzA_Example("c=watchendstop_resp&axis=y&end=min&state=0&id=IqlZci&t=2")]
        [OzA_DeviceParameter_C("watchendstop_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "axis", Type = "Char", Value = "x, y, z, a, b, c",
                                Functionality = "Reports the axis of the endstop.")]
        [OzA_DeviceParameter(Parameter = "end", Type = "String", Value = "min, max",
                                Functionality = "Reports the endpoint where the endstop is placed.")]
        [OzA_DeviceParameter(Parameter = "state", Type = "Byte", Value = "0, 1, 2",
                                Functionality = "Reports which mode was selected.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void WatchEndStopResp()
        {
        }

        /// <summary>
        /// This function informs the microcontroller that the number of motors set in OzekiStepperMotorMultiController is requested. 
        /// It is used after a serial connection has been established to make comparison with the number of motors 
        /// set in the OzekiStepperMotorMultiController and the number of motors sent back by the microcontroller.
        /// </summary>
        [OzA_CommandName("GetNumOfMotors command")]
        [OzA_CommandInfo("Asks for the number of motors.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=getnumofmotors&t=25&id=IqlZci")]
        [OzA_DeviceParameter_C("getnumofmotors")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetNumberOfMotors()
        {
            OzPDULineProtocol command = new OzPDULineProtocol();
            command.Command = "getnumofmotors";
            AppendToCommandQ(command);
        }
        /// <summary>
        /// It informs the .NET system about the number of motors connected to te device. After the system gets this number, it compares 
        /// it to the number of motors set in the OzekiStepperMotorMultiController.
        /// </summary>
        [OzA_CommandName("Response to GetNumofMotors command")]
        [OzA_CommandInfo("This is the number of motors added to the OzekiStepperMotorMulticontroller. Most of the time it is the number of motors connected to the microcontroller.")]
        [OzA_Example("c=getnumofmotors_resp&count=3&t=25&id=IqlZci")]
        [OzA_DeviceParameter_C("watchendstop_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "count", Type = "Byte", Value = "0-255",
                                Functionality = "Number of motors. (Jelenleg maximum 4 motor, mert minden motornak külön timere van.)")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetNumOfMotorsResp(OzPDULineProtocol d)
        {
            // Without a count parameter the response is ignored and OnMotorCount is not raised.
            if (d.Parameters.ContainsKey("count"))
            {
                // A non-numeric count throws here. DoDataReceived catches and logs the exception,
                // so no event follows.
                int num = int.Parse(d.Parameters["count"]);
                // A mismatch only logs a warning; Motors is not changed and the device's number is
                // still reported. With the four default motors, count=3 gives the warning and an
                // event carrying 3.
                if (Motors.Count != num)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Warning, "Motors number is not equal to the device moors number");
                }
                CallOnMotorCountResp(num);
            }
        }
        /// <summary>
        /// This event cals CallLevelEvent of the <see cref="OzEndStopController"/>, which catches this event with <see cref="OzEndStopController.OnEndStopHit"/>.
        /// This events also cals CallOnEndStopHit of the the specific <see cref="OzEndStop"/> (the one which axis was set to watch mode).
        /// </summary>
        /// <param name="d"> The serial data to handle.</param>
        [OzA_CommandName("EndstopHit event")]
        [OzA_CommandInfo("This event is sent out if the endstop was set by the \"WatchEndStop\" command to state 2.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=endstophit&axis=y&end=max&button=1&step=8764&id=xj2DXC&t=1")]
        [OzA_DeviceParameter_C("endstophit", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "axis", Type = "String", Value = "x, y, z, a, b, c",
                                Functionality = "The axe, which reached the endstop.")]
        [OzA_DeviceParameter(Parameter = "end", Type = "String", Value = "min, max",
                                Functionality = "Endpoint of the endstop.")]
        [OzA_DeviceParameter(Parameter = "button", Type = "String", Value = "0, 1",
                                Functionality = "0: The button (endstop) is released.<br/>" +
                                "1: The button(endstop) is pressed.")]
        [OzA_DeviceParameter(Parameter = "step", Type = "String", Value = "0-65535",
                                Functionality = "Depends on how the motor was stepped.<br/>" +
                                "If the \"goinf\" command was used, this value will be equal to the number of steps the motor has travelled so far." +
                                "<br/>If the \"go\" command was used, it will be equal to the number of remaining steps required to complete " +
                                "the given number of steps(specified by the \"go\" command).")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void EndStopHitEvent(OzPDULineProtocol d)
        {
            // A line without an axis parameter is dropped without a log entry.
            if (d.Parameters.ContainsKey("axis"))
            {
                Axs.Name axis = Axs.FromString(d.Parameters["axis"]);
                // The end defaults to the maximum. Only the exact text "min" selects MinX, so a
                // missing end or "MIN" counts as max.
                XLimit.Name end = XLimit.Name.MaxX;
                if (d.Parameters.ContainsKey("end"))
                {
                    if (d.Parameters["end"] == "min")
                    {
                        end = XLimit.Name.MinX;
                    }
                }
                // When the controller or the matching endstop is missing, the line is only logged,
                // and neither the button state nor any event is touched.
                if (EndStopController == null)
                {
                    OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Could not find endstop controller. " + d.ToString());
                    return;
                }
                OzEndStop endStop = EndStopController.FindEndStop(axis, end);

                if (endStop == null)
                {
                    OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Could not find endstop. " + d.ToString());
                    return;
                }

                // The button counts as pressed unless its value is exactly "0".
                bool bState = true;
                if (d.Parameters.ContainsKey("button"))
                {
                    if (d.Parameters["button"] == "0")
                    {
                        bState = false;
                    }
                }
                // The state is stored before either event fires, so handlers that read
                // endStop.Button.State already see the new value.
                endStop.Button.State = bState;

                int steps = 0; //by default this value
                if (d.Parameters.ContainsKey("step"))
                {
                    // A missing step counts as 0. A non-numeric step throws before either event
                    // fires, and DoDataReceived logs it, so a line such as step=8764 must parse as
                    // an int.
                    steps = int.Parse(d.Parameters["step"]);
                }

                // The endstop-level event runs first. The device-level OnEndStopHitEvent and the
                // outgoing engine message follow it.
                endStop.CallOnEndStopHit(new EndStopHitArgs(steps));

                //now call onEndstopHit
                CallOnEndStopHitEvent(axis, end, bState, steps);
            }
        }
        #endregion commands sent by DEVICE to .NET


        /// <summary>
        /// This function generates the Test Panel where every serial function can be tested.
        /// </summary>
        /// <returns>Returns the OzGPC_OzStepperMotorMultiController panel</returns>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzStepperMotorMultiController(this);
        }

        /// <summary>
        /// Immediately after building the new object, this function sets the default parameters for it.
        /// </summary>
        protected override void init()
        {
            base.init();
            // Motors must exist before the AddMotor calls below, because AddMotor adds to it
            // directly.
            Motors = new List<Motor>();
            // By default four motors exist, on X, Y, Z and A. Motors on B or C need their own
            // AddMotor call.
            AddMotor(Axs.Name.X);
            AddMotor(Axs.Name.Y);
            AddMotor(Axs.Name.Z);
            AddMotor(Axs.Name.A);

            // AddEndStop and EndStopHitEvent rely on this controller, so endstops can only be
            // added after init has run.
            EndStopController = new OzEndStopController();

            _nfi = new NumberFormatInfo();
            _nfi.CurrencyDecimalSeparator = ".";
        }

        /// <summary>
        /// Creates the default configuration for OzekiStepperMotorMultiController.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzStepperMotorMultiControllerConfig();
        }

        #region EventHandling

        /// <summary>
        /// Called back when <see cref="Step(Dictionary{Axs.Name, int}, double, MotorEnabledOption)"/> has completed. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<StepMRespEventArgs> OnStepsCompleted;
        /// <summary>
        /// Called back when <see cref="EnableMotors()"/> has been called. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<EnableMotorsRespEventArgs> OnMotorsEnabled;
        /// <summary>
        /// Called back when <see cref="DisableMotors()"/> has been called. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<DisableMotorsRespEventArgs> OnMotorsDisabled;
        /// <summary>
        /// Called back when the motors have been stopped with the Stop command. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<StopRespEventArgs> OnStopped;

        /// <summary>
        /// This event is called back when <see cref="Motor"> motor details</see>. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<MotorDetailsEventArgs> OnMotorDetails;
        /// <summary>
        /// Called back when updateing the configuration per axis was called. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<ConfigureEventArgs> OnConfigurationChange;

        /// <summary>
        /// Called back when the acceleration of the motor was changed. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<GetAccelEventArgs> OnAccelResp;

        /// <summary>
        /// Called back when the start speed of the motor was changed. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<GetStartSpeedEventArgs> OnStartSpeedResp;

        /// <summary>
        /// Called back when the maximum speed of the motor was changed. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<GetMaxSpeedEventArgs> OnMaxSpeedResp;
        /// <summary>
        /// Called back when <see cref="GetNumberOfMotors"/> has been called. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<MotorCountEventArgs> OnMotorCount;
        /// <summary>
        /// Called back when one of the watched <see cref="OzEndStop"/>s was hit or released. You need to register from outside for this event.
        /// </summary>
        public event EventHandler<EndStopHitEventArgs> OnEndStopHitEvent;


        private void CallOnStepCompleted(Dictionary<Axs.Name, int> axes)
        {
            OnStepsCompleted.Raise(this, new StepMRespEventArgs(axes), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onStepMCompleted event. Message: " + exception.Message); });

            // The engine message is sent after the .NET event, and only while messaging is
            // enabled.
            if (MessagingEnabled)
            {
                CallMessageEvent_OnGoComplete(axes);
            }
        }

        private void CallOnEnableMotorsCompleted(MotorEnabledStatus status)
        {
            OnMotorsEnabled.Raise(this, new EnableMotorsRespEventArgs(status), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onEnableMotorsCompleted event. Message: " + exception.Message); });
        }

        private void CallOnDisableMotorsCompleted(MotorEnabledStatus status)
        {
            OnMotorsDisabled.Raise(this, new DisableMotorsRespEventArgs(status), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onDisableMotorsCompleted event. Message: " + exception.Message); });
        }

        private void CallOnStopCompleted()
        {
            OnStopped.Raise(this, new StopRespEventArgs(), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onStopCompleted event. Message: " + exception.Message); });
        }

        [Obsolete]
        private void CallOnMotorDetailsReady(Motor motor)
        {
            OnMotorDetails.Raise(this, new MotorDetailsEventArgs(motor),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onMotorDetailsReady event. Message: " + exception.Message); });
        }

        private void CallOnAccelResp(float accel)
        {
            OnAccelResp.Raise(this, new GetAccelEventArgs(accel),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onAccelResp event. Message: " + exception.Message); });
        }

        private void CallOnStartSpeedResp(float accel)
        {
            OnStartSpeedResp.Raise(this, new GetStartSpeedEventArgs(accel),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onStartSpeedResp event. Message: " + exception.Message); });
        }

        private void CallOnMaxSpeedResp(float accel)
        {
            OnMaxSpeedResp.Raise(this, new GetMaxSpeedEventArgs(accel),
                exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onMaxSpeedResp event. Message: " + exception.Message); });
        }

        private void CallOnMotorCountResp(int count)
        {
            OnMotorCount.Raise(this, new MotorCountEventArgs(count), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onMotorCountResp event. Message: " + exception.Message); });
        }

        private void CallOnEndStopHitEvent(Axs.Name axis, XLimit.Name end, bool buttonState, int steps)
        {
            OnEndStopHitEvent.Raise(this, new EndStopHitEventArgs(axis, end, buttonState, steps), exception => { OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during onEndStopHitEvent. Message: " + exception.Message); });

            if (MessagingEnabled)
            {
                CallMessageEvent_OnEndStopHitEvent(axis, end, buttonState, steps);
            }
        }

        #endregion

        public override OzGPC GetHelpGPC()
        {
            OzStepperMotorMultiController_Help doc = new OzStepperMotorMultiController_Help() { Device = this };
            doc.Init();

            return doc;
        }

        private void CallMessageEvent_OnGoComplete(Dictionary<Axs.Name, int> axes)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("c=gocomplete");
            foreach (var an_axis_stepnum in axes)
            {
                // This builds "c=gocomplete" followed by "&name=steps" for each axis, where each
                // name is the axis's nice type name in lower case. An empty dictionary gives just
                // "c=gocomplete".
                sb.Append("&").Append(OzA_NiceTypeName.Get(an_axis_stepnum.Key).ToLower()).Append("=").Append(an_axis_stepnum.Value);
            }
            string scmd = sb.ToString();
            Out_ToEngine(scmd);
        }


        private void CallMessageEvent_OnEndStopHitEvent(Axs.Name axis, XLimit.Name end, bool state, int steps)
        {

            // The button state goes out as 1 for pressed and 0 for released, matching the device's
            // endstophit format.
            string messageText = "c=endstophit&axis=" + OzA_NiceTypeName.Get(axis).ToLower() + "&end=" + OzA_NiceTypeName.Get(end).ToLower() + "&button=" + Convert.ToInt32(state) + "&step=" + steps;
            Out_ToEngine(messageText);
        }

        // The decoded command is already lower case when it is compared, so the entries here must
        // stay lower case.
        private static readonly string[] _validMessagingCommands = new string[] { "go", "goinf", "enable", "disable", "stop", "watchendstop" };

        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // The text is lower-cased and trimmed before decoding. Command names therefore match
            // case-insensitively, and every parameter value reaches the device in lower case.
            string send_message = routedEnv.Message.Text.ToString().ToLower().Trim();
            OzPDULineProtocol d = new OzPDULineProtocol();

            // A line that fails to decode, or whose command is not in the list, returns Continue
            // and is left unhandled here. Accepted lines go to the device with their parameters as
            // decoded; the zero filtering and speed rounding of Step and StepToInfinity do not
            // apply to them.
            if (!d.Decode(send_message)
                 || Array.IndexOf(_validMessagingCommands, d.Command) < 0)
            {
                return OzProcResult.Continue;
            }

            // stop skips both the normal queue and base.In and returns OK at once.
            if (d.Command == "stop")
            {
                StopUrgent();
                return OzProcResult.OK;
            }

            // on messaging plane, disable is synonim for enable with "enable=0...", so fix this artifact here
            if (d.Command == "disable")
            {
                // The parameters are kept unchanged, so "c=disable&x=0" goes out as
                // "c=enable&x=0". The per-axis values alone decide the resulting state.
                d.Command = "enable";
            }

            // Put request to queue
            AppendToCommandQ(d);
            return base.In(routedEnv);
        }

        public override string GetHelpMsg()
        {
            string ret = base.GetHelpMsg();
            ret += "<B>stop</B> - Stop the motors";

            return ret;
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzStepperMotorMultiController(this);
        }
    }
}
