/*
 * Receives key presses from a capacitive keypad board over serial. DoDataReceived accepts only the
 * 'keycode' command and hands its parameters to KeyboardInfoReceived. That method takes the first
 * character of 'value', raises OnKeyboardInfo and writes a detection log entry. When messaging is
 * enabled each key also goes to the engine as 'Keycode:' plus the character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Keyboard")]
    [OzA_Description
    (
        "MPR121 capacitive touch keypad controller is capable to sense 12 buttons. When you touch a button, the character\r\n                        is sent to this OZEKI software. The 12 characters are numbers (0-9) plus * and #. You can connect the MPR121\r\n                        to your board.",
        Description100 = "MPR121 capacitive touch keypad controller is capable to sense 12 buttons and forward them to this software."
    )]
    [OzA_Icon("OzKeyboardController.svg")]
    [DataContract(Name = "OzKeyboardController", Namespace = "Ozeki")]
    public class OzKeyboardController : OzC_DeviceSerial, IOzHelp
    { 
        public const string Keyboard_Icon = "OzKeyboardController.svg";

        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzKeyboardController(this);
        }

  
        /// <summary>
        /// Returns true only for 'keycode'; other commands and handler exceptions are logged and
        /// return false.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                if (d.Command == "keycode")
                {
                    KeyboardInfoReceived(d.Parameters);
                    return true;
                }

                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Keyboard controller has sent an invalid command. Command: " + d.Command);
                return false;

            }
            catch (Exception ex)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command + ". " + ex.Message);
                return false;
            }
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n                                                            to notify the computer about it's presence.")]
       
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=K4e67Y&type=OzKeyboardController&pos=2&name=MyKeyboard&t=3")]

        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzKeyboardController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyKeyboard")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {

            return base.OnWelcome(d);
        }

        [OzA_CommandName("Keyboard code event")]

        [OzA_CommandInfo("Example")]
        [OzA_Example("c=keycode&value=6&id=K4e67Y&t=1")]

        [OzA_DeviceParameter_C("keycode", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Char", Value = "0-9, *, #", Functionality = "The read keycode.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void KeyboardInfoReceived(Dictionary<string, string> parameters)
        {
            // A PDU without 'value' is ignored silently.
            if (parameters.ContainsKey("value"))
            {
                // Only the first character is kept, so '10' gives '1'. An empty value throws
                // IndexOutOfRangeException, which DoDataReceived catches, logs and reports as
                // false.
                char _keycode = parameters["value"].ToCharArray()[0];
                // The event and engine message come before the detection log entry.
                CallOnKeyboardInfo(_keycode);
                DetectionLogCache.Add(new OzDetectionLog("Key:" + _keycode));
            }
        }

        public event EventHandler<OzAjaxUpdateArgs_Key> OnKeyboardInfo;

        private void CallOnKeyboardInfo(char keycode)
        {
            OzAjaxUpdateArgs_Key args = new OzAjaxUpdateArgs_Key(keycode);
            // The callback logs the message of any exception reported by Raise; forwarding to the
            // engine still follows.
            OnKeyboardInfo.Raise(this, args, exception =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occured during OnKeyboardInfo event. , Message: " + exception.Message);
                return;
            });

            if (MessagingEnabled)
                this.CallMessageEvent_OnKeyboardChanged(keycode);
        }
        public override OzGPC GetHelpGPC()
        {
            OzKeyboardController_Help gpc_help = new OzKeyboardController_Help() 
            { 
                Device = this 
            }; 
            gpc_help.Init();
            return gpc_help;
        }

        /// <summary>
        /// Key '9' becomes the engine text 'Keycode:9'.
        /// </summary>
        public void CallMessageEvent_OnKeyboardChanged(char keycode)
        {
            string str = "Keycode:" + keycode;
            Out_ToEngine(str);
        }

        /// <summary>
        /// Each call builds a new panel that subscribes to this device until disposed.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzKeyboardController(this);
        }
    }

}
