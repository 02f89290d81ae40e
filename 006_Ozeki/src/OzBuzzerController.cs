using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace Ozeki
{/// <summary>
///Buzzers can make beeping sounds in different frequencies and durations. By appending sounds you can generate music.
///                        Sounds are generated in different frequencies by sending PWM signals from the microcontroller. PWM is a square shaped signal.
///                        The frequency of the PWM is determined by the number of squares generated in a second.
///                        You can learn more about PWM on the internet. The duration of the PWM signal determines the duration of the beep.
///</summary>
    [OzA_Icon(BuzzerIcon, CircuitSymbol = "BuzzerControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("Buzzer")]
    [OzA_Description("Buzzers can make beeping sounds in different frequencies and durations. By appending sounds you can generate music.\r\n                        Sounds are generated in different frequencies by sending PWM signals from the microcontroller. PWM is a square shaped signal.\r\n                        The frequency of the PWM is determined by the number of squares generated in a second.\r\n                        You can learn more about PWM on the internet. The duration of the PWM signal determines the duration of the beep.", Description100 = "Buzzers can beep on a chosen frequency with a selected duration for signaling the environment.")]
    [DataContract(Name = "OzBuzzerController", Namespace = "Ozeki")]
    public class OzBuzzerController : OzC_DeviceSerial, IOzHelp
    {
        
        #region icon    

        /// <summary>
        /// File name of the icon; it is also used by the OzA_Icon attribute on this class, so
        /// renaming it changes the icon shown for the type.
        /// </summary>
        public const string BuzzerIcon = "BuzzerControllerTypeIcon.svg";

        #endregion

        #region ConfigAndInit                

        /// <summary>
        /// Each buzzer starts from a new OzBuzzerControllerConfig; this type adds no other
        /// defaults.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzBuzzerControllerConfig();
        }

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzBuzzerController(this);
        }

        #endregion

            #region Receive
        /// <summary>
        /// It separates the received data by commands and sends to the appropriate function.
        /// </summary>
        /// <param name="d">Serial Command Pack</param>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            // An exception thrown while handling a command is logged with the command name and
            // reported as false. It is not passed on to the caller.
            try
            {
                switch (d.Command)
                {
                    // A setbuzz response also marks the device as ready, so the device counts as
                    // ready even when no welcome has been handled.
                    case "setbuzz_resp":
                        CallOnDeviceReady();
                        SetBuzzResp(d);
                        return true;

                    // Only setbuzz_resp is accepted. Any other command is logged as an error and
                    // reported as not handled.
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.ERROR, "Buzzer controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception oEx)
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, oEx, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// The welcome message is the first event the device sends to notify the computer about it's presence.
        /// </summary>
        /// <param name="d">The command and its parameters.</param>
        /// <returns>Returns true if the execution of this command is successful otherwise it returns false.</returns>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=A47vvH&type=OzBuzzerController&pos=2&name=MyBuzzer&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzBuzzerController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyBuzzer")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            return base.OnWelcome(d);
        }

        #region SetBuzz Command

        /// <summary>
        /// This command orders the buzzer to make a sound with a frequency and duration provided in the parameters. If the 
        /// duration is not given than the tone will not change until new command.
        /// </summary>
        /// <param name="frequency">Frequency of the sound.</param>
        /// <param name="duration">Duration given in millisec.</param>
        [OzA_CommandName("Set Buzz command")]
        [OzA_CommandInfo("This command orders the buzzer to make a sound with a frequency and duration provided in the parameters.\r\n                            If the duration is not given than the tone will not change until new command.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setbuzz&freq=300&length=1000&id=A47vvH&t=0")]
        [OzA_DeviceParameter_C("setbuzz")]
        [OzA_DeviceParameter(Parameter = "freq", Type = "Ushort", Value = "0-65535", Functionality = "Frequency of the sound.")]
        [OzA_DeviceParameter(Parameter = "length", Type = "Ushort", Value = "0-65535<br/>(optional parameter)", Functionality = "Duration given in millisec. If not given the tone will not change until new command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void PlayTone(int frequency, int duration)
        {
            // Both freq and length are always sent. A duration of 0 is sent as "0", not left out.
            OzPDULineProtocol od_cmd = new OzPDULineProtocol();
            od_cmd.Command = "setbuzz";
            od_cmd.Parameters.Add("freq", frequency.ToString());
            od_cmd.Parameters.Add("length", duration.ToString());
            AppendToCommandQ(od_cmd);
        }
        /// <summary>
        /// This command orders the buzzer to make a sound with a frequency provided in the parameter.
        /// The tone will not change until new command.
        /// </summary>
        /// <param name="frequency">Frequency of the sound.</param>
        public void PlayTone(int frequency)
        {
            OzPDULineProtocol od_cmd = new OzPDULineProtocol();
            od_cmd.Command = "setbuzz";
            od_cmd.Parameters.Add("freq", frequency.ToString());
            AppendToCommandQ(od_cmd);
        }

        /// <summary>
        /// It identifies the response for setbuzz command and maintains Log.
        /// </summary>
        /// <param name="d"></param>
        [OzA_CommandName("Response to Set Buzz command")]
        [OzA_CommandInfo("If tone duration was specified than this response will arrive after the tone.")]
        [OzA_Example("c=setbuzz_resp&id=A47vvH&freq=300&length=1000&t=3")]
        [OzA_DeviceParameter_C("setbuzz_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "freq", Type = "Ushort", Value = "0-65535", Functionality = "Frequency of the sound.")]
        [OzA_DeviceParameter(Parameter = "length", Type = "Ushort", Value = "0-65535<br/>(optional parameter)", Functionality = "Duration given in millisec. If not given the tone will not change until new command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetBuzzResp(OzPDULineProtocol d)
        {
            CallOnDeviceReady();
            // A missing or unparsable freq or length ends up as 0, because TryParse sets its out
            // value to 0 on failure. The event and log entry are still produced with that 0.
            int freq = 0;
            int length = 0;
            if (d.Parameters.ContainsKey("freq"))
            {
                Int32.TryParse(d.Parameters["freq"], out freq);
            }
            if (d.Parameters.ContainsKey("length"))
            {
                Int32.TryParse(d.Parameters["length"], out length);
            }
            CallOnTonePlayed(freq, length);
            // For freq=300 and length=1000 this logs "played 300Hz for 1000ms".
            var log = new OzDetectionLog("played " + freq.ToString() + "Hz for " + length.ToString() + "ms");
            DetectionLogCache.Add(log);
        }

        #endregion

        #endregion

        #region Event

        public event EventHandler<TonePlayedEventArgs> OnTonePlayed;

        private void CallOnTonePlayed(int freq_hz, int duration_ms)
        {
            // Exceptions passed back from raising the event are logged here instead of going back
            // to the code that handled setbuzz_resp.
            OnTonePlayed.Raise(this, new TonePlayedEventArgs(freq_hz, duration_ms), exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnTonePlayed event."));
        }

        #endregion

        #region Help

        public override OzGPC GetHelpGPC()
        {
            var gpc_h = new OzBuzzerController_Help() { Device = this };
            gpc_h.Init();
            return gpc_h;
        }

        /// <summary>
        /// No powers are added beyond the base ones.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
        }
        #endregion

        #region Self Routing        

        /// <summary>
        /// Process the messages containing commands.
        /// </summary>
        /// <param name="routedEnv">Contains all the informations about the message processing.</param>
        /// <returns>If the message processing was succesfull than the value is ProcContinue otherwise ProcTerminate.</returns>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // The checks run in a fixed order and the first match wins: on patterns, then off
            // patterns, then a single integer, then "frequency, duration".
            string msg = routedEnv.Message.Text;

            foreach (var p in OzMH_SwitchController.OnPatterns)
            {
                if (Regex.Match(msg, p, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase).Success)
                {
                    // "on" plays a fixed 1700 Hz tone with no duration, so it keeps sounding until
                    // the next command.
                    this.PlayTone(1700);
                    return OzProcResult.ProcContinue;
                }
            }
            foreach (var p in OzMH_SwitchController.OffPatterns)
            {
                if (Regex.Match(msg, p, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase).Success)
                {
                    // "off" sends frequency 0 with length 0.
                    this.PlayTone(0,0);
                    return OzProcResult.ProcContinue;
                }
            }
            int frequency; //A number in the parameter
            // A message that is one whole integer is taken as a frequency with no duration.
            if (Int32.TryParse(msg, out frequency))
            {
                this.PlayTone(frequency);
                return OzProcResult.ProcContinue;
            }
            else
            {
                if (msg.Contains(","))
                {
                    string[] p = msg.Split(',');
                    // The split must give exactly two parts, so a message with two commas falls
                    // through. The first part must be an integer, and the second is read as a
                    // double in invariant culture.
                    if (p.Length == 2 && Int32.TryParse(p[0].Trim(), out frequency) && OzCommonStrings.TryToDoubleInvariant(p[1].Trim(), out var duration)) //Two numbers separated with camma
                    {
                        // The second number is multiplied by 1000 before sending. For example,
                        // "440, 1.5" plays 440 Hz with length 1500.
                        this.PlayTone(frequency, Convert.ToInt32(duration * 1000));
                        return OzProcResult.ProcContinue;
                    }
                }
            }
            // Messages that match nothing here are left to the base handler.
            return base.In(routedEnv);
        }

        public override string GetHelpMsg()
        {
            // Chat commands of this device are appended to the help text of the base class.
            return base.GetHelpMsg() + @"<B>on</B> - Turn on<BR>
<B>off</B> - Turn off<BR>
<B>0-65535</B> - Frequency of the sound<BR>
<B>0-65535, 0-65535</B> - Frequency of the sound, Duration given in millisec<BR>
                ";
        }

        #endregion

        public override OzGPC GetTestGPC()
        {
            // The test panel is a new instance of the same panel used for the device GUI.
            return new OzGPC_OzBuzzerController(this);
        }

    }
}
