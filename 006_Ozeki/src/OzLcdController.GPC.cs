/*
 * Builds a web control panel for an LCD controller device and mirrors the device's events in a
 * grid of cells that stands for the screen. Buttons, text boxes and a 0 to 100 slider call the
 * controller's methods. The controller's events come back into the handlers, which log them and
 * update the grid, its highlighted cursor cell and the luminance label. GetTestGPC must run before
 * the grid exists: it builds the rows of controls, then CreateTable inserts a grid sized from the
 * row and column counts cached in the constructor. Handlers that touch the grid check for it
 * first, and Dispose detaches every handler under a lock.
 */
using System;
using System.Linq;

namespace Ozeki 
{
    #region EventArgs
    /// <summary>
    /// Carries the luminance sent with a backlight change; the panel shows it in its luminance
    /// label and log.
    /// </summary>
    public class BackLightChangedEventArgs : EventArgs
    {
        public int Luminance { get; private set; }

        public BackLightChangedEventArgs(int luminance)
        {
            Luminance = luminance;
        }
    }

    /// <summary>
    /// Carries the new on/off state of autoscroll; the panel only logs it.
    /// </summary>
    public class AutoScrollChangedEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public AutoScrollChangedEventArgs(bool state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Carries the new on/off state of cursor blinking; the panel only logs it.
    /// </summary>
    public class BlinkChangedEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public BlinkChangedEventArgs(bool state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Carries the new on/off state of the cursor; the panel only logs it.
    /// </summary>
    public class CursorChangedEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public CursorChangedEventArgs(bool state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Carries the new on/off state of the display; the panel only logs it.
    /// </summary>
    public class DisplayChangedEventArgs : EventArgs
    {
        public bool State { get; private set; }

        public DisplayChangedEventArgs(bool state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Carries a row count and a column count together.
    /// </summary>
    public class DisplaySizeEventArgs : EventArgs
    {
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }

        public DisplaySizeEventArgs(int rowCount, int columnCount)
        {
            RowCount = rowCount;
            ColumnCount = columnCount;
        }
    }

    /// <summary>
    /// Carries a 1-based cursor cell, which the panel highlights through SetActiveTD.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public int Row { get; private set; }
        public int Column { get; private set; }

        public PositionChangedEventArgs(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    /// <summary>
    /// Carries written text with a row and column; the panel treats that position as the cell just
    /// past the last character and fills the grid backwards from it.
    /// </summary>
    public class WordDisplayedEventArgs : EventArgs
    {
        public string Word { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }

        public WordDisplayedEventArgs(string word, int row, int column)
        {
            Word = word;
            Row = row;
            Column = column;
        }
    }

    #endregion

    public class OzGPC_OzLcdController : OzGPC_Device
    {
        #region vars

        /// <summary>
        /// Grid size is copied from the controller once, at construction. CreateTable and the
        /// wrap-around in word display both use it, so later changes on the controller are not seen
        /// here.
        /// </summary>
        int _rowCount, _columnCount;
        OzGPC_List _mainList;
        OzGPC_Table _table;
        /// <summary>
        /// Cell currently painted as the cursor; null until SetActiveTD first finds a cell in
        /// range.
        /// </summary>
        OzGPC_TableData _activeTD;
        OzGPC_TextBox _tbWord;
       
        OzGPC_Button _btWrite;
        OzGPC_Button _btReturnHome;

        OzGPC_Button _btDisplayOn;
        OzGPC_Button _btDisplayOff;

        OzGPC_Button _btCursorOn;
        OzGPC_Button _btCusorOff;

        OzGPC_Button _btBlinkOn;
        OzGPC_Button _btBlinkOff;

        OzGPC_Button _btAutoScrollOn;
        OzGPC_Button _btAutoScrollOff;

        OzGPC_Button _btBacklightOn;
        OzGPC_Button _btBacklightOff;

        /// <summary>
        /// Slider from 0 to 100 that sets the backlight; the on and off buttons move it to its two
        /// ends.
        /// </summary>
        OzGPC_TimelineNavigator _luminanceNavigator;
        OzGPC_Label _lbLuminance;

        OzGPC_TextBox _tbRow;
        OzGPC_TextBox _tbColumn;

        OzGPC_Button _btSetPosition;
        #endregion

        public OzLcdController LcdController { get; set; }

        /// <summary>
        /// Subscribes to all nine controller events here, so they can arrive before GetTestGPC
        /// builds the controls. Handlers that need those controls therefore check _table first.
        /// </summary>
        public OzGPC_OzLcdController(OzLcdController lcdControllerInstance) : base(lcdControllerInstance)
        {
            LcdController = lcdControllerInstance;

            //add event handlers
            LcdController.OnWordDisplayed += _lcdController_WordDisplayed;
            LcdController.OnDisplayCleared += _lcdController_DisplayCleared;
            LcdController.OnReturnedHome += _lcdController_ReturnedHome;
            LcdController.OnAutoScrollChanged += _lcdController_AutoScrollChanged;
            LcdController.OnBlinkChanged += _lcdController_BlinkChanged;
            LcdController.OnCursorChanged += _lcdController_CursorChanged;
            LcdController.OnDisplayChanged += _lcdController_DisplayChanged;
            LcdController.OnBacklightChanged += _lcdController_OnBacklightChanged;
            LcdController.OnPositionChanged += _lcdController_PositionChanged;
            _rowCount = LcdController.RowCount;
            _columnCount = LcdController.ColumnCount;
        }

        #region GPC EventHandlers

        #region LcdController

        /// <summary>
        /// Raised by the slider. e.Index is the slider position; it is echoed to the label and
        /// converted to int for SetBacklight, so position 42 sets luminance 42.
        /// </summary>
        private void LuminanceNavigator_OnClick(object sender, TimelineNavigatorEventArgs e)
        {
            _lbLuminance.Text = e.Index.ToString();
            _lbLuminance.Refresh();
            LcdController.SetBacklight(Convert.ToInt32(e.Index));
        }

        /// <summary>
        /// Turns the backlight off and moves the slider to 0 to match. The label is left to the
        /// backlight-changed handler.
        /// </summary>
        private void BacklightOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.BacklightOff();
            _luminanceNavigator.Value = 0;
            _luminanceNavigator.Refresh();
        }

        /// <summary>
        /// Turns the backlight on and moves the slider to its top, 100, to match.
        /// </summary>
        private void BacklightOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.BacklightOn();
            _luminanceNavigator.Value = 100;
            _luminanceNavigator.Refresh();
        }

        private void _btSetPosition_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            int row, column;

            // Sends the position only when both boxes parse as integers; otherwise the click does
            // nothing. The numbers are passed as typed, with no range check here.
            if (int.TryParse(_tbRow.Value, out row) && int.TryParse(_tbColumn.Value, out column))
            {
                LcdController.SetPosition(row, column);
            }
        }

        private void _btAutoScrollOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.AutoScrollOff();
        }

        private void _btAutoScrollOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.AutoScrollOn();
        }

        private void _btBlinkOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.BlinkOff();
        }

