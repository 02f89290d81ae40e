/*
 * Drives a multi-servo board over the serial line protocol, keeping at most one "go" command in
 * flight. The board announces each motor with "motordetails"; MotorDetailsReceived turns that into
 * an OzekiServoMotor, registered once per axis name in Motors and announced through
 * OnMotorRegistered. Angle requests come from the GUI, from MoveMotor and MoveAllMotors, or from a
 * text message parsed by In, and all of them end in Go. Go sends at once when nothing is
 * outstanding and otherwise merges the request into _commandWaiting, which the next "go_resp"
 * releases. Go, SendCommand and GoRespReceived share _goOutstanding and _commandWaiting under a
 * lock on this controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [OzA_NiceTypeName("Servo")]
    [OzA_Icon(Servo_icon, CircuitSymbol = "ServoControllerCircuitSymbol.svg")]
    [OzA_Description(Servo_desc, Description100 = Servo_desc100)]
    [OzA_FormHeader(
        DescriptionTitle = "Servo", 
        DescriptionLabel = "The servo motor is an actuator that can adjust it's postion at an angle")]
    [DataContract(Name = "OzServoController", Namespace = "Ozeki")]
    public class OzServoController : OzC_DeviceSerial, IOzHelp
    {
        #region Icon and description
        public const string Servo_icon = "ServoControllerTypeIcon.svg";
        public const string Servo_desc = "Servos are fast and strong motors with a limited movement range.\r\n                        You can control SG90, MG996R and other small servo motors with your Ozeki software by providing a desired angle.\r\n                        Each servo has a built in potmeter. It will try to position the motor axis to reach the desired angle. You can discover the minimum\r\n                        and maximum movement range by reading the datasheet. You can simultaneously control as many servo motors as you wish.\r\n                        It also supports the waterproof SM-S8330M with 30 kg torque.";
        public const string Servo_desc100 = "Control servos by sending the desired motor angles they should reach. They are fast and strong motors.";
        #endregion

        #region Fields

        //This stores GO command values which should be send after the arduino responds with a "go_resp"
        private Dictionary<string, OzRotation> _commandWaiting;
        /// <summary>
        /// True from sending a go until its go_resp or a motordetails arrives; while it is true,
        /// new requests are merged instead of sent.
        /// </summary>
        private bool _goOutstanding;
        #endregion

        #region Constructor

        /// <summary>
        /// Maps axis name to motor. It is created in Init and only grows, through
        /// CallOnMotorRegistered, and the code in this class that enumerates it locks on it.
        /// </summary>
        public Dictionary<string, OzekiServoMotor> Motors { get; private set; }


        protected override void init()
        {
            base.init();
            Init();
        }

        /// <summary>
        /// Idempotent, so both the constructor and the init override can call it without replacing
        /// an existing Motors dictionary.
        /// </summary>
        private void Init()
        {
            if (Motors == null)
            {
                Motors = new Dictionary<string, OzekiServoMotor>();
            }
        }

        public OzServoController()
        {
            Init();
        }

        #endregion

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzServoController(this);
        }

        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    // go_resp first signals readiness through CallOnDeviceReady and then releases
                    // any merged request.
                    case "go_resp":
                        CallOnDeviceReady();
                        GoRespReceived();
                        return true;
                    
                    case "motordetails":
                        // motordetails also ends any go sequence: _goOutstanding is cleared here
                        // and in MotorDetailsReceived, and pending requests are dropped rather
                        // than sent.
                        MotorDetailsReceived(d.Parameters);
                        //This occurs only at the first time the arduino boots after a reset
                        _goOutstanding = false;
                        _commandWaiting = null;
                        return true;
                    
                    // showmotorcount only raises OnMotorCountReceived; Motors is not changed.
                    case "showmotorcount":
                        MotorCountReceived(d.Parameters);
                        return true;
                    
                    default:
                        // Any other command is logged as an error and reported as unhandled with
                        // false.
                        OzLogger.Log(OzHW.LogSource, OzeTraceLevelHW.Error, "Controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(OzHW.LogSource, OzeTraceLevelHW.Error, "Error occurred during data switching. Command: " + d.Command + ". " + e.Message);
                return false;
            }
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=IqlZci&type=OzServoController&pos=2&name=MyServos&t=3")]

        [OzA_DeviceParameter_Welcome()]
        [OzA_DeviceParameter_ID()]
        [OzA_DeviceParameter_Type("OzServoController")]
        [OzA_DeviceParameter_Pos()]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyServos")]
        [OzA_DeviceParameter_T()]

        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Only the documentation attributes differ from the base; the welcome handling itself
            // is inherited.
            return base.OnWelcome(d);
        }

        /*
         * 
         * 
         * Requests to Microcontroller
         *
         * 
         */

        [OzA_CommandName("Go command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=go&x=10&y=0&a=-70&t=0&id=IqlZci")]
        [OzA_DeviceParameter_C("go")]
        [OzA_DeviceParameter(Parameter = "Motor ID (x | y | z | a | b ...)", Type = "Double", Value = "-360.00 to +360.00", Functionality = "Determines which motor needs to move to which angle. Motors can be <x, y, z, a, b...>. If the motor is in the desired angle then it won't move anywhere.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Go(Dictionary<string, OzRotation> commands)
        {

            // An empty request returns before the lock, so it cannot start a go sequence.
            if(commands.Count == 0)
            {
                return;
            }

            // The lock on this controller pairs with GoRespReceived, so a go_resp cannot arrive
            // between the check of _goOutstanding and its update.
            lock (this)
            {
                if (!_goOutstanding)
                {
                    _goOutstanding = true;
                    SendCommand(commands);
                }
                else
                {
                    //There is already a go command waiting for response so we will wait for go_resp
                    //before using this command
                    if (_commandWaiting == null)
                    {
                        _commandWaiting = commands;
                    }
                    else
                    {
                        //If there's already a command waiting we queue it
                        foreach(KeyValuePair<string, OzRotation> command in commands)
                        {
                            // The merge works per motor and the later value wins: with x at 10
                            // waiting, a request for x 20 and y 5 leaves x 20 and y 5, sent as one
                            // go when go_resp arrives.
                            if (_commandWaiting.ContainsKey(command.Key))
                            {
                                _commandWaiting[command.Key] = command.Value;
                            }
                            else
                            {
                                _commandWaiting.Add(command.Key, command.Value);
                            }
                        }
                    }
                }
            }
        }

        private void SendCommand(Dictionary<string, OzRotation> commands)
        {
            // Each angle is written with two decimals in invariant culture, so -70 becomes
            // "-70.00". The motor's CurrentAngle is set as soon as the command is queued, before
            // any go_resp. Motors[pair.Key] throws KeyNotFoundException for a name that was never
            // registered.
            OzPDULineProtocol cmd = new OzPDULineProtocol { Command = "go" };

            foreach (KeyValuePair<string, OzRotation> pair in commands)
            {
                cmd.Parameters.Add(pair.Key, String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", pair.Value.Value));
                Motors[pair.Key].CurrentAngle = pair.Value;
            }

            AddToCommandQAsSingleton(cmd);
        }

        [OzA_CommandName("Response to Go command")]
        [OzA_CommandInfo("This responds ONLY after the movement is finished. (For example the movement is NOT finished if a new 'go' command is recieved. Partially executed 'go' commands will never recieve a 'go_resp'. If you want your command to fully execute, please wait for the go_resp before sending a new go!)")]

        [OzA_CommandInfo("Example")]
        [OzA_Example("c=go_resp&x=10.00&y=0.00&a=-70.00&id=IqlZci&t=3")]
        [OzA_DeviceParameter_C("go_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "Motor ID (x | y | z | a | b ...)", Type = "Double", Value = "-180.00 to +180.00", Functionality = "Determines which motors are trying to stay at which angles. Motors can be <x, y, z, a, b...>. If the ordered angle is not between the minimum or maximum angle of the motor, it will be set to the minimum or maximum angle as a default.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GoRespReceived()
        {
            // If a merged request is waiting, it is sent now and _goOutstanding stays true until
            // its own go_resp; otherwise the sequence ends and the next Go sends directly.
            lock (this)
            {
                if (_commandWaiting != null)
                {
                    SendCommand(_commandWaiting);
                    _commandWaiting = null;
                    _goOutstanding = true;
                }
                else
                {
                    _goOutstanding = false;
                }
            }
        }


        [OzA_CommandName("Motor details event")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=motordetails&axis=x&min=-60.00&max=-24.00&angle=-42.00&id=IqlZci&t=4")]
        [OzA_DeviceParameter_C("motordetails", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "axis", Type = "Char", Value = "Motor ID (x | y | z | a |... you can call them anyhow)", Functionality = "The axis we will refer to the motor.")]
        [OzA_DeviceParameter(Parameter = "min", Type = "Double", Value = "-360.00 to 360.00", Functionality = "The minimum angle limit of the motor. Can't be bigger then the 'max' parameter.")]
        [OzA_DeviceParameter(Parameter = "max", Type = "Double", Value = "-360.00 to 360.00", Functionality = "The maximum angle limit of the motor. Can't be smaller then the 'min' parameter.")]
        [OzA_DeviceParameter(Parameter = "angle", Type = "Double", Value = "-360.00 to 360.00", Functionality = "This is the current angle of the motor. At the first boot it's the average between the minimum and maximum angle of the motor.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void MotorDetailsReceived(Dictionary<string, string> parameters)
        {
            _goOutstanding = false; //Go sequence is finished
            string axis = "";
            // A missing min or max falls back to 0 or 360. The message's angle parameter is not
            // read.
            double minAngle = 0, maxAngle = 360;

            if (parameters.ContainsKey("axis"))
            {
                axis = parameters["axis"];
            }

            if (parameters.ContainsKey("min"))
            {
                OzCommonStrings.TryToDoubleInvariant(parameters["min"], out minAngle);
            }

            if (parameters.ContainsKey("max"))
            {
                OzCommonStrings.TryToDoubleInvariant(parameters["max"], out maxAngle);
            }

            // An empty or missing axis registers nothing; each new motor gets
            // Config.DefaultPosition as its last argument.
            if (!string.IsNullOrEmpty(axis))
            {
                OzekiServoMotor motor = new OzekiServoMotor(axis, OzRotation.Degrees(minAngle), OzRotation.Degrees(maxAngle), OzRotation.Degrees(Config.DefaultPosition));
                // Repeated details for a known axis build a motor that CallOnMotorRegistered
                // discards, so the first limits reported are kept.
                CallOnMotorRegistered(motor);
            }
        }



        [OzA_CommandName("Motor count event")]
        [OzA_CommandInfo("Shows the number of servomotors connected to the microcontroller.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=showmotorcount&count=3&id=IqlZci&t=5")]
        [OzA_DeviceParameter_C("showmotorcount", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "count", Type = "Unsigned", Value = "0-65535", Functionality = "The number of servomotors controlled by the devicehandler. (x, y, z, a... you can call them anyhow).")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void MotorCountReceived(Dictionary<string, string> parameters)
        {
            // A missing or unparsable count gives 0, since int.TryParse sets its output to 0 on
            // failure.
            int count = 0;

            if (parameters.ContainsKey("count"))
            {
                int.TryParse(parameters["count"], out count);
            }

            CallOnMotorCountReceived(count);
        }



        #region Configuration

        [OzA_Form("Config", TabPage = "General")]
        public OzConfigOfServoController Config
        {
            get
            {
                // Casts the base configuration; CreateDefaultConfig installs an
                // OzConfigOfServoController, so the cast holds for the default configuration.
                return (OzConfigOfServoController)base.Config;
            }
            set
            {
                base.Config = value;
            }
        }


        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfServoController();
        }

        #endregion Configuration

        #region Events

        public event EventHandler<OzServoMotorEventArgs> OnMotorRegistered;
        public event EventHandler<OzMotorCountEventArgs> OnMotorCountReceived;

        private void CallOnMotorRegistered(OzekiServoMotor motor)
        {
            // The check and the add run under the lock on Motors, so each motor name is registered
            // and announced once; subscribers run while that lock is held.
            lock (Motors)
            {
                if(!Motors.ContainsKey(motor.Name))
                {
                    Motors.Add(motor.Name, motor);
                    OnMotorRegistered.Raise(this, new OzServoMotorEventArgs(motor));
                }
            }
        }

        private void CallOnMotorCountReceived(int count)
        {
            OnMotorCountReceived.Raise(this, new OzMotorCountEventArgs(count));
        }



        #endregion

        #region Help Page
        /*
         * Serves the help page of our implementing physical device handler to our browser. This is the Devices webbrowser page.
         */
        public override Ozeki.OzGPC GetHelpGPC()
        {
            // Device is set in the initializer, so it is already in place when Init runs.
            var gpc = new OzServoController_Help() { Device = this };
            gpc.Init();
            return gpc;
        }
        #endregion

        #region Power
        protected override void CreatePowers()
        {
            base.CreatePowers();
        }
        #endregion Power

        #region In
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // The text is lowercased and every '+' removed. It must then be one or more numbers
            // separated by semicolons, each with an optional minus sign and an optional '.' or ','
            // decimal part. "+60; -20" becomes "60; -20" and matches, while "60;abc" does not and
            // goes to base.In.
            string inputString = routedEnv.Message.Text.ToString().ToLowerInvariant();
            OzLogger.Log(M.LogSource, OzeTraceLevelHW.Verbose, "Incoming message. " + routedEnv.Message.ToString());
            inputString = inputString.Replace("+", "");
            if ((Regex.Match(inputString, @"^(\s*-?\d+([\,\.]{1}\d+)?)(\s*;\s*-?\d+([\,\.]{1}\d+)?)*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)).Success)
            {
                //This means we are sending valid values with a semicolon separator
                string[] values = inputString.Split(';');

                // One value moves every motor, and several values are matched to motors by
                // position; prepareValue trims the spaces the split leaves, as in " -20".
                if (values.Length == 1)
                {
                    //We should send this angle to all motors
                    MoveAllMotors(prepareValue(values[0]));
                }
                else
                {
                    //We should send different angles to motors
                    MoveMotors(values);
                }

                // OK is returned once the text matches, even if MoveMotor then rejects a value as
                // out of range or unknown; those cases are only logged.
                return OzProcResult.OK;
            }

            return base.In(routedEnv);
        }




        /// <summary>
        /// Pairs value i with the i-th motor in Motors' enumeration order and stops when either
        /// runs out. With motors x, y, z and values 60;-20, x gets 60, y gets -20 and z is left
        /// alone; a fourth value would be ignored.
        /// </summary>
        private void MoveMotors(string[] values)
        {
            lock (Motors)
            {
                if(values.Length < Motors.Count)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        MoveMotor(prepareValue(values[i]), Motors.ElementAt(i).Key);
                    }
                } else
                {
                    for (int i = 0; i < Motors.Count; i++)
                    {
                        MoveMotor(prepareValue(values[i]), Motors.ElementAt(i).Key);
                    }
                }
            }
        }

        private string prepareValue(string val)
        {
            return val.Trim();
        }

        /// <summary>
        /// Each motor gets its own Go call. When nothing is in flight, the first motor is sent
        /// alone and the rest merge into _commandWaiting: with x, y and z at 45, x goes out at
        /// once, and y and z follow together after the go_resp.
        /// </summary>
        public void MoveAllMotors(string valuestring)
        {
            lock (Motors)
            {
                foreach(KeyValuePair<string, OzekiServoMotor> pair in Motors)
                {
                    MoveMotor(valuestring, pair.Key);
                }
            }
        }

        public void MoveMotor(string valueString, string motorKey)
        {

            // The value must begin with a number, optionally negative, with an optional '.' or ','
            // decimal part; anything else is logged and dropped.
            if(!(Regex.Match(valueString, @"^\s*-?\d+([\,\.]{1}\d+)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)).Success)
            {
                OzLogger.Log(M.LogSource, OzeTraceLevelHW.Verbose, "Invalid parameter. Please provide a valid angle. Value: " + valueString);
                return;
            }

            OzekiServoMotor motor;
            // Unknown motor keys are logged and ignored, so from this path a name never reaches
            // SendCommand's indexer unregistered.
            if (!Motors.TryGetValue(motorKey, out motor))
            {
                OzLogger.Log(M.LogSource, OzeTraceLevelHW.Verbose, "Motor '" + motorKey + "' does not exists. Please use a valid motor identifier.");
                return;
            }

            double angle = OzCommonStrings.ToDoubleInvariant(valueString);


            double minAngle, maxAngle;
            getMinMaxAngle(out minAngle, out maxAngle, motor);
            
            // Out-of-range angles are rejected, not clamped as the panel's Set handler does. A
            // motor with limits 0 and 360 accepts only 0 to 180 here.
            if(angle < minAngle || angle > maxAngle)
            {
                OzLogger.Log(M.LogSource, OzeTraceLevelHW.Verbose, "Invalid value received. The desired angle for the servo should be between " + minAngle + " and " + maxAngle + " degrees. Received: '" + valueString + "'");
                return;
            }

            processCommandGo(angle, motor);
        }

        private void processCommandGo(double angle, OzekiServoMotor motor)
        {
            Dictionary<string, OzRotation> commands = new Dictionary<string, OzRotation>();

            commands.Add(motor.Name, OzRotation.Degrees(angle));

            Go(commands);
        }

        /// <summary>
        /// The allowed range is the overlap of -180 to 180 with the motor's own limits, so MinAngle
        /// -60 and MaxAngle 200 give -60 to 180.
        /// </summary>
        private void getMinMaxAngle(out double min, out double max, OzekiServoMotor motor)
        {
            min = -180;
            max = +180;
            //Set min and max angle according to our configuration
            if (motor.MinAngle.Value > min)
            {
                min = motor.MinAngle.Value;
            }

            if (motor.MaxAngle.Value < max)
            {
                max = motor.MaxAngle.Value;
            }
        }

        public override string GetHelpMsg()
        {
            // Appends the two accepted message forms to the base help text.
            return base.GetHelpMsg() +
                "<B>-180.00 to 180.00</B> - Moves the motor with the given angle<BR>\n<B>(-180.00 to 180.00);(-180.00 to 180.00)</B> - Moves the first and second motor with the given angles (e.g.: 60;-20)<BR>\n";
        }
        #endregion In
        #region Test GPC

        public override OzGPC GetTestGPC()
        {
            //Let's substitute in our OzGPC_Device object we have created for this part
            return new OzGPC_OzServoController(this);
        }

        #endregion
    }

}
