/*
 * Connects the host to an IR transceiver board. Outgoing key codes are queued as 'send' command
 * PDUs. Incoming lines go through DoDataReceived to the 'send_resp' and 'received' handlers. Each
 * handler needs both a 'value' and a 'type' parameter; it writes a detection log entry, raises its
 * .NET event and, when messaging is enabled, passes a 'type_keycode' text to the engine. In parses
 * that same 'type_keycode' form from engine messages into a send call, so the texts it emits can
 * be fed back unchanged to transmit them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_Icon("IR_Transceiver.svg")]
    [OzA_NiceTypeName("IR Transceiver")]
    [OzA_FormHeader(DescriptionLabel = "Setup your IR transceiver device.")]
    [OzA_Description("OzIRTransceiver is capable to encode and transmit as well as receive and decode different type of remote controller signals. \r\n" +
        "        An infrared LED needs to be wired to the microcontroller to transmit signals. To receive signals you should wire an infrared receiver, \r\n" +
        "        for example the 1838B. The most widely used application of this device is to read signals from the most popular remote controller brands.",
        Description100 = "OzIRTransceiver is capable to send or receive messages using remote controller protocols.")]
    public class OzIRTransceiver : OzC_DeviceSerial, IOzHelp
    {  
        /// <summary>
        /// Same file name as the OzA_Icon attribute on the class, exposed as a constant for code
        /// that refers to the icon outside the attribute.
        /// </summary>
        public const string IR_Transceiver_Icon = "IR_Transceiver.svg";

        /// <summary>
        /// Replaces the base configuration with an OzIRTransceiverConfig instance so that later
        /// configuration reads see the IR-specific type.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            base.Config = new OzIRTransceiverConfig();
        }

        /// <summary>
        /// InitGUI and GetTestGPC each build a fresh test panel bound to this device, so every call
        /// yields a separate control.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_IRTransceiver_Test(this);
        }

        /// <summary>
        /// Returns true only for the two commands this device understands. Unknown commands and any
        /// exception thrown inside a handler are logged and reported as false rather than
        /// propagated to the serial layer.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    // Acknowledgement from the board after it transmitted a code; the whole PDU is
                    // passed so the handler can read its parameters.
                    case "send_resp":
                        SendKeyCode_Resp(d);
                        return true; 
                    // Decoded incoming signal; only the parameter dictionary is needed by the
                    // handler.
                    case "received":
                        KeyCodeReceived(d.Parameters);
                        return true;
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.ERROR, "Invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception ex)
            {
               // Only ex.Message is kept in the log line, so the stack trace of a failing handler
               // is not recorded here.
               OzLogger.Log(OzHW.LogSource, LogLevel.ERROR, "Error occured during data switching. Command: " + d.Command + ". " + ex.Message);
               return false;
            }
        }

        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzIRTransceiver")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("e.g. 'MyIRTransmitter_1'")]
        [OzA_DeviceParameter_T]
        [OzA_Example("//transmitter device is ready for use" +
            "<br>\r\n            c=welcome&id=tsCbNw&type=OzIRTransceiver&pos=2&name=MyIRTransmitter_1&t=3" +
            "<br>\r\n            //receiver device is ready for use" +
                "<br>\r\n            c=welcome&id=nDf25g&type=OzIRTransceiver&pos=3&name=MyIRReceiver_1&t=4")]
        [OzA_CommandInfo_Welcome(
            "The welcome message is the first event the device sends\r\n" +
            "                                                            to notify the computer about it's presence."
           )]
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo("Example")]
        public override bool OnWelcome(OzPDULineProtocol d) { return base.OnWelcome(d); }

        /// <summary>
        /// SendKeyCode builds a 'send' PDU with the protocol and hex code and appends it to the
        /// command queue; it returns before the board answers, and the result arrives later as
        /// 'send_resp'.
        /// </summary>
        [OzA_DeviceParameter_C(
          value: "send",
          functionality: "Identifies the command."
          )]
        [OzA_DeviceParameter(
          Parameter = "type (optional parameter)",
          Type = "String",
          Value = "Supported protocol types:" +
                  "<br>rc5, rc6, nec, sony, panasonic, jvc, samsung, whynter, lg, denon",
          Functionality = "The protocol to encode the outgoing signal."
          )]
        [OzA_DeviceParameter(
          Parameter = "value",
          Type = "Unsigned Long Long",
          Value = "HEX e.g.:<br>\r\n" +
                  "                    0xf4d (sony, 12bit)<br>\r\n" +
                  "                    0xe0e0a05f (samsung, 32bit)<br>\r\n" +
                  "                    0xdbdbe0e0a05f (panasonic, 48bit)",
          Functionality = "The keycode that needs to be transmitted."
          )]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        [OzA_Example("c=send&type=samsung&value=0xe0e0a05f&id=tsCbNw&t=0")]
        [OzA_CommandName("'send' command")]
        [OzA_CommandInfo("(Only if you use it as a transmitter. It is not used in other cases.)<br><br>\r\n" +
            "            This command sends any keycode encoded by a selected protocol. If the protocol type is undefined it will use the last set protocol. \r\n" +
            "            The default protocol is Panasonic.")]
        [OzA_CommandInfo("Example")]
        public void SendKeyCode(string type, string keyCode)
        {
            // Each call builds a new PDU, so the two Parameters.Add calls never meet an existing
            // key.
            OzPDULineProtocol p = new OzPDULineProtocol();
            p.Command = "send";
            p.Parameters.Add("type", type);
            p.Parameters.Add("value", keyCode);
            AppendToCommandQ(p);
            // Logged when the command is queued, not when it is transmitted; the matching
            // 'sendresp' entry marks the board's answer.
            DetectionLogCache.Add(new OzDetectionLog("send: t: " + type + " ;k: " + keyCode));
        }
       
        [OzA_DeviceParameter_C(
          value: "send_resp",
          functionality: "Identifies the response."
          )]
        [OzA_DeviceParameter(
          Parameter = "type",
          Type = "String",
          Value = "Supported protocol types:" +
                "<br>rc5, rc6, nec, sony, panasonic, jvc, samsung, whynter, lg, denon" +
                  "<br>('error' if protocol is unkown)",
          Functionality = "The protocol of the outgoing signal. This parameter is always used. An 'error' is sent in the response if the type is not supported."
          )]
        [OzA_DeviceParameter(
          Parameter = "value",
          Type = "Unsigned Long Long",
          Value = "HEX e.g.:<br>\r\n" +
                  "                    0xf4d (sony, 12bit)<br>\r\n" +
                  "                    0xe0e0a05f (samsung, 32bit)<br>\r\n" +
                  "                    0xdbdbe0e0a05f (panasonic, 48bit)",
          Functionality = "The keycode that was transmitted. An 'error' string is sent if the length of the HEX is not supported by the protocol."
          )]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        [OzA_Example("c=send_resp&type=samsung&value=0xe0e0a05f&id=tsCbNw&t=5")]
        [OzA_CommandName("Response to 'send'")]
        [OzA_CommandInfo("(Only if you use it as a transmitter. It is not used in other cases.)<br><br>\r\n" +
            "            After the microcontroller has transferred the infrared signal it will send \r\n" +
            "            this response to your computer.")]
        [OzA_CommandInfo("Example")]
        public void SendKeyCode_Resp(OzPDULineProtocol d)
        {
            // If either parameter is missing the response is dropped silently: no log entry, no
            // event and no engine message.
            string keyCode, type; 
            if(d.Parameters.TryGetValue("value", out keyCode) && d.Parameters.TryGetValue("type", out type))
            {
                DetectionLogCache.Add(new OzDetectionLog("sendresp: t: " + type + " ;k: " + keyCode));
                CallOnSendResponse(keyCode, type);
            }
        }

        [OzA_DeviceParameter_C(
          value: "received",
          functionality: "Identifies the event."
          )]
        [OzA_DeviceParameter(
          Parameter = "type",
          Type = "String",
          Value = "Supported protocol types:<br>\r\n" +
          "            nec, sony, sanyo, mitsubishi, rc5, rc6, panasonic, lg, jvc, samsung, whynter, aiwa_rc_t501, denon",
          Functionality = "The protocol that has successfully decoded the incoming signal. The protocol names are always built from lowercase characters."
          )]
        [OzA_DeviceParameter(
          Parameter = "value",
          Type = "Unsigned Long Long",
          Value = "HEX e.g.:<br>\r\n" +
          "            0xf4d (sony, 12 bit)<br>\r\n" +
          "            0xe0e0a05f (samsung, 32 bit)<br>\r\n" +
          "            0xdbdbe0e0a05f (panasonic, 48 bit)",
          Functionality = "The keycode decoded from the currently received signal."
          )]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]
        [OzA_Example("c=received&type=samsung&value=0xe0e0a05f&id=nDf25g&t=6")]
        [OzA_CommandName("'received' event")]
        [OzA_CommandInfo("(Only if you use it as a receiver. It is not used in other cases.)<br><br>\r\n" +
            "            This event is called every time a remote controller keycode is received by the infrared receiver. \r\n" +
            "            The IR needs to be connected to the microcontroller.")]
        [OzA_CommandInfo("Example")]
        public void KeyCodeReceived(Dictionary<string, string> parameters)  
        {
            // Both locals are overwritten by TryGetValue; because of &&, 'type' is only looked up
            // once 'value' was found, and nothing happens unless both exist.
            string keyCode = "", type=""; 
            if(parameters.TryGetValue("value", out keyCode) && parameters.TryGetValue("type", out type))
            {
                DetectionLogCache.Add(new OzDetectionLog("received: t: " + type + " ;k: " + keyCode));
                // Raises the event and forwards to the engine in that order, after the detection
                // log entry has been written.
                CallOnKeyCodeReceived(keyCode, type);
            }
        }

        /// <summary>
        /// Raised after the board confirms a transmission; args carry the hex key code and protocol
        /// name exactly as the board sent them.
        /// </summary>
        public event EventHandler<OzIRTransceiverArgs> OnSendResponse;
        public event EventHandler<OzIRTransceiverArgs> OnKeycodeReceived;

        /// <summary>
        /// Shared tail of the send-response path: local subscribers first, then the engine message
        /// when messaging is enabled.
        /// </summary>
        private void CallOnSendResponse(string keyCodeHex, string type)
        {
            // The callback logs any exception reported by Raise, so a failing subscriber does not
            // stop the engine forwarding below.
            OnSendResponse.Raise(this,new OzIRTransceiverArgs(keyCodeHex,type),exception=>{
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnSendResponse event.");
            });

            if (MessagingEnabled)
            {
                CallMessageEvent_SendResp(keyCodeHex, type);
            }
        }

        /// <summary>
        /// Same two-step order as CallOnSendResponse, used for decoded incoming signals.
        /// </summary>
        private void CallOnKeyCodeReceived(string keyCodeHex, string type)
        {
            OnKeycodeReceived.Raise(this,new OzIRTransceiverArgs(keyCodeHex,type),exception=>{
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception,"Error occured during OnKeyCodeReceived event.");
            });
            if (MessagingEnabled)
            {
                CallMessageEvent_OnKeyCodeReceived(keyCodeHex, type);
            }
        }

        /// <summary>
        /// The help object needs its Device set before Init, since Init runs with that reference in
        /// place.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzIRTransceiverHelp help = new OzIRTransceiverHelp();
            help.Device = this;
            help.Init();
            return help;
        }

        /// <summary>
        /// Engine text is split on '_': 'samsung_0xe0e0a05f' gives type 'samsung' and code
        /// '0xe0e0a05f'. Pieces after the second are ignored, and text without '_' is passed to the
        /// base handler.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string[] parameters = task.Message.Text.ToString().Split('_');
            if (parameters.Length > 1)
            {
            SendKeyCode(parameters[0].Trim(),parameters[1].Trim());
            return OzProcResult.OK;
            }
            else
            return base.In(task);
        }

        public void CallMessageEvent_SendResp(string keyCodeHex, string type)
        {
            // Type comes first, matching the order In expects, e.g. 'samsung' and '0xe0e0a05f'
            // become 'samsung_0xe0e0a05f'.
            string msg = type + "_" + keyCodeHex;
            Out_ToEngine(msg);
        }

        public void CallMessageEvent_OnKeyCodeReceived(string keyCodeHex, string type)
        {
            string msg = type + "_" + keyCodeHex;
            Out_ToEngine(msg);
        }


        public override OzGPC GetTestGPC()
        {
            return new OzGPC_IRTransceiver_Test(this);
        }

    }
}