        private void _btBlinkOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.BlinkOn();
        }

        private void _btCusorOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.CursorOff();
        }

        private void _btCursorOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.CursorOn();
        }

        private void _btDisplayOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.DisplayOff();
        }

        private void _btDisplayOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.DisplayOn();
        }

        private void _btReturnHome_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            LcdController.ReturnHome();
        }

        private void _btWrite_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The text box content is sent as is, including an empty string.
            string word = _tbWord.Value;
            LcdController.Write(word);
        }

        #endregion

        #endregion

        #region private functions

        /// <summary>
        /// Builds the row-by-column grid that stands for the display and inserts it into _mainList,
        /// so _mainList must already exist. Each cell gets a right and bottom border and the table
        /// gets left and top ones, so with collapsed borders every grid line is drawn once. The
        /// cursor starts at cell 1,1.
        /// </summary>
        private void CreateTable(int row, int column)
        {
            _table = new OzGPC_Table(row, column);
            // The table's overall size is fixed and does not follow the row and column counts;
            // only each cell is set to 20px.
            _table.CSS.Box.Width = "320px";
            _table.CSS.Box.Height = "40px";
            _table.CSS.Table.BorderCollapse = TableBorderCollapse.Collapse;

            _table.CSSUpdate();

            foreach (OzGPC_TableRow rw in _table.Records)
            {
                foreach (OzGPC_TableData td in rw.Data)
                {
                    OzGPC gpc = td;
                    gpc.CSS.Border.Right = "1px solid black";
                    gpc.CSS.Border.Bottom = "1px solid black";
                    gpc.CSS.Box.Width = "20px";
                    gpc.CSS.Box.Height = "20px";

                    gpc.CSSUpdate();
                }
            }

            _table.CSS.Border.Left = "1px solid black";
            _table.CSS.Border.Top = "1px solid black";
            _table.RefreshStyle();

            // The highlight is set before the table is shown, so the first render already marks
            // cell 1,1.
            SetActiveTD(1, 1);

            // Inserted at index 1 rather than appended, so it does not land after the Response
            // label.
            _mainList.Insert(1,_table, "auto", "auto");
            _mainList.Refresh();

        }

        /// <summary>
        /// Moves the highlight to a 1-based cell. If the target is outside the table, or the table
        /// is not created yet (GetTestGPC has not run), it is skipped.
        /// </summary>
        void SetActiveTD(int row, int column)
        {
            if (_table == null)
                return;

            // First call: there is no old cell to clear, so only the target is painted.
            if (_activeTD == null)
            {
                // The bounds test uses the 1-based inputs: for a 2-row table, row 2 passes (2 > 1)
                // and row 3 does not (2 > 2 is false).
                if (_table.Records.Count > row - 1 && _table.Records[row - 1].Data.Count > column - 1)
                {
                    _activeTD = _table.Records[row - 1].Data[column - 1];
                    _activeTD.CSS.Background.Color = OzColor.DodgerBlue;
                    _activeTD.RefreshStyle();
                }
            }
            else
            {
                // The old cell is cleared and refreshed before the move. If the new target is out
                // of range, no cell stays highlighted while _activeTD still refers to the old, now
                // white cell.
                _activeTD.CSS.Background.Color = OzColor.White;
                _activeTD.RefreshStyle();
                _activeTD.Refresh();
                if (_table.Records.Count > row - 1 && _table.Records[row - 1].Data.Count > column - 1)
                {
                    _activeTD = _table.Records[row - 1].Data[column - 1];
                    _activeTD.CSS.Background.Color = OzColor.DodgerBlue;
                    _activeTD.RefreshStyle();
                }
            }

            // Refreshes the newly painted cell, or the old one again when the target was out of
            // range.
            if(_activeTD != null)
                _activeTD.Refresh();
        }

        #endregion

        #region LcdController EventHandlers

        void _lcdController_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Logs the move and highlights the new cell; SetActiveTD itself does nothing before
            // the table exists.
            int row = e.Row, column = e.Column;
            AppendEvent("Cursor position changed: row: "+row+" and column: "+ column);
            SetActiveTD(row, column);
        }

        void _lcdController_DisplayChanged(object sender, DisplayChangedEventArgs e)
        {
            AppendEvent("Display changed: "+e.State);
        }

        void _lcdController_OnBacklightChanged(object sender, BackLightChangedEventArgs e)
        {
            // Returns early before GetTestGPC, because the label is created along with the grid's
            // page. The slider is not moved here.
            if (_table == null)
                return;

            int luminance = e.Luminance;
            _lbLuminance.Text = luminance.ToString();
            _lbLuminance.Refresh();
            AppendEvent("Luminance changed: " + luminance);
        }

        void _lcdController_CursorChanged(object sender, CursorChangedEventArgs e)
        {
            AppendEvent("Cursor changed: "+e.State);
        }

        void _lcdController_BlinkChanged(object sender, BlinkChangedEventArgs e)
        {
            AppendEvent("Blink changed: "+e.State);
        }

        void _lcdController_AutoScrollChanged(object sender, AutoScrollChangedEventArgs e)
        {
            AppendEvent("Autoscroll changed: "+e.State);
        }

        /// <summary>
        /// Home is shown as cell 1,1.
        /// </summary>
        void _lcdController_ReturnedHome(object sender, EventArgs e)
        {
            AppendEvent("Returned to home");
            SetActiveTD(1, 1);
        }

        /// <summary>
        /// Empties every cell by giving it a new blank label, then redraws the table once. The
        /// highlight stays where it was.
        /// </summary>
        void _lcdController_DisplayCleared(object sender, EventArgs e)
        {
            if (_table == null)
                return;

            foreach (OzGPC_TableRow rw in _table.Records)
            {
                foreach (OzGPC_TableData td in rw.Data)
                {
                    td.Element = new OzGPC_Label();
                }
            }
            _table.Refresh();
            AppendEvent("Display cleared");
        }

        /// <summary>
        /// Highlights the reported position, then writes the word backwards from the cell just
        /// before it. The grid is treated as a ring, so text that runs past column 1 continues at
        /// the end of the row above, and past row 1 at the last row.
        /// </summary>
        void _lcdController_WordDisplayed(object sender, WordDisplayedEventArgs e)
        {
            if (_table == null)
                return;

            string word = e.Word;
            int row = e.Row, column = e.Column;

            SetActiveTD(row,column);

            AppendEvent("Word changed: word: " + word + " row: " + row + " column: " + column);

            // Trace on a 2-row, 16-column grid, with word "abc" reported at row 2, column 2. 'c'
            // goes to row 2, column 1. For 'b', column is 1, so it wraps to 17 and row goes to 1,
            // and 'b' lands at row 1, column 16. 'a' lands at row 1, column 15. An empty word
            // writes nothing.
            for (int i = word.Length - 1; i >= 0; i--)
            {
                char character = word[i];
                // Reaching column 1 sets the column to one past the last, on the previous row or
                // on the last row from row 1, so the pre-decrement below lands on the last column.
                if (column == 1)
                {
                    column = _columnCount + 1;
                    if (row == 1)
                    {
                        row = _rowCount;
                    }
                    else
                        row--;
                }
                // --column moves the 1-based position one cell left, and the extra -1 turns it
                // into a 0-based index.
                _table.Records[row - 1].Data[--column - 1].Element = new OzGPC_Label(character.ToString());
            }
            // One refresh after all characters, instead of one per cell.
            _table.Refresh();
        }

        #endregion

        public override void Dispose()
        {
            // IsDisposed is checked before and again inside the lock, so two racing calls run the
            // teardown once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Detaches from the controller first, then from each control. The controls are
                // null when GetTestGPC never ran, which is why each one is checked.
                if (LcdController != null)
                {
                    //remove event handlers
                    LcdController.OnWordDisplayed -= _lcdController_WordDisplayed;
                    LcdController.OnDisplayCleared -= _lcdController_DisplayCleared;
                    LcdController.OnReturnedHome -= _lcdController_ReturnedHome;
                    LcdController.OnAutoScrollChanged -= _lcdController_AutoScrollChanged;
                    LcdController.OnBlinkChanged -= _lcdController_BlinkChanged;
                    LcdController.OnCursorChanged -= _lcdController_CursorChanged;
                    LcdController.OnDisplayChanged -= _lcdController_DisplayChanged;
                    LcdController.OnBacklightChanged -= _lcdController_OnBacklightChanged;
                    LcdController.OnPositionChanged -= _lcdController_PositionChanged;
                    // Dropped after unsubscribing, so the panel keeps no reference to the
                    // controller.
                    LcdController = null;
                }

                if (_btWrite != null)
                    _btWrite.JS.OnClick -= _btWrite_OnClick;

                if (_btDisplayOn != null)
                    _btDisplayOn.JS.OnClick -= _btDisplayOn_OnClick;

                if (_btDisplayOff != null)
                    _btDisplayOff.JS.OnClick -= _btDisplayOff_OnClick;

                if (_btCursorOn != null)
                    _btCursorOn.JS.OnClick -= _btCursorOn_OnClick;

                if (_btCusorOff != null)
                    _btCusorOff.JS.OnClick -= _btCusorOff_OnClick;

                if (_btBlinkOn != null)
                    _btBlinkOn.JS.OnClick -= _btBlinkOn_OnClick;

                if (_btBlinkOff != null)
                    _btBlinkOff.JS.OnClick -= _btBlinkOff_OnClick;

                if (_btAutoScrollOn != null)
                    _btAutoScrollOn.JS.OnClick -= _btAutoScrollOn_OnClick;

                if (_btAutoScrollOff != null)
                    _btAutoScrollOff.JS.OnClick -= _btAutoScrollOff_OnClick;

                if (_btBacklightOn != null)
                    _btBacklightOn.JS.OnClick -= BacklightOn_OnClick;

                if (_btBacklightOff != null)
                    _btBacklightOff.JS.OnClick -= BacklightOff_OnClick;

                if (_luminanceNavigator != null)
                    _luminanceNavigator.OnClick -= LuminanceNavigator_OnClick;

                if (_btSetPosition != null)
                    _btSetPosition.JS.OnClick -= _btSetPosition_OnClick;

                if (_btReturnHome != null)
                    _btReturnHome.JS.OnClick -= _btReturnHome_OnClick;

                // The base teardown runs last, still inside the lock.
                base.Dispose();
            }
        }

        #region testgpcLists
        /// <summary>
        /// Each list builder makes one horizontal row of controls, creates the fields it fills and
        /// attaches the click handlers that Dispose later detaches. Only GetTestGPC calls them.
        /// </summary>
        OzGPC listWrite()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _tbWord = new OzGPC_TextBox("word", "", "");

            _btWrite = new OzGPC_Button("Write");
            _btWrite.JS.OnClick += _btWrite_OnClick;

            l.Add(new OzGPC_Label("Word: "), "100px", "auto");
            l.Add(_tbWord, "100px", "auto");
            l.Add(_btWrite, "40px", "auto");

            return l;
        }
       
        OzGPC listDisplay()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _btDisplayOn = new OzGPC_Button("On");
            _btDisplayOn.JS.OnClick += _btDisplayOn_OnClick;
            _btDisplayOff = new OzGPC_Button("Off");
            _btDisplayOff.JS.OnClick += _btDisplayOff_OnClick;

            l.Add(new OzGPC_Label("Display: "), "100px", "auto");
            l.Add(_btDisplayOn, "40px", "auto");
            l.Add(_btDisplayOff, "40px", "auto");

            return l;
        }

        OzGPC listCursor()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _btCursorOn = new OzGPC_Button("On");
            _btCursorOn.JS.OnClick += _btCursorOn_OnClick;
            _btCusorOff = new OzGPC_Button("Off");
            _btCusorOff.JS.OnClick += _btCusorOff_OnClick;

            l.Add(new OzGPC_Label("Cursor: "), "100px", "auto");
            l.Add(_btCursorOn, "40px", "auto");
            l.Add(_btCusorOff, "40px", "auto");

            return l;
        }

        OzGPC listBlink()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _btBlinkOn = new OzGPC_Button("On");
            _btBlinkOn.JS.OnClick += _btBlinkOn_OnClick;
            _btBlinkOff = new OzGPC_Button("Off");
            _btBlinkOff.JS.OnClick += _btBlinkOff_OnClick;

            l.Add(new OzGPC_Label("Blink: "), "100px", "auto");
            l.Add(_btBlinkOn, "40px", "auto");
            l.Add(_btBlinkOff, "40px", "auto");

            return l;
        }

        OzGPC listAutoScroll()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _btAutoScrollOn = new OzGPC_Button("On");
            _btAutoScrollOn.JS.OnClick += _btAutoScrollOn_OnClick;
            _btAutoScrollOff = new OzGPC_Button("Off");
            _btAutoScrollOff.JS.OnClick += _btAutoScrollOff_OnClick;

            l.Add(new OzGPC_Label("Autoscroll: "), "100px", "auto");
            l.Add(_btAutoScrollOn, "40px", "auto");
            l.Add(_btAutoScrollOff, "40px", "auto");

            return l;
        }

        OzGPC listPosition()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px"; 

            // The row and column boxes are read by _btSetPosition_OnClick; Return home shares this
            // row.
            _tbRow = new OzGPC_TextBox("row", "", "");
            _tbColumn= new OzGPC_TextBox("column", "", "");
            _btSetPosition = new OzGPC_Button("Set");
            _btSetPosition.JS.OnClick += _btSetPosition_OnClick;

            _btReturnHome = new OzGPC_Button("Return home");
            _btReturnHome.JS.OnClick += _btReturnHome_OnClick;

            l.Add(new OzGPC_Label("Set position: "), "100px", "auto");
            l.Add(new OzGPC_Label("row: "));
            l.Add(_tbRow,"20px","auto");
            l.Add(new OzGPC_Label("column: "));
            l.Add(_tbColumn,"20px","auto");
            l.Add(_btSetPosition, "40px", "auto");
            l.Add(_btReturnHome, "90px", "auto");

            return l;
        }

        OzGPC listBacklight()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px" ;


            _btBacklightOn = new OzGPC_Button("On");
            _btBacklightOn.JS.OnClick += BacklightOn_OnClick;
            _btBacklightOff = new OzGPC_Button("Off");
            _btBacklightOff.JS.OnClick += BacklightOff_OnClick;

            l.Add(new OzGPC_Label("Backlight: "), "100px", "auto");
            l.Add(_btBacklightOn, "40px", "auto");
            l.Add(_btBacklightOff, "40px", "auto");

            return l;
        }

        /// <summary>
        /// The slider starts at 100 and the label at "100", matching a lit backlight. EventType
        /// names the HTML oninput event, which fires while the value is changing.
        /// </summary>
        OzGPC listLuminance()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            
            _luminanceNavigator = new OzGPC_TimelineNavigator() { EventType = "oninput" };
            _luminanceNavigator.Min = 0;
            _luminanceNavigator.Max = 100;
            _luminanceNavigator.Value = 100;
            _luminanceNavigator.OnClick += LuminanceNavigator_OnClick;
            _luminanceNavigator.Width = 300;
            _luminanceNavigator.Step = "1";
            _luminanceNavigator.Width = 300;

            _lbLuminance = new OzGPC_Label("100");
            l.AddItems(_luminanceNavigator, _lbLuminance);

            return l;
        }

        #endregion

        /// <summary>
        /// Builds the whole panel: one row per feature, the Response label, then the grid through
        /// CreateTable, which needs _mainList already filled.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            _mainList = new OzGPC_List();
            _mainList.ItemDistance = "5px";

            _mainList.Add(listWrite());
            _mainList.Add(listDisplay());
            _mainList.Add(listCursor());
            _mainList.Add(listBlink());
            _mainList.Add(listAutoScroll());
            _mainList.Add(listBacklight());
            _mainList.Add(listLuminance());
            _mainList.Add(listPosition());

            _mainList.Add(new OzGPC_Label("Response: "));

            //create table
            CreateTable(_rowCount, _columnCount);
            return _mainList;


        }
    }
}
