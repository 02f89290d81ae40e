/*
 * Drives a character LCD over a serial line-protocol link and mirrors its state. Public commands
 * such as Write, SetPosition or SetBlink build a PDU and append it to the command queue, and they
 * change no local state themselves. Replies come back through DoDataReceived, which dispatches by
 * command name to a handler that updates the cursor, size or on/off properties and raises the
 * matching event. Callers use 1-based rows and columns, while the wire uses 0-based ones. In
 * routes text messages: bang commands toggle features, and any other text clears the screen and is
 * written line by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The icon, name and description attributes attach metadata to the device type, and the
    /// DataContract name fixes the serialized type name as OzLcdController in the Ozeki namespace.
    /// </summary>
    [OzA_Icon("LcdControllerTypeIcon.svg", CircuitSymbol = "LcdControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("LCD Display")]
    [OzA_Description(@"HD44780 character LCD displays are monochrome visualisation devices.
                        You can get them in 16x1, 16x2 and 20x4 dimensions, which represents columns x rows.
                        It is able to display 240 different built in characters, but you can create your own characters if you wish.
                        Set the cursor anywhere and display character strings or clear display anytime.
                        The backlight can be turned on or off depending on your choice.")]
    [DataContract(Name = "OzLcdController", Namespace = "Ozeki")]
    public class OzLcdController : OzC_DeviceSerial, IOzHelp
    {
        #region Public consts
        /// <summary>
        /// Holds the same file name as the icon attribute on the class, exposed as a constant.
        /// </summary>
        public const string LcdController_icon = "LcdControllerTypeIcon.svg";
        #endregion

        #region Init device
        /// <summary>
        /// InitGUI and GetTestGPC both return an OzGPC_OzLcdController bound to this controller.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzLcdController(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// These flags change only in the matching response handlers, so they show what the device
        /// last confirmed, not what was last requested.
        /// </summary>
        public bool DisplayState { get; private set; }
        public bool CursorState { get; private set; }
        public bool BlinkState { get; private set; }
        public bool AutoScrollState { get; private set; }
        public int FontSize { get; private set; }
        /// <summary>
        /// RowCount and ColumnCount start at 2 by 16 in init and are replaced when a displaysize
        /// event arrives.
        /// </summary>
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }
        /// <summary>
        /// Cursor positions are 1-based here, while the device reports and expects 0-based row and
        /// column. The response handlers add 1, and SetPosition subtracts 1.
        /// </summary>
        public int CursorRowPosition { get; private set; }
        public int CursorColumnPosition { get; private set; }
        #endregion

        #region Init & Config
        /// <summary>
        /// base.init runs first. The 2-row, 16-column layout and the home cursor at 1, 1 give Write
        /// and SetPosition bounds before any displaysize event arrives.
        /// </summary>
        protected override void init()
        {
            base.init();
            RowCount = 2;
            ColumnCount = 16;
            CursorRowPosition = 1;
            CursorColumnPosition = 1;
        }

        /// <summary>
        /// Replaces the configuration with a fresh OzLcdControllerConfig.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzLcdControllerConfig();
        }
        #endregion

        #region Process DataReceived
        /// <summary>
        /// Dispatches one parsed reply by its command name. Returns true for the ten known
        /// commands, and false for an unknown command or when a handler throws; in both cases the
        /// command name is logged. Every known command signals readiness, either here before its
        /// handler or inside it (WriteResp, ClearDisplayResp).
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    // CallOnDeviceReady runs before the size is applied, so readiness listeners
                    // still see the defaults from init.
                    case "displaysize":
                        CallOnDeviceReady();
                        DisplaySizeEvent(d);
                        return true;
                    case "write_resp":
                        WriteResp(d);
                        return true;
                    case "cleardisplay_resp":
                        ClearDisplayResp();
                        return true;
                    case "returnhome_resp":
                        CallOnDeviceReady();
                        ReturnHomeResp();
                        return true;
                    case "setdisplay_resp":
                        CallOnDeviceReady();
                        OnSetDisplay_Resp(d);
                        return true;
                    case "setcursor_resp":
                        CallOnDeviceReady();
                        SetCursorResp(d);
                        return true;
                    case "setblink_resp":
                        CallOnDeviceReady();
                        SetBlinkResp(d);
                        return true;
                    case "setautoscroll_resp":
                        CallOnDeviceReady();
                        SetAutoscrollResp(d);
                        return true;
                    case "setbacklight_resp":
                        CallOnDeviceReady();
                        SetBacklightResp(d);
                        return true;
                    case "setposition_resp":
                        CallOnDeviceReady();
                        SetPositionResp(d);
                        return true;
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Lcd controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception exception)
            {
                // An exception from any handler ends here. It is logged together with the command
                // name, and false is returned.
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occurred during data switching. Command: " + d.Command);
                return false;
            }
        }

        /// <summary>
        /// The attributes on this and the following command methods document the message format of
        /// each command and event.
        /// </summary>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=A47vvH&type=OzLcdController&pos=2&name=MyLCD&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzLcdController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyLCD")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Only defers to the base welcome handling.
            return base.OnWelcome(d);
        }


        [OzA_CommandName("Display Size event")]
        [OzA_CommandInfo("After the welcome message the device sends the LCD's size (rows and columns).")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=displaysize&row=4&column=20&id=A47vvH&t=4")]
        [OzA_DeviceParameter_C("displaysize", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "row",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of rows.")]
        [OzA_DeviceParameter(Parameter = "column",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of columns.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void DisplaySizeEvent(OzPDULineProtocol d)
        {
            // Both keys must be present, or the event is ignored entirely. Each value is parsed on
            // its own, and an unparsable row or column keeps its old property value.
            if (d.Parameters.ContainsKey("row") && d.Parameters.ContainsKey("column"))
            {
                if (int.TryParse(d.Parameters["row"], out int rowCount))
                {
                    RowCount = rowCount;
                }

                if (int.TryParse(d.Parameters["column"], out int columnCount))
                {
                    ColumnCount = columnCount;
                }

                // The event gets the parsed locals, which TryParse sets to 0 on failure, rather
                // than RowCount and ColumnCount. Example: row=4&column=20 sets a 4 by 20 layout
                // and reports 4, 20.
                CallOnDisplaySizeReceived(rowCount, columnCount);
            }
        }
        #endregion

        #region Write
        [OzA_CommandName("Write command")]
        [OzA_CommandInfo("If the cursor is set in a position which is on the LCD sceen. Then this command writes out the message to the LCD screen.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=write&word=test&id=A47vvH&t=0")]
        [OzA_DeviceParameter_C("write")]
        [OzA_DeviceParameter(Parameter = "word",
            Type = "String",
            Value = "Max. 30 chars",
            Functionality = "The text itself, which will be displayed on the screen.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Write(string word)
        {
            // Splits text that would run past the last column. The limit is ColumnCount + 1
            // because the cursor is 1-based: on a 16-column line starting at column 10, at most 7
            // characters fit (columns 10 to 16).
            if ((CursorColumnPosition + word.Length) > (ColumnCount + 1))
            {
                // Example: with ColumnCount 16, cursor column 10 and a 10-character word, 10 + 10
                // = 20 > 17, so splitLen = 17 - 10 = 7. The first 7 characters and the last 3 are
                // then written by separate calls.
                int splitLen = (ColumnCount + 1) - CursorColumnPosition;
                string word1 = word.Substring(0, splitLen);
                string word2 = word.Substring(splitLen, word.Length - splitLen);
                // Each half goes back through Write, so word2 is split again if it is still too
                // long. Both calls measure from the same CursorColumnPosition, which moves only
                // when a write_resp is processed.
                Write(word1);
                Write(word2);
            }
            else
            {
                // A word that fits is sent as a single write PDU, and the device's write_resp
                // later reports where the cursor ended.
                OzPDULineProtocol d = OzPDULineProtocol.CreatePDU("write",
                    new KeyValuePair<string, string>("word", word)
                    );


                // The PDU is only queued here; the cursor update and OnWordDisplayed wait for
                // write_resp.
                AppendToCommandQ(d);
            }
        }
        #endregion

        #region Write Overload
        /// <summary>
        /// Set the cursor in a position and write out a message at this position.
        /// </summary>
        /// <param name="word"> The text you want to write out to the LCD screen.</param>
        public void Write(string word, int row, int column)
        {
            // SetPosition only queues the move, and it silently drops an out-of-range row or
            // column, in which case the text is queued at the current cursor instead. Write splits
            // using CursorColumnPosition, which is updated later when setposition_resp is handled.
            SetPosition(row, column);
            Write(word);
        }
        #endregion

        #region WriteResp
        [OzA_CommandName("Response to Write command")]
        [OzA_Example("c=write_resp&row=1&column=4&word=test&id=A47vvH&t=0")]
        [OzA_DeviceParameter_C("write_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "row",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of rows.")]
        [OzA_DeviceParameter(Parameter = "row",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of columns.")]
        [OzA_DeviceParameter(Parameter = "word",
            Type = "String",
            Value = "Max. 30 chars",
            Functionality = "The text itself, which will be displayed on the screen.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void WriteResp(OzPDULineProtocol d)
        {
            // Signals readiness even when the reply lacks parameters and nothing else changes.
            CallOnDeviceReady();
            // All three keys are needed; without them there is no cursor update and no
            // OnWordDisplayed event.
            if (d.Parameters.ContainsKey("word") &&
                d.Parameters.ContainsKey("row") &&
                d.Parameters.ContainsKey("column"))
            {
                string word = d.Parameters["word"];

                if (int.TryParse(d.Parameters["row"], out int row))
                {
                    // The device reports 0-based positions, and adding 1 converts them to the
                    // 1-based positions callers use. Example: row=1&column=4 gives row 2, column
                    // 5.
                    CursorRowPosition = row + 1;
                }

                if (int.TryParse(d.Parameters["column"], out int column))
                {
                    CursorColumnPosition = column + 1;
                }

                // A column past the last one (a full-width line) wraps to column 1 of the next row,
                // and from the last row to row 1, so Write always measures from a column on screen.
                if (CursorColumnPosition > ColumnCount)
                {
                    // Example with RowCount 2: row 1 goes to 2, and row 2 goes back to 1. RowCount
                    // must be nonzero, otherwise the modulo throws and DoDataReceived logs the
                    // exception.
                    CursorRowPosition = CursorRowPosition % RowCount + 1;
                    CursorColumnPosition = 1;
                }

                // The event carries the cursor after any wrap, not the position where the word
                // started.
                CallOnWordDisplayed(word, CursorRowPosition, CursorColumnPosition);
            }
        }
        #endregion

        #region SetDisplay
        /// <summary>
        /// DisplayOn and DisplayOff only queue the request; DisplayState changes when
        /// setdisplay_resp arrives.
        /// </summary>
        public void DisplayOn()
        {
            SetDisplay(true);
        }
        public void DisplayOff()
        {
            SetDisplay(false);
        }

        [OzA_CommandName("Set Display command")]
        [OzA_CommandInfo("Turns on and off the LCD display.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setdisplay&state=1&t=1&id=A47vvH")]
        [OzA_DeviceParameter_C("setdisplay")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "True turns display on, false turns display off.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetDisplay(bool state)
        {
            OzPDULineProtocol d;
            // The flag is sent as "1" or "0", the same encoding the response handlers test for.
            if (state)
            {
                d = OzPDULineProtocol.CreatePDU("setdisplay",
                    new KeyValuePair<string, string>("state", "1")
                    );
            }
            else
            {
                d = OzPDULineProtocol.CreatePDU("setdisplay",
                    new KeyValuePair<string, string>("state", "0")
                    );
            }

            AppendToCommandQ(d);
        }
        #endregion

        #region SetDisplayResp
        [OzA_CommandName("Response to Set Display command")]
        [OzA_Example("c=setdisplay_resp&state=1&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setdisplay_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "Responds the state ordered by the command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void OnSetDisplay_Resp(OzPDULineProtocol d)
        {
            // Only the exact string "1" means on; any other value is stored as off.
            if (d.Parameters.ContainsKey("state"))
            {
                if (d.Parameters["state"] == "1")
                {
                    DisplayState = true;
                }
                else
                {
                    DisplayState = false;
                }
            }

            // Unlike the other state handlers, this one raises the event even when the state key
            // is missing, and the event then carries the unchanged DisplayState. It is raised
            // inline, with LogException, instead of through a CallOn helper.
            bool state = DisplayState;
            OnDisplayChanged.Raise(this, new DisplayChangedEventArgs(state), (exp) =>
            {
                OzLoggerAdvanced.LogException(OzHW.LogSource, exp, "Error occured during OnDisplayChanged event. Message: ");
            });
        }
        #endregion

        #region Clear
        [OzA_CommandName("Clear Display command")]
        [OzA_CommandInfo("Removes every character from the LCD screen. The ID identifies the screen.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=cleardisplay&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("cleardisplay")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Clear()
        {
            // cleardisplay carries no parameters, and the cursor properties are not reset here or
            // in ClearDisplayResp.
            OzPDULineProtocol d = OzPDULineProtocol.CreatePDU("cleardisplay");

            AppendToCommandQ(d);
        }
        #endregion

        #region ClearResp
        [OzA_CommandName("Response to Clear Display command")]
        [OzA_Example("c=cleardisplay_resp&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("cleardisplay_resp", "Identifies the response.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ClearDisplayResp()
        {
            // Only signals readiness and raises OnDisplayCleared; no local state changes.
            CallOnDeviceReady();
            CallOnDisplayCleared();
        }
        #endregion

        #region SetCursor
        [OzA_CommandName("Set Cursor command")]
        [OzA_CommandInfo("Turn on and off the cursor. You can only write on the LCD if the cursor is set.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setcursor&state=1&t=1&id=A47vvH")]
        [OzA_DeviceParameter_C("setcursor")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "If true the cursor is set, if false there is no cursor. You can only write on the LCD if the cursor is set.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetCursor(bool state)
        {
            OzPDULineProtocol d;
            if (state)
            {
                d = OzPDULineProtocol.CreatePDU("setcursor",
                    new KeyValuePair<string, string>("state", "1")
                );
            }
            else
            {
                d = OzPDULineProtocol.CreatePDU("setcursor",
                    new KeyValuePair<string, string>("state", "0")
                );
            }

            AppendToCommandQ(d);

        }

        /// <summary>
        /// CursorOn, CursorOff and the other On/Off wrappers pass a fixed flag to their Set method.
        /// </summary>
        public void CursorOn()
        {
            SetCursor(true);
        }

        public void CursorOff()
        {
            SetCursor(false);
        }
        #endregion

        #region SetCursorResp
        [OzA_CommandName("Response to Set Cursor command")]
        [OzA_Example("c=setcursor_resp&state=1&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setcursor_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "Responds the state ordered by the command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetCursorResp(OzPDULineProtocol d)
        {
            // Without a state key nothing changes and no event is raised. Any value other than "1"
            // turns the flag off.
            if (d.Parameters.ContainsKey("state"))
            {
                if (d.Parameters["state"] == "1")
                {
                    CursorState = true;
                }
                else
                {
                    CursorState = false;
                }
                CallOnCursorChanged(CursorState);
            }
        }
        #endregion

        #region SetBlink
        [OzA_CommandName("Set Blink command")]
        [OzA_CommandInfo("Turn on or off the LCD blinking.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setblink&state=1&t=1&id=A47vvH")]
        [OzA_DeviceParameter_C("setblink")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "True activates LCD blinking, false deactivates it.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetBlink(bool state)
        {
            OzPDULineProtocol d;
            if (state)
            {
                d = OzPDULineProtocol.CreatePDU("setblink",
                    new KeyValuePair<string, string>("state", "1")
                );
            }
            else
            {
                d = OzPDULineProtocol.CreatePDU("setblink",
                    new KeyValuePair<string, string>("state", "0")
                );
            }

            AppendToCommandQ(d);
        }

        public void BlinkOn()
        {
            SetBlink(true);
        }

        public void BlinkOff()
        {
            SetBlink(false);
        }
        #endregion

        #region SetBlinkResp
        [OzA_CommandName("Response to Set Blink command")]
        [OzA_Example("c=setblink_resp&state=1&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setblink_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "Responds the state ordered by the command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetBlinkResp(OzPDULineProtocol d)
        {
            // Follows the same rule as SetCursorResp: "1" is on and anything else is off, and a
            // missing key leaves BlinkState and the event untouched.
            if (d.Parameters.ContainsKey("state"))
            {
                if (d.Parameters["state"] == "1")
                {
                    BlinkState = true;
                }
                else
                {
                    BlinkState = false;
                }
                CallOnBlinkChanged(BlinkState);
            }
        }
        #endregion

        #region SetPosition
        [OzA_CommandName("Set Position command")]
        [OzA_CommandInfo("Set the position of the cursor. You can add the rows and the colums where you want start writing.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setposition&row=1&column=1&t=1&id=A47vvH")]
        [OzA_DeviceParameter_C("setposition")]
        [OzA_DeviceParameter(Parameter = "row",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of rows.")]
        [OzA_DeviceParameter(Parameter = "column",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of columns.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetPosition(int row, int column)
        {
            // Rows and columns are 1-based and must lie within the current RowCount and
            // ColumnCount. Anything else, including 0, is dropped with no command and no error.
            // With the 2 by 16 default, (3, 1) and (1, 17) are ignored.
            if (row > RowCount || row <= 0 || column > ColumnCount || column <= 0)
            {
                return;
            }

            // Converts to the device's 0-based numbering, so (2, 5) is sent as row=1&column=4.
            OzPDULineProtocol d = OzPDULineProtocol.CreatePDU("setposition",
                new KeyValuePair<string, string>("row", (row - 1).ToString()),
                new KeyValuePair<string, string>("column", (column - 1).ToString())
                );
            AppendToCommandQ(d);
        }
        #endregion

        #region SetPositionResp
        [OzA_CommandName("Response to Set Position command")]
        [OzA_Example("c=setposition_resp&row=1&column=1&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setposition_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "row",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of rows.")]
        [OzA_DeviceParameter(Parameter = "column",
            Type = "Byte",
            Value = "0-255",
            Functionality = "Number of columns.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetPositionResp(OzPDULineProtocol d)
        {
            // Both values must be present and parse as integers, otherwise the reply is ignored.
            // The && chain short-circuits, so the indexer is only reached for keys known to exist.
            if (d.Parameters.ContainsKey("row") &&
                d.Parameters.ContainsKey("column") &&
                (int.TryParse(d.Parameters["row"], out int row) && int.TryParse(d.Parameters["column"], out int column))
                )
            {
                // Converts back to 1-based, so row=0&column=0 puts the cursor at 1, 1.
                CursorRowPosition = row + 1;
                CursorColumnPosition = column + 1;

                CallOnPositionChanged(CursorRowPosition, CursorColumnPosition);

            }
        }
        #endregion

        #region SetAutoscroll
        [OzA_CommandName("Autoscroll command")]
        [OzA_CommandInfo("If Autoscroll is set it and you reach the end of the LCD screen, it pulls up every row by one.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setautoscroll&state=1&t=1&id=A47vvH")]
        [OzA_DeviceParameter_C("setautoscroll")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "True activates autscroll, false deactivates it.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetAutoscroll(bool state)
        {
            OzPDULineProtocol d;
            if (state)
            {
                d = OzPDULineProtocol.CreatePDU("setautoscroll",
                    new KeyValuePair<string, string>("state", "1")
                    );
            }
            else
            {
                d = OzPDULineProtocol.CreatePDU("setautoscroll",
                    new KeyValuePair<string, string>("state", "0")
                    );
            }

            AppendToCommandQ(d);
        }

        public void AutoScrollOn()
        {
            SetAutoscroll(true);
        }

        public void AutoScrollOff()
        {
            SetAutoscroll(false);
        }
        #endregion

        #region SetAutoscrollResp
        [OzA_CommandName("Response to Autoscroll command")]
        [OzA_Example("c=setautoscroll_resp&state=1&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setautoscroll_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "state",
            Type = "Bool",
            Value = "0,1",
            Functionality = "Responds the state ordered by the command.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetAutoscrollResp(OzPDULineProtocol d)
        {
            // Uses the same state rule as the other handlers; AutoScrollState and the event change
            // only when state is present.
            if (d.Parameters.ContainsKey("state"))
            {
                if (d.Parameters["state"] == "1")
                {
                    AutoScrollState = true;
                }
                else
                {
                    AutoScrollState = false;
                }

                CallOnAutoScrollChanged(AutoScrollState);
            }
        }
        #endregion

        #region ReturnHome
        [OzA_CommandName("Return Home command")]
        [OzA_CommandInfo("Sets the cursor to the first row's first character.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=returnhome&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("returnhome")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ReturnHome()
        {
            // returnhome has no parameters, and the cursor properties are reset only when
            // returnhome_resp arrives.
            OzPDULineProtocol d = OzPDULineProtocol.CreatePDU("returnhome");

            AppendToCommandQ(d);
        }
        #endregion

        #region ReturnHomeResp
        [OzA_CommandName("Response to Return Home command")]
        [OzA_Example("c=returnhome_resp&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("returnhome_resp", "Identifies the response.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ReturnHomeResp()
        {
            // Resets the mirrored cursor to 1, 1 without reading any parameters from the reply.
            CursorRowPosition = 1;
            CursorColumnPosition = 1;
            CallOnReturnedHome();
        }
        #endregion

        #region SetBacklight
        [OzA_CommandName("Set Backlight command")]
        [OzA_CommandInfo("Changes LCD illumination to a selected value.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=setbacklight&value=60&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setbacklight")]
        [OzA_DeviceParameter(Parameter = "value",
            Type = "Byte",
            Value = "0-100 (%)",
            Functionality = "Changes the LCD illumination to a selected percentage value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetBacklight(int luminance)
        {
            // The luminance is sent as given. BacklightOn and BacklightOff use 100 and 0, the ends
            // of the documented 0-100 range.
            OzPDULineProtocol d = OzPDULineProtocol.CreatePDU("setbacklight",
                new KeyValuePair<string, string>("value", luminance.ToString())
                );

            AppendToCommandQ(d);
        }

        public void BacklightOn()
        {
            SetBacklight(100);
        }

        public void BacklightOff()
        {
            SetBacklight(0);
        }
        #endregion

        #region SetBacklightResp
        [OzA_CommandName("Response to Set Backlight command")]
        [OzA_Example("c=setbacklight_resp&value=60&id=A47vvH&t=1")]
        [OzA_DeviceParameter_C("setbacklight_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value",
            Type = "Byte",
            Value = "0-100 (%)",
            Functionality = "Changes the LCD illumination to a selected percentage value.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SetBacklightResp(OzPDULineProtocol d)
        {
            // No backlight property is kept. The parsed value only goes to OnBacklightChanged, and
            // a missing or non-numeric value raises nothing.
            if (d.Parameters.ContainsKey("value") && int.TryParse(d.Parameters["value"], out int luminance))
            {
                CallOnBacklightChanged(luminance);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// These events are raised only from the handlers of incoming device messages, so
        /// subscribers hear about confirmed device changes rather than requests.
        /// </summary>
        public event EventHandler<DisplaySizeEventArgs> OnDisplaySizeReceived;
        public event EventHandler<WordDisplayedEventArgs> OnWordDisplayed;
        public event EventHandler<EventArgs> OnDisplayCleared;
        public event EventHandler<EventArgs> OnReturnedHome;
        public event EventHandler<DisplayChangedEventArgs> OnDisplayChanged;
        public event EventHandler<CursorChangedEventArgs> OnCursorChanged;
        public event EventHandler<BlinkChangedEventArgs> OnBlinkChanged;
        public event EventHandler<AutoScrollChangedEventArgs> OnAutoScrollChanged;
        public event EventHandler<BackLightChangedEventArgs> OnBacklightChanged;
        public event EventHandler<PositionChangedEventArgs> OnPositionChanged;
        #endregion

        #region Call Events
        /// <summary>
        /// Each CallOn helper hands Raise a callback that logs a warning naming the event and
        /// giving the exception message.
        /// </summary>
        private void CallOnDisplaySizeReceived(int rowCount, int columnCount)
        {
            OnDisplaySizeReceived.Raise(this, new DisplaySizeEventArgs(rowCount, columnCount), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnDisplaySizeReceived event. Message: " + exception.Message);
            });
        }

        private void CallOnWordDisplayed(string word, int row, int column)
        {
            OnWordDisplayed.Raise(this, new WordDisplayedEventArgs(word, row, column), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnWordDisplayed event. Message: " + exception.Message);
            });
        }

        private void CallOnDisplayCleared()
        {
            OnDisplayCleared.Raise(this, new EventArgs(), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnDisplayCleared event. Message: " + exception.Message);
            });
        }

        private void CallOnReturnedHome()
        {
            OnReturnedHome.Raise(this, new EventArgs(), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnReturnedHome event. Message: " + exception.Message);
            });
        }

        private void CallOnCursorChanged(bool state)
        {
            OnCursorChanged.Raise(this, new CursorChangedEventArgs(state), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnCursorChanged event. Message: " + exception.Message);
            });
        }

        private void CallOnBlinkChanged(bool state)
        {
            OnBlinkChanged.Raise(this, new BlinkChangedEventArgs(state), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnBlinkChanged event. Message: " + exception.Message);
            });
        }

        private void CallOnAutoScrollChanged(bool state)
        {
            OnAutoScrollChanged.Raise(this, new AutoScrollChangedEventArgs(state), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnAutoScrollChanged event. Message: " + exception.Message);
            });
        }

        private void CallOnBacklightChanged(int luminance)
        {
            OnBacklightChanged.Raise(this, new BackLightChangedEventArgs(luminance), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnBacklightChanged event. Message: " + exception.Message);
            });
        }

        private void CallOnPositionChanged(int row, int column)
        {
            OnPositionChanged.Raise(this, new PositionChangedEventArgs(row, column), (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "Error occured during OnPositionChanged event. Message: " + exception.Message);
            });
        }

        #endregion

        #region Help

        /// <summary>
        /// Device is set in the object initializer, so it is in place before Init runs.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            var gpc = new OzLcdController_Help()
            {
                Device = this
            };
            gpc.Init();

            return gpc;
        }
        #endregion

        #region Power

        /// <summary>
        /// Adds nothing to the base power setup.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
        }
        #endregion

        #region In
        /// <summary>
        /// Handles a routed text message. The trimmed, lower-cased text is matched against the bang
        /// commands, and any other text is shown on the display. Apart from the early returns in
        /// the default branch, base.In runs last and its result is returned.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            // Lower-casing is only used for matching; the display path rereads the original text,
            // so its case is kept.
            var inMessage = routedEnv.Message.Text.ToLower().Trim();

            switch (inMessage)
            {
                case "!backlighton":
                    BacklightOn();
                    break;

                case "!backlightoff":
                    BacklightOff();
                    break;

                case "!blinkon":
                    BlinkOn();
                    break;

                case "!blinkoff":
                    BlinkOff();
                    break;

                case "!clear":
                    Clear();
                    break;


                default:
                    var m = routedEnv.Message.Text.Trim();
                    // If the text decodes as a system message, only a MODIFY carrying a CONTENT
                    // parameter is displayed, with that parameter as the text; every other decoded
                    // message goes straight to base.In. Text that does not decode (null) is
                    // displayed as it is.
                    var messg = OzMessageSystem.Decode(m);
                    if (messg != null)
                    {
                        if (messg.Command == "MODIFY")
                        {
                            bool isModified = messg.Params.TryGetValue("CONTENT", out m);
                            if (!isModified)
                            {
                                return base.In(routedEnv);
                            }
                        }
                        else
                        {
                            return base.In(routedEnv);
                        }
                    }

                    // Splits on the literal backslash-r-backslash-n character sequence as well as
                    // on a real platform newline, dropping empty lines. Example: Hi, that literal
                    // sequence, then There yields the two lines Hi and There.
                    var splitArr = m.Split(new[] { "\\r\\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // Clear and ReturnHome are queued ahead of the writes. The local cursor
                    // returns to 1, 1 only once returnhome_resp arrives.
                    Clear();
                    ReturnHome();
                    for (int i = 0; i < splitArr.Length; i++)
                    {
                        // The first line goes at the current cursor, home after ReturnHome. Each
                        // later line is placed at column 1 of its own row, i + 1.
                        if (i == 0 || CursorColumnPosition == 0)
                        {
                            Write(splitArr[i]);
                        }
                        else
                        {
                            // A line past RowCount is rejected by SetPosition and is written at
                            // the current cursor instead. Example on a 2-row display: the third
                            // line's SetPosition(3, 1) is dropped.
                            Write(splitArr[i], i + 1, 1);
                        }
                    }

                    break;
            }

            // Bang commands and displayed text both reach this point after their commands have
            // been queued.
            return base.In(routedEnv);
        }
        #endregion

        #region HelpMsg
        /// <summary>
        /// Appends the five bang commands accepted by In to the base help text.
        /// </summary>
        public override string GetHelpMsg()
        {
            return base.GetHelpMsg() +
                "<B>!backlighton</B> - Turn backlight on<BR>\n" +
                "<B>!backlightoff</B> - Turn backlight off<BR>\n" +
                "<B>!blinkon</B> - Turn blink on<BR>\n" +
                "<B>!blinkoff</B> - Turn blink off<BR>\n" +
                "<B>!clear</B> - Clear the screen<BR>";
        }
        #endregion

        #region Test
        /// <summary>
        /// Returns a new panel of the same type that InitGUI creates.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzLcdController(this);
        }
        #endregion
    }
}
