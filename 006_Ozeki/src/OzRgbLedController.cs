/*
 * Drives an RGB LED over a line protocol: SetRgb clamps each channel to 0–255, queues a setrgbled
 * command and logs it, and SetLuminance maps a percentage to a PWM value. In routes text messages:
 * on/off patterns switch the LED, and comma-separated triples, colour names, hex codes and the
 * words darker or lighter set its colour. lastColor keeps the base colour from the last named or
 * hex colour, and its alpha channel serves as a brightness scale that the darker and lighter
 * helpers shrink or grow before scaling the channels. Device responses go through DoDataReceived,
 * which marks the device ready on setrgbled_resp and passes switch responses to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("RGB LED")]
    [OzA_Description("RGB LEDs contain a Red, Green and Blue LED. You can mix any color by using the correct scale of the 3 basic colors.\r\n                        If you grow brightness and keep scale at the same time, you can show the same color even brighter.\r\n                        The brightness of basic colors can be set from 0 to 255. Brightness in Ozeki can be adjusted in absolute numbers\r\n                        or as a percentage. An RGB LED is a perfect tool to show desired colors."
        , Description100 = "RGB LEDs contain 3 LEDs. They can mix colors from Red, Green and Blue LEDs by setting their brightness.")]
    [OzA_Icon("RgbLedControllerTypeIcon.svg", CircuitSymbol = "RgbLedControllerCircuitSymbol.svg")]
    [DataContract(Name = "OzRgbLedController", Namespace = "Ozeki")]
    public class OzRgbLedController : OzSwitchController, IOzHelp
    {
        /// <summary>
        /// RGB holds the last colour set through setColor's name or hex branch; A is used as a
        /// 0–255 brightness scale, where 0 means the colour has not been scaled yet. Colours given
        /// as comma triples in In do not update it.
        /// </summary>
        private OzColor lastColor;

        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // Runs on every load or create, so the brightness scale starts over each time.
            lastColor = OzColor.FromArgbHexa("#808080"); //rgba(128, 128, 128, 0)
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzRgbLedControllerConfig();
        }

        protected override OzGPC_Device InitGUI()
        {
            // InitGUI and GetTestGPC both build an OzGPC_OzRgbLedController for this device.
            return new OzGPC_OzRgbLedController(this);
        }

        public int Red { get; private set; }

        public int Green { get; private set; }

        public int Blue { get; private set; }

        /// <summary>
        /// Integer arithmetic truncates: Pwm 255 gives 100, and Pwm 128 gives 12800 / 255 = 50.
        /// </summary>
        public int Luminance => Pwm * 100 / 255;

        public void SetLuminance(int percent)
        {
            // Out-of-range input is clamped, so -5 becomes 0 and 150 becomes 100.
            percent = LimitToRange(percent, 0, 100);

            //convert luminance percent to pwm
            var pwm = 255 * percent / 100;
            // Integer division truncates, e.g. 50% gives 255 * 50 / 100 = 127, and 100% gives 255.
            SendPwmChange(pwm);
        }

        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "setrgbled_resp":
                        // The device is signalled ready before the response itself is handled.
                        CallOnDeviceReady();
                        SetRgbResp(d);
                        return true;
                    case "setswitch_resp":
                        // Switch responses are handled by the base switch controller.
                        return base.DoDataReceived(d);
                    default:
                        // Unknown commands are logged at Info level and reported as not handled by
                        // returning false.
                        OzLogger.Log(OzHW.LogSource, LogLevel.Info, "RgbLed controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception exception)
            {
                // Any exception from a handler is logged with the command name and turned into
                // false instead of being rethrown.
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        //##############Welcome##############
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=A47vvH&type=OzRgbLedController&pos=2&name=MyRgbLED&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzRgbLedController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyRgbLED")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Only delegates to the base; the attributes above describe the welcome message for
            // the help pages.
            return base.OnWelcome(d);
        }

        //################################SetRgb################################
        [OzA_CommandName("Set LED Color command")]
        [OzA_CommandInfo("Sets the color of the RGB LED by setting the brightness of each LED (red, green and blue).")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setrgbled&red=0&green=0&blue=255&t=0&id=A47vvH")]
        [OzA_DeviceParameter_C("setrgbled")]
        [OzA_DeviceParameter(Parameter = "red", Type = "Byte", Value = "0-255", Functionality = "The rate of red OzColor.")]
        [OzA_DeviceParameter(Parameter = "green", Type = "Byte", Value = "0-255", Functionality = "The rate of green OzColor.")]
        [OzA_DeviceParameter(Parameter = "blue", Type = "Byte", Value = "0-255", Functionality = "The rate of blue OzColor.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetRgb(int red, int green, int blue)
        {
            // Values outside a byte are clamped, e.g. 300 becomes 255 and -1 becomes 0.
            red = LimitToRange(red, 0, 255);
            green = LimitToRange(green, 0, 255);
            blue = LimitToRange(blue, 0, 255);

            var queueItem = new OzPDULineProtocol
            {
                Command = "setrgbled"
            };
            queueItem.Parameters.Add("red", red.ToString());
            queueItem.Parameters.Add("green", green.ToString());
            queueItem.Parameters.Add("blue", blue.ToString());
            // The command is appended to the queue and this method returns without waiting for
            // setrgbled_resp.
            AppendToCommandQ(queueItem);
            // Each channel is written in hex without padding, so red 0, green 0, blue 255 logs as
            // "#00FF".
            DetectionLogCache.Add(new OzDetectionLog($"RGB: #{red:X}{green:X}{blue:X}"));
        }

        //##############SetRgbResp##############
        [OzA_CommandName("Response to Set LED Color command")]
        [OzA_Example("c=setrgbled_resp&red=0&green=0&blue=255&t=3&id=A47vvH")]
        [OzA_DeviceParameter_C("setrgbled", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "red", Type = "Byte", Value = "0-255", Functionality = "The rate of red OzColor.")]
        [OzA_DeviceParameter(Parameter = "green", Type = "Byte", Value = "0-255", Functionality = "The rate of green OzColor.")]
        [OzA_DeviceParameter(Parameter = "blue", Type = "Byte", Value = "0-255", Functionality = "The rate of blue OzColor.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetRgbResp(OzPDULineProtocol d)
        {
        }

        //--------------------------------------------- Help ---------------------------------------------

        public override OzGPC GetHelpGPC()
        {
            // The device is assigned before Init so that the help page is built for this
            // controller.
            var help = new OzRgbLedControllerHelp
            {
                Device = this
            };
            help.Init();
            return help;
        }

        /// <summary>
        /// Accepts "darker", "lighter" (any case), a colour name, or hex digits with or without '#'. Any
        /// exception returns Reject.
        /// </summary>
        private OzProcResult setColor(string stringRep)
        {
            try
            {
                OzColor col;
                // Matching is done on a lower-case copy, so "Darker" and "LIGHTER" work; a null
                // string throws here and the catch returns Reject.
                switch (stringRep.ToLowerInvariant())
                {
                    case "darker":
                        col = makeLastColorDarker();
                        // The darker and lighter branches change only lastColor's alpha, not its
                        // RGB, so repeated calls keep scaling the same base colour.
                        SetRgb(col.R, col.G, col.B);
                        return OzProcResult.Deliver;
                    case "lighter":
                        col = makeLastColorLighter();
                        SetRgb(col.R, col.G, col.B);
                        return OzProcResult.Deliver;
                    default:
                        // A colour name is tried first; otherwise all leading '#' are removed and
                        // one is added back, so "ff0000", "#ff0000" and "##ff0000" all parse as
                        // "#ff0000".
                        if (!OzColorTypeConverter.convertFromColorName(stringRep, out col))
                        {
                            col = OzColor.FromArgbHexa("#" + stringRep.TrimStart('#'));
                        }

                        SetRgb(col.R, col.G, col.B);
                        // Only this branch replaces the stored base colour; lastColor is updated
                        // after the command has been queued.
                        lastColor = col;
                        return OzProcResult.Deliver;
                }
            }
            catch
            {
                return OzProcResult.Reject;
            }
        }

        private OzColor makeLastColorDarker()
        {
            OzColor col;
            col = new OzColor();
            // for the RgbLed the lastColor alpha is 0 because the controller sends back 0 when it receives our message
            if (lastColor.A == 0)
            {
                // Trace from an unscaled colour: A becomes 10, then 10 * 0.9 = 9, and a channel of
                // 128 gives 128 * 9 / 255 = 4 after integer division.
                lastColor.A = 10;// rgba(128, 128, 128, 0) is the last color in this case, so we set alpha to 10 to make it darker
            }

            // The cast truncates, so 9 becomes 8 and 1 becomes 0; an alpha of 0 is treated as
            // unscaled on the next call and restarts at 10.
            lastColor.A = (byte)(lastColor.A * 0.9);// we take the previously set alpha and make it darker by 10%. The original color is brightness so make it darker, we multiply with alpha
            col.A = lastColor.A;
            col.R = (byte)(lastColor.R * lastColor.A / 255);
            col.G = (byte)(lastColor.G * lastColor.A / 255);
            col.B = (byte)(lastColor.B * lastColor.A / 255);
            return col;
        }

        /// <summary>
        /// Raises the brightness scale by 12% (at least one step), rounded and capped at 255, then scales each stored
        /// channel by it. For example, 100 becomes 112, and 240 would be 268.8, so it is capped at
        /// 255.
        /// </summary>
        private OzColor makeLastColorLighter()
        {
            OzColor col;
            col = new OzColor();
            // alpha 0 means the stored colour has not been scaled, so it is already at full brightness
            if (lastColor.A == 0)
            {
                // From an unscaled colour, Max(256, 286) is capped at 255, so "lighter" keeps full
                // brightness.
                lastColor.A = 255;
            }

            // Math.Max picks the double overload here and the result is capped at 255 before the
            // byte cast, so it cannot wrap; e.g. A 1 gives Max(2, 1) = 2, and A 9 gives
            // Round(10.08) = 10.
            lastColor.A = (byte)Math.Min(255, Math.Max(lastColor.A + 1, Math.Round(lastColor.A * 1.12)));// the lastColor previously set alpha is calculated before the next lines because we dont want to recalculate alpha wth a new value every time we use these lines. if we start to use it as brightness next time we would recalculate it.
            col.A = lastColor.A;
            // Int arithmetic on byte operands, e.g. R 200 with A 112 gives 22400 / 255 = 87.
            col.R = (byte)(lastColor.R * lastColor.A / 255);

            col.G = (byte)(lastColor.G * lastColor.A / 255);
            col.B = (byte)(lastColor.B * lastColor.A / 255);
            return col;
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();
        }

        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // The message is trimmed, and each pattern below is matched case-insensitively and
            // culture-invariantly.
            var message = routedEnv.Message.Text.Trim();
            // On-patterns are tried before off-patterns, so a message matching both switches the
            // LED on.
            foreach (var onPattern in OzMH_SwitchController.OnPatterns)
            {
                var match = System.Text.RegularExpressions.Regex.Match(message, onPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                if (match.Success)
                {
                    SendSwitchOnOff(true);
                    // After switching on, brightness is set to 100%, which sends PWM 255.
                    SetLuminance(100);
                    return OzProcResult.Deliver;
                }
            }

            foreach (var offPattern in OzMH_SwitchController.OffPatterns)
            {
                var match = System.Text.RegularExpressions.Regex.Match(message, offPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                if (match.Success)
                {
                    SendSwitchOnOff(false);
                    return OzProcResult.Deliver;
                }
            }

            // A comma marks a decimal "r, g, b" triple; it is checked before setColor so the
            // triple is not read as a name or hex code.
            if (message.Contains(","))
            {
                var color = OzGPC_ColorPicker.FromToString(message);
                // A Transparent result from the parser is taken as a parse failure and the message
                // is rejected.
                if (color == OzColor.Transparent)
                {
                    return OzProcResult.Reject;
                }

                SetRgb(color.R, color.G, color.B);
                return OzProcResult.Deliver;
            }

            // setColor queues the colour when it can parse the text; the returned result comes
            // from base.In.
            setColor(message);
            return base.In(routedEnv);
        }

        public override string GetHelpMsg()
        {
            return "Available commands:< BR >\r\n" +
                   "-----------------------------<BR>\r\n" +
                   "<B>help</B><BR>\r\n" +
                   "<B>on</B> - Switch on<BR>\n" +
                   "<B>off</B> - Switch off<BR>\n" +
                   "<B>0-255, 0-255, 0-255</B> - Decimal color code<BR>\n" +
                   "<B>#RRGGBB</B> - Hex color code<BR>\n" +
                   "<B>color name</B> - String";
        }

        public override OzGPC GetTestGPC()
        {
            // Returns a new GPC instance on every call.
            return new OzGPC_OzRgbLedController(this);
        }
    }
}
