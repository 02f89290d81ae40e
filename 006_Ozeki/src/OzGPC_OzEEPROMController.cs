/*
 * Builds the web control page for an EEPROM controller, turning clicks into controller calls and
 * controller events back into page updates. The controls exist only after GetTestGPC runs
 * CreateGPC, and the event handlers check _table and do nothing until then. Button handlers parse
 * the text boxes and call Read, Write, Allocate, Deallocate, Format, GetInfo or ListBlocks.
 * Replies come back as events: an allocate or deallocate reply triggers GetInfo, and the info
 * reply updates three labels and triggers ListBlocks. The block table is then rebuilt by a count
 * event followed by one event per block, in that order.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Device page for one OzEEPROMController. It subscribes to the controller's six events in the
    /// constructor and releases them in Dispose.
    /// </summary>
    public class OzGPC_OzEEPROMController : OzGPC_Device
    {
        /// <summary>
        /// The controller that every button drives. It is assigned once in the constructor, and
        /// Dispose unsubscribes from it only when it is non-null.
        /// </summary>
        public OzEEPROMController EEPROMController;

        private OzGPC_Label _lbSize;
        private OzGPC_Label _lbNumBlocks;
        private OzGPC_Label _lbFreeSpace;

        private OzGPC_Table _table;

        private OzGPC_TextBox _tbAllocateDevnum;
        private OzGPC_TextBox _tbAllocateAmount;
        private OzGPC_ComboBox _cboxAllocateIsDevice;
        
        private OzGPC_TextBox _tbDeallocateIndex;
        
        private OzGPC_TextBox _tbReadIndex;
        private OzGPC_TextBox _tbReadOffset;
        private OzGPC_TextBox _tbReadData;
        private OzGPC_ComboBox _cboxReadType;
        
        private OzGPC_TextBox _tbWriteIndex;
        private OzGPC_TextBox _tbWriteOffset;
        private OzGPC_TextBox _tbWriteData;
        private OzGPC_ComboBox _cboxWriteType;

        /// <summary>
        /// Index of the next block-table row that listUpdate fills. Row 0 is the header, so
        /// listCountUpdate sets this back to 1 before each listing.
        /// </summary>
        private int _rowCount;

        private OzGPC_Button _btAllocate;
        private OzGPC_Button _btDeallocate;
        private OzGPC_Button _btRead;
        private OzGPC_Button _btWrite;
        private OzGPC_Button _btFormat;
        private OzGPC_Button _btGetInfo;
        private OzGPC_Button _btListBlocks;

        /// <summary>
        /// Wraps the four access rows in a responsive container. The rows are added as read, write,
        /// allocate and deallocate, which is their top-to-bottom order on the page.
        /// </summary>
        private OzGPC_List CreateAccessTable()
        {
            var table = new OzGPC_List
            {
                Class = "table-responsive"
            };

            var myTable = new OzGPC_Table();
            table.Add(myTable);
            myTable.Class = "table";

            var row = CreateReadRow();
            myTable.AddRow(row);
            row = CreateWriteRow();
            myTable.AddRow(row);

            row = CreateAllocateRow();
            myTable.AddRow(row);
            row = CreateDeallocateRow();
            myTable.AddRow(row);

            return table;
        }

        /// <summary>
        /// Asks the page to load EEPROMController.css along with this control.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("EEPROMController.css")
            };
        }

        /// <summary>
        /// Builds the allocate row and keeps the button, text boxes and combo box in fields, so
        /// btAllocate_OnClick can read their values later.
        /// </summary>
        private OzGPC_TableRow CreateAllocateRow()
        {
            _btAllocate = new OzGPC_Button("Allocate");
            _btAllocate.CSS.Box.Width = "100%";
            _btAllocate.CSSUpdate();
            _btAllocate.JS.OnClick += btAllocate_OnClick;

            var lbDevNum = new OzGPC_Label("Devnum:");
            _tbAllocateDevnum = new OzGPC_TextBox("devnum");
            var lbAmount = new OzGPC_Label("Amount:");
            _tbAllocateAmount = new OzGPC_TextBox("amount");
            var lbIsDevice = new OzGPC_Label("Is device:");
            _cboxAllocateIsDevice = new OzGPC_ComboBox("is_device");
            _cboxAllocateIsDevice.AddOption(new OzGPC_Option("true", "true"));
            _cboxAllocateIsDevice.AddOption(new OzGPC_Option("false", "false"));
            // Index 0 makes "true" the default, so an allocation is flagged as a device unless the
            // user changes it.
            _cboxAllocateIsDevice.SelectedIndex = 0;

            return new OzGPC_TableRow(new List<OzGPC_TableData>()
            {
                new OzGPC_TableData(_btAllocate), 
                new OzGPC_TableData(lbDevNum), 
                new OzGPC_TableData(_tbAllocateDevnum), 
                new OzGPC_TableData(lbAmount), 
                new OzGPC_TableData(_tbAllocateAmount), 
                new OzGPC_TableData(lbIsDevice), 
                new OzGPC_TableData(_cboxAllocateIsDevice)
            });
        }

        private OzGPC_TableRow CreateDeallocateRow()
        {
            _btDeallocate = new OzGPC_Button("Deallocate");
            _btDeallocate.CSS.Box.Width = "100%";
            _btDeallocate.CSSUpdate();
            _btDeallocate.JS.OnClick += btDeallocate_OnClick;

            var lbDealIndex = new OzGPC_Label("Index:");
            _tbDeallocateIndex = new OzGPC_TextBox("index");

            return new OzGPC_TableRow(new List<OzGPC_TableData>()
            {
                new OzGPC_TableData(_btDeallocate),
                new OzGPC_TableData(lbDealIndex),
                new OzGPC_TableData(_tbDeallocateIndex)
            });
        }

        private OzGPC_TableRow CreateReadRow()
        {
            _btRead = new OzGPC_Button("Read data");
            _btRead.CSS.Box.Width = "100%";
            _btRead.CSSUpdate();
            _btRead.JS.OnClick += btRead_OnClick;

            var lbReadIndex = new OzGPC_Label("Index:");
            _tbReadIndex = new OzGPC_TextBox("read_index");
            var lbReadOffset = new OzGPC_Label("Offset:");
            _tbReadOffset = new OzGPC_TextBox("read_offset");
            var lbReadData = new OzGPC_Label("Data:");
            // Disabled; its value is set by ReadUpdate when a read reply arrives.
            _tbReadData = new OzGPC_TextBox("read_data")
            {
                Enabled = false
            };
            var lbReadType = new OzGPC_Label("Type:");
            // The option values int, float, string and long are passed unchanged as the type
            // argument of Read.
            _cboxReadType = new OzGPC_ComboBox("type");
            _cboxReadType.AddOption(new OzGPC_Option("int", "int"));
            _cboxReadType.AddOption(new OzGPC_Option("float", "float"));
            _cboxReadType.AddOption(new OzGPC_Option("string", "string"));
            _cboxReadType.AddOption(new OzGPC_Option("long", "long"));
            _cboxReadType.SelectedIndex = 0;

            return new OzGPC_TableRow(new List<OzGPC_TableData>()
            {
                new OzGPC_TableData(_btRead),
                new OzGPC_TableData(lbReadIndex),
                new OzGPC_TableData(_tbReadIndex),
                new OzGPC_TableData(lbReadOffset),
                new OzGPC_TableData(_tbReadOffset),
                new OzGPC_TableData(lbReadData),
                new OzGPC_TableData(_tbReadData),
                new OzGPC_TableData(lbReadType),
                new OzGPC_TableData(_cboxReadType)
            });
        }

        private OzGPC_TableRow CreateWriteRow()
        {
            _btWrite = new OzGPC_Button("Write data");
            _btWrite.CSS.Box.Width = "100%";
            _btWrite.CSSUpdate();
            _btWrite.JS.OnClick += btWrite_OnClick;

            var lbWriteIndex = new OzGPC_Label("Index:");
            _tbWriteIndex = new OzGPC_TextBox("write_index");
            var lbWriteOffset = new OzGPC_Label("Offset:");
            _tbWriteOffset = new OzGPC_TextBox("write_offset");
            var lbWriteData = new OzGPC_Label("Data:");
            _tbWriteData = new OzGPC_TextBox("write_data");
            _tbReadData.Enabled = false;
            var lbWriteType = new OzGPC_Label("Type:");
            // Same four type values as the read row, passed unchanged to Write.
            _cboxWriteType = new OzGPC_ComboBox("type");
            _cboxWriteType.AddOption(new OzGPC_Option("int", "int"));
            _cboxWriteType.AddOption(new OzGPC_Option("float", "float"));
            _cboxWriteType.AddOption(new OzGPC_Option("string", "string"));
            _cboxWriteType.AddOption(new OzGPC_Option("long", "long"));
            _cboxWriteType.SelectedIndex = 0;

            return new OzGPC_TableRow(new List<OzGPC_TableData>()
            {
                new OzGPC_TableData(_btWrite),
                new OzGPC_TableData(lbWriteIndex),
                new OzGPC_TableData(_tbWriteIndex),
                new OzGPC_TableData(lbWriteOffset),
                new OzGPC_TableData(_tbWriteOffset),
                new OzGPC_TableData(lbWriteData),
                new OzGPC_TableData(_tbWriteData),
                new OzGPC_TableData(lbWriteType),
                new OzGPC_TableData(_cboxWriteType)
            });
        }

        /// <summary>
        /// Builds a grid with the Format button in its first row, and the Get info button plus
        /// three status labels in its second. The labels start as N/A until infoUpdate replaces
        /// their text.
        /// </summary>
        private OzGPC_List CreateControlTable()
        {
            var list = new OzGPC_List()
            {
                Class = "container",
                CSS = {Basic = {BoxSizing = BasicUIBoxSizing.BorderBox}}
            };
            list.CSSUpdate();

            var innerList = new OzGPC_List();
            innerList.Class = "row";
            list.Add(innerList);

            _btFormat = new OzGPC_Button("Format EEPROM");
            _btFormat.JS.OnClick += btFormat_OnClick;
            var outerList = new OzGPC_List();
            outerList.Class = "col-lg-2";
            innerList.Add(outerList);
            outerList.Add(_btFormat);

            innerList = new OzGPC_List();
            innerList.Class = "row";
            list.Add(innerList);

            _btGetInfo = new OzGPC_Button("Get EEPROM info");
            _btGetInfo.JS.OnClick += btGetInfo_OnClick;
            outerList = new OzGPC_List();
            outerList.Class = "col-lg-2";
            outerList.Add(_btGetInfo);
            innerList.Add(outerList);

            _lbSize = new OzGPC_Label("EEPROM Size: N/A");
            outerList = new OzGPC_List();
            outerList.Class = "col-lg-2";
            outerList.Add(_lbSize);
            innerList.Add(outerList);

            _lbNumBlocks = new OzGPC_Label("Number of EEPROM blocks: N/A");
            outerList = new OzGPC_List();
            outerList.Class = "col-lg-2";
            outerList.Add(_lbNumBlocks);
            innerList.Add(outerList);

            _lbFreeSpace = new OzGPC_Label("Free space on EEPROM: N/A");
            outerList = new OzGPC_List();
            outerList.Class = "col-lg-2";
            outerList.Add(_lbFreeSpace);
            innerList.Add(outerList);

            return list;
        }

        /// <summary>
        /// Subscribes to all six controller events at once, before any page exists; the handlers
        /// cover that gap by checking _table.
        /// </summary>
        public OzGPC_OzEEPROMController(OzEEPROMController eepromController)
            : base(eepromController)
        {
            EEPROMController = eepromController;
            EEPROMController.OnInfo += infoUpdate;
            EEPROMController.OnListBlock += listUpdate;
            EEPROMController.OnReadResp += ReadUpdate;
            EEPROMController.OnAlloc += AllocUpdate;
            EEPROMController.OnDealloc += DeallocUpdate;
            EEPROMController.OnListCount += listCountUpdate;
        }

        /// <summary>
        /// Each call runs CreateGPC, which creates new controls and overwrites the control fields,
        /// so the handlers and Dispose work with the most recently built set.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return CreateGPC();
        }

        /// <summary>
        /// Refreshes the info labels after an allocation reply. Through infoUpdate this also
        /// relists the blocks, so the table picks up the new block.
        /// </summary>
        private void AllocUpdate(object sender, EEPROMAllocEventArgs e)
        {
            EEPROMController.GetInfo();
        }

        /// <summary>
        /// Same GetInfo-then-list chain as AllocUpdate, run after a deallocation reply.
        /// </summary>
        private void DeallocUpdate(object sender, EEPROMAllocEventArgs e)
        {
            EEPROMController.GetInfo();
        }

        private void ReadUpdate(object sender, EEPROMReadEventArgs e)
        {
            // _table is assigned in CreateGPC after CreateAccessTable has created _tbReadData, so
            // a non-null _table also means the read box exists.
            if (_table == null)
                return;

            _tbReadData.Value = e.Data;
            _tbReadData.Refresh();
        }

        /// <summary>
        /// Assembles the page in order: the access table, the control grid, then a padded section
        /// holding the List blocks button and the block table. _table is assigned here, and the
        /// event handlers treat it as the sign that the page exists.
        /// </summary>
        private OzGPC CreateGPC()
        {
            var gpc = new OzGPC_List();
            gpc.Add(CreateAccessTable());
            gpc.Add(CreateControlTable(), "100%", "auto");

            var innerList = new OzGPC_List
            {
                CSS =
                {
                    Box =
                    {
                        PaddingLeft = "15px",
                        PaddingRight = "15px",
                    },
                    Basic =
                    {
                        BoxSizing = BasicUIBoxSizing.BorderBox
                    }
                },
            };
            innerList.CSSUpdate();
            gpc.Add(innerList);

            var outerList = new OzGPC_List();
            outerList.Class = "row";
            innerList.Add(outerList);

            _btListBlocks = new OzGPC_Button("List EEPROM blocks");
            _btListBlocks.JS.OnClick += btListBlocks_OnClick;
            var list = new OzGPC_List();
            list.Class = "col-lg-12";
            list.Add(_btListBlocks);
            outerList.Add(list);

            outerList = new OzGPC_List();
            outerList.Class = "row";
            innerList.Add(outerList);

            _table = new OzGPC_Table();
            // Socket linking is turned on for the block table, which is updated from controller
            // events rather than from clicks.
            _table.SocketLinkEnabled = true;
            _table.Class = "table table-bordered";

            // Header row at index 0. Its four columns match the order listUpdate writes: start,
            // size, device number and device flag.
            var headRow = new OzGPC_TableRow(new List<OzGPC_TableData>()
            {
                new OzGPC_TableData(new OzGPC_Label("Start address")), 
                new OzGPC_TableData(new OzGPC_Label("Block size")), 
                new OzGPC_TableData(new OzGPC_Label("Nr.")), 
                new OzGPC_TableData(new OzGPC_Label("Device"))
            });
            _table.AddRow(headRow);

            list = new OzGPC_List();
            list.Class = "col-lg-12";
            list.Add(_table);
            outerList.Add(list);

            return gpc;
        }

        /// <summary>
        /// Prepares the block table for a listing of e.Count blocks. It keeps the header row and
        /// resets _rowCount so listUpdate starts writing at row 1.
        /// </summary>
        private void listCountUpdate(object sender, EEPROMListCountEventArgs e)
        {
            if (_table == null)
                return;

            // When the rows after the header already number e.Count, they are kept and overwritten
            // in place. For example, a table of 4 records with a count of 3 takes this path.
            if (_table.Records.Count - 1 == e.Count)
            {
                _rowCount = 1;
                return;
            }

            // Otherwise every row after the header is removed. With 4 records and a count of 5,
            // RemoveRange(1, 3) leaves only the header and five blank rows are then added; a count
            // of 0 leaves just the header.
            _table.Records.RemoveRange(1, _table.Records.Count - 1);

            var rows = new List<OzGPC_TableRow>(e.Count);

            for (var i = 0; i < e.Count; i++)
            {
                // Each blank row gets four empty cells, so listUpdate can set Data[0] through
                // Data[3] without creating cells.
                rows.Add(new OzGPC_TableRow(new List<OzGPC_TableData>()
                {
                    new OzGPC_TableData(), 
                    new OzGPC_TableData(), 
                    new OzGPC_TableData(), 
                    new OzGPC_TableData()
                }));
            }
            
            _table.AddRows(rows);
            _rowCount = 1;
        }

        /// <summary>
        /// Writes one block into the row at _rowCount and advances it, so the rows fill in the
        /// order the block events arrive.
        /// </summary>
        private void listUpdate(object sender, EEPROMListEventArgs e)
        {
            if (_table == null)
                return;

            // Events beyond the rows prepared by listCountUpdate are dropped. With a header and 3
            // blank rows, once _rowCount reaches 4 no further block is written.
            if (_rowCount >= _table.Records.Count)
            {
                return;
            }

            _table.Records[_rowCount].Data[0].Element = new OzGPC_Label(e.Start.ToString());
            _table.Records[_rowCount].Data[1].Element = new OzGPC_Label(e.Size.ToString());
            _table.Records[_rowCount].Data[2].Element = new OzGPC_Label(e.DevNum.ToString());
            _table.Records[_rowCount].Data[3].Element = new OzGPC_Label(e.IsDev.ToString());

            // The whole table is refreshed once for every block.
            _table.Refresh();
            _rowCount++;
        }

        /// <summary>
        /// Shows size, block count and free space from the info reply, then requests the block
        /// list. Every GetInfo reply, including those triggered by AllocUpdate and DeallocUpdate,
        /// therefore also relists the blocks.
        /// </summary>
        private void infoUpdate(object sender, EEPROMInfoEventArgs e)
        {
            if (_table == null)
                return;

            _lbNumBlocks.Text = "Number of EEPROM blocks: " + e.NumBlocks;
            _lbSize.Text = "EEPROM Size: " + e.Size;
            _lbFreeSpace.Text = "Free space on EEPROM: " + e.FreeSpace;
            _lbNumBlocks.Refresh();
            _lbSize.Refresh();
            _lbFreeSpace.Refresh();

            // The block list is requested only after the labels are refreshed, so the table
            // rebuild follows the new totals.
            EEPROMController.ListBlocks();
        }

        /// <summary>
        /// Sends a deallocation only if the index parses. Non-numeric text raises FormatException,
        /// which is caught so the click does nothing.
        /// </summary>
        private void btDeallocate_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                // Only FormatException is caught. A value outside the uint range, such as -1,
                // raises OverflowException, which leaves this handler.
                var index = uint.Parse(_tbDeallocateIndex.Value);
                EEPROMController.Deallocate(index);
            }
            catch (FormatException)
            {
            }
        }

        private void btAllocate_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                // Both numbers are parsed before Allocate is called, so a bad devnum or amount
                // sends nothing.
                var devnum = uint.Parse(_tbAllocateDevnum.Value);
                var amount = uint.Parse(_tbAllocateAmount.Value);
                // The device flag is true only when the combo value is exactly "true".
                var isDevice = _cboxAllocateIsDevice.Value == "true";
                EEPROMController.Allocate(devnum, amount, isDevice);
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Sends the data text unparsed, together with the chosen type. The index and offset must
        /// both parse, and Write is called only after every field has been read.
        /// </summary>
        private void btWrite_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                var index = uint.Parse(_tbWriteIndex.Value);
                var type = _cboxWriteType.Value;
                var data = _tbWriteData.Value;
                var offset = uint.Parse(_tbWriteOffset.Value);

                EEPROMController.Write(index, type, data, offset);
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Requests a read. The reply arrives later through OnReadResp, and ReadUpdate puts it into
        /// the disabled data box.
        /// </summary>
        private void btRead_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            try
            {
                var index = uint.Parse(_tbReadIndex.Value);
                var type = _cboxReadType.Value;
                var offset = uint.Parse(_tbReadOffset.Value);
                // Logs the selected option at Info level before sending, using SelectedIndex to
                // pick the entry from Options.
                OzLogger.Log(OzHW.LogSource, LogLevel.Info, "### cbox: " + _cboxReadType.Options[_cboxReadType.SelectedIndex]);

                EEPROMController.Read(index, type, offset);
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// The info reply chains into a block listing through infoUpdate.
        /// </summary>
        private void btGetInfo_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            EEPROMController.GetInfo();
        }

        /// <summary>
        /// Requests the block list directly; listCountUpdate and listUpdate fill the table as the
        /// replies arrive.
        /// </summary>
        private void btListBlocks_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            EEPROMController.ListBlocks();
        }

        private void btFormat_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            EEPROMController.Format();
        }

        /// <summary>
        /// Unsubscribes every button and controller handler under SYNC, then calls base.Dispose.
        /// Each control is null-checked because the controls exist only after CreateGPC has run.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                // Checked again after taking SYNC, because IsDisposed may have changed while this
                // caller waited for the lock.
                if (IsDisposed)
                {
                    return;
                }

                if (_btAllocate != null)
                {
                    _btAllocate.JS.OnClick -= btAllocate_OnClick;
                }
                if (_btDeallocate != null)
                {
                    _btDeallocate.JS.OnClick -= btDeallocate_OnClick;
                }
                if (_btRead != null)
                {
                    _btRead.JS.OnClick -= btRead_OnClick;
                }
                if (_btWrite != null)
                {
                    _btWrite.JS.OnClick -= btWrite_OnClick;
                }
                if (_btFormat != null)
                {
                    _btFormat.JS.OnClick -= btFormat_OnClick;
                }
                if (_btGetInfo != null)
                {
                    _btGetInfo.JS.OnClick -= btGetInfo_OnClick;
                }
                // Removing the six controller subscriptions stops later replies from reaching this
                // object's handlers.
                if (EEPROMController != null)
                {
                    EEPROMController.OnInfo -= infoUpdate;
                    EEPROMController.OnListBlock -= listUpdate;
                    EEPROMController.OnReadResp -= ReadUpdate;
                    EEPROMController.OnAlloc -= AllocUpdate;
                    EEPROMController.OnDealloc -= DeallocUpdate;
                    EEPROMController.OnListCount -= listCountUpdate;
                }
                if (_btListBlocks != null)
                {
                    _btListBlocks.JS.OnClick -= btListBlocks_OnClick;
                }

                // base.Dispose runs last, still inside the lock, after every handler this class
                // registered has been removed.
                base.Dispose();
            }
        }
    }
}
