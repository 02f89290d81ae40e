/*
 * Talks to an EEPROM block store on a serial microcontroller through a text line protocol. The
 * public command methods each build one PDU and queue it with AppendToCommandQ without waiting.
 * Replies later enter DoDataReceived, which dispatches by command name to a Received method. That
 * method checks for its keys, parses them and passes the values to a CallOn helper, which raises
 * the matching event. Listing takes two kinds of reply: one list_resp with the block count, then
 * one list line per block. No field holds state between requests, so nothing here pairs a reply
 * with the request that caused it.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// <para>Ozeki EEPROMController</para> Communication protocol for EEPROM device.
    /// </summary>
    [OzA_Icon("OzEEPROMController_icon.svg")]
    [OzA_NiceTypeName("EEPROM")]
    [OzA_Description("EEPROMs contain special memory registers to keep data even if the microcontroller is unpowered.\r\n" +
    "                        EEPROM size depends on the type of microcontroller you use. The ATmega328P contains 1024 bytes while the ATmega2560\r\n" +
    "                        contains 4096 bytes. In Ozeki the EEPROM is divided into blocks. Each block is identified by it's blockindex.\r\n" +
    "                        You can always read or rewrite EEPROM registers.",
    Description100 = "EEPROM keeps stored data even if unpowered. You can write, modify, read or delete EEPROM data.")]
    [DataContract(Name = "OzEEPROMController", Namespace = "Ozeki")]
    public class OzEEPROMController : OzC_DeviceSerial, IOzHelp
    {
        /// <summary>
        /// Matches the file name given in the class's OzA_Icon attribute.
        /// </summary>
        public const string EEPROM_icon = "OzEEPROMController_icon.svg";

        #region Devicemanager + GUI

        /// <summary>
        /// Builds the display name from the device manager's nice port name plus the suffix
        /// "_EEPROM", so a port shown as X becomes X_EEPROM; it overwrites any name set earlier.
        /// </summary>
        public override void initWithDeviceManager()
        {
            Name = DeviceManager.PortNameNice + "_EEPROM";
        }

        #endregion

        #region Events

        #region OnListBlock

        // Invoked when EEPROM controller has return which is about List block.
        public event EventHandler<EEPROMListEventArgs> OnListBlock;

        #endregion

        #region OnFormat

        // Invoked when EEPROM controller has return of a Format.
        public event EventHandler<EEPROMInfoEventArgs> OnFormat;

        #endregion

        #region OnInfo

        // Invoked when EEPROM controller has return of a Info.
        public event EventHandler<EEPROMInfoEventArgs> OnInfo;

        #endregion

        #region OnListCount

        // Invoked when EEPROM controller has return which is about List count.
        public event EventHandler<EEPROMListCountEventArgs> OnListCount;

        #endregion

        #region OnRead

        // Invoked when EEPROM controller has return of a Read.
        public event EventHandler<EEPROMReadEventArgs> OnReadResp;

        #endregion

        #region OnWrite

        // Invoked when EEPROM controller has return of a Write.
        public event EventHandler<EEPROMReadEventArgs> OnWriteResp;

        #endregion

        #region OnAlloc And OnDealloc

        // Invoked when EEPROM controller has return of an Alloc.
        public event EventHandler<EEPROMAllocEventArgs> OnAlloc;

        // Invoked when EEPROM controller has return of an Dealloc.
        public event EventHandler<EEPROMAllocEventArgs> OnDealloc;

        #endregion

        #endregion

        #region Init

        /// <summary>
        /// Returns a new GUI object bound to this controller on every call; GetTestGPC below builds
        /// the same type as a separate instance.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzEEPROMController(this);
        }

        /// <summary>
        /// Supplies an OzEEPROMControllerConfig as the default, replacing whatever Config held
        /// before.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzEEPROMControllerConfig();
        }

        /// <summary>
        /// Reports ALWAYS unconditionally, without looking at any device state.
        /// </summary>
        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.ALWAYS;
        }

        #endregion

        #region DoDataReceived

        /// <summary>
        /// Dispatches one received line by its exact, case-sensitive command name. Each of the
        /// eight known replies calls CallOnDeviceReady and then its parser. It returns true even
        /// when the parser returns early because keys are missing. Here "list" is the per-block
        /// reply, while "list_resp" carries only the count.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                switch (d.Command)
                {
                    case "format_resp":
                        // Ready is signalled before parsing, so a reply whose values fail to parse
                        // still marks the device ready before the exception reaches the catch
                        // below.
                        CallOnDeviceReady();
                        FormatRespReceived(d.Parameters);
                        return true;
                    case "info_resp":
                        CallOnDeviceReady();
                        InfoRespReceived(d.Parameters);
                        return true;
                    case "list_resp":
                        CallOnDeviceReady();
                        ListCountReceived(d.Parameters);
                        return true;
                    case "list":
                        CallOnDeviceReady();
                        ListRespReceived(d.Parameters);
                        return true;
                    case "allocate_resp":
                        CallOnDeviceReady();
                        AllocateRespReceived(d.Parameters);
                        return true;
                    case "deallocate_resp":
                        CallOnDeviceReady();
                        DeallocateRespReceived(d.Parameters);
                        return true;
                    case "read_resp":
                        CallOnDeviceReady();
                        ReadRespReceived(d.Parameters);
                        return true;
                    case "write_resp":
                        CallOnDeviceReady();
                        WriteRespReceived(d.Parameters);
                        return true;


                    // Unknown commands are logged at INFO level and reported as not handled by
                    // returning false.
                    default:
                        OzLogger.Log(OzHW.LogSource, LogLevel.INFO, "EEPROM controller has sent an invalid command. Command: " + d.Command);
                        return false;
                }
            }
            catch (Exception ex)
            {
                // uint.Parse and int.Parse in the parsers throw FormatException on non-numeric
                // text and OverflowException on negative or too large values. Those and any other
                // exception end here, are logged with the full exception text, and make the method
                // return false.
                OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occurred during data switching. Command: " + d.Command + ", " + ex);
                return false;
            }
        }

        #endregion

        #region Protocol PC -> HW

        #region Welcome



        /// <summary>
        /// Forwards to the base handler unchanged; the override adds no behaviour beyond the
        /// attributes attached to it.
        /// </summary>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n" +
                                 "                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=EEPROM&type=OzEEPROMController&pos=0&t=1")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzEEPROMController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            return base.OnWelcome(d);
        }


        #endregion


        #region Info command

        /// <summary>
        /// Queues an info request with no parameters; the answer comes back later as info_resp and
        /// is delivered through OnInfo.
        /// </summary>
        [OzA_CommandName("Get info command")]
        [OzA_CommandInfo("With this command you can get some information of the EEPROM.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=info&t=0&id=EEPROM")]
        [OzA_DeviceParameter_C("info")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void GetInfo()
        {
            var lp = new OzPDULineProtocol
            {
                Command = "info"
            };
            AppendToCommandQ(lp);
        }

        #endregion

        #region Info Response

        /// <summary>
        /// Raises OnInfo only when all three counts are present; a reply missing any one of them is
        /// dropped without a log entry. Example: num_blocks=2, eeprom_size=4096, free_space=4073
        /// gives CallOnInfo(2, 4073, 4096), so the argument order is blocks, free space, then size,
        /// not the wire order.
        /// </summary>
        [OzA_CommandName("Response to Get Info command")]
        [OzA_Example("c=info_resp&num_blocks=2&eeprom_size=4096&free_space=4073&id=EEPROM&t=0")]
        [OzA_DeviceParameter_C("info_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "num_blocks", Type = "Ushort", Value = "0-2047", Functionality = "Number of contiguous memory blocks.")]
        [OzA_DeviceParameter(Parameter = "eeprom_size", Type = "Ushort", Value = "0-4095", Functionality = "Maximum capacity of EEPROM in bytes.")]
        [OzA_DeviceParameter(Parameter = "free_space", Type = "Ushort", Value = "0-4095", Functionality = "Free space on EEPROM in bytes.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void InfoRespReceived(Dictionary<string, string> parameters)
        {
            if (!parameters.ContainsKey("num_blocks") || !parameters.ContainsKey("eeprom_size") ||
                !parameters.ContainsKey("free_space"))
                return;
            uint blocksCount = 0;
            if (parameters.ContainsKey("num_blocks"))
            {
                blocksCount = uint.Parse(parameters["num_blocks"]);
            }

            var eepromSize = uint.Parse(parameters["eeprom_size"]);
            var freeSpace = uint.Parse(parameters["free_space"]);
            CallOnInfo(blocksCount, freeSpace, eepromSize);
            
        }

        #endregion

        #region List command

        /// <summary>
        /// Queues a list request. Its answers arrive as one list_resp handled by ListCountReceived
        /// and, per the example on the response, one "list" line per block handled by
        /// ListRespReceived.
        /// </summary>
        [OzA_CommandName("List command")]
        [OzA_CommandInfo("With this command you can list the properties of the allocated blocks.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=list&t=1&id=EEPROM")]
        [OzA_DeviceParameter_C("list")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ListBlocks()
        {
            var lp = new OzPDULineProtocol
            {
                Command = "list"
            };
            AppendToCommandQ(lp);
        }

        #endregion

        #region List Response

        /// <summary>
        /// Handles list_resp: without a count key it does nothing, otherwise it parses count with
        /// int.Parse and raises OnListCount. Because int.Parse is used, a negative count text
        /// parses without error. The count tells subscribers how many per-block lines the device
        /// reports.
        /// </summary>
        public void ListCountReceived(Dictionary<string, string> parameters)
        {
            if (!parameters.ContainsKey("count"))
                return;
            CallOnListCount(int.Parse(parameters["count"]));
        }


        /// <summary>
        /// Handles one per-block "list" line. All five fields are required, and a line missing any
        /// of them is dropped silently. Example: block_start=4089, block_size=7, block_is_dev=1,
        /// block_devnum=1 raises OnListBlock with (4089, 7, true, 1).
        /// </summary>
        [OzA_CommandName("Response to List command")]
        [OzA_Example("//Blocks count<br>c=list_resp&count=1&id=EEPROM&t=1<br>//Block info<br>" + "[c=list&block_start=4089&block_size=7&block_is_dev=1&block_devnum=1&block_index=0&id=EEPROM&t=2]")]
        [OzA_DeviceParameter_C("list_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "count", Type = "Ushort", Value = "0-2047", Functionality = "Number of taken memory blocks.")]
        [OzA_DeviceParameter(Parameter = "block_start", Type = "Ushort", Value = "0-4095", Functionality = "Gives the starting byte of the block.")]
        [OzA_DeviceParameter(Parameter = "block_size", Type = "Ushort", Value = "0-2047", Functionality = "A block's size in bytes.")]
        [OzA_DeviceParameter(Parameter = "block_is_dev", Type = "Bool", Value = "0, 1", Functionality = "If TRUE, then the current block is allocated for a device ID.")]
        [OzA_DeviceParameter(Parameter = "block_devnum", Type = "Byte", Value = "0-255", Functionality = "The position of the device in the IDManager.")]
        [OzA_DeviceParameter(Parameter = "block_index", Type = "Ushort", Value = "0-2047", Functionality = "Index of the released block.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ListRespReceived(Dictionary<string, string> parameters)
        {
            var hasStart = parameters.ContainsKey("block_start");
            var hasSize = parameters.ContainsKey("block_size");
            var hasDev = parameters.ContainsKey("block_is_dev");
            var hasDevNum = parameters.ContainsKey("block_devnum");
            // The index comes as "block_index" (the documented key) or as "blockindex".
            var indexKey = parameters.ContainsKey("block_index") ? "block_index" : "blockindex";
            var hasIndex = parameters.ContainsKey(indexKey);


            if (!(hasStart && hasSize && hasDev && hasDevNum && hasIndex))
            {
                return;
            }
            var start = uint.Parse(parameters["block_start"]);
            var size = uint.Parse(parameters["block_size"]);
            // Only the exact text "1" counts as a device block; "0", "true" or any other value
            // gives false.
            var isDev = parameters["block_is_dev"].Equals("1");
            var devNum = uint.Parse(parameters["block_devnum"]);
            var index = uint.Parse(parameters[indexKey]);
            CallOnList(start, size, isDev, devNum);

            
        }
        #endregion

        #region Format command

        /// <summary>
        /// Queues a format request built with CreatePDU; the device answers with format_resp, which
        /// is delivered through OnFormat.
        /// </summary>
        [OzA_CommandName("Format command")]
        [OzA_CommandInfo("This command deletes all data form the EEPROM.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=format&t=2&id=EEPROM")]
        [OzA_DeviceParameter_C("format")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Format()
        {
            var lp = OzPDULineProtocol.CreatePDU("format");
            
            AppendToCommandQ(lp);
        }

        #endregion

        #region Format response

        /// <summary>
        /// Requires the same three keys as the info reply and applies the same argument reordering.
        /// Example: num_blocks=0, eeprom_size=4096, free_space=4095 gives CallOnFormat(0, 4095,
        /// 4096).
        /// </summary>
        [OzA_CommandName("Response to Format command")]
        [OzA_Example("c=format_resp&num_blocks=0&eeprom_size=4096&free_space=4095&id=EEPROM&t=2")]
        [OzA_DeviceParameter_C("format_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "num_blocks", Type = "Ushort", Value = "0-2047", Functionality = "Number of contiguous memory blocks.")]
        [OzA_DeviceParameter(Parameter = "eeprom_size", Type = "Ushort", Value = "0-4095", Functionality = "Maximum capacity of EEPROM in bytes.")]
        [OzA_DeviceParameter(Parameter = "free_space", Type = "Ushort", Value = "0-4095", Functionality = "Free space on EEPROM in bytes.")]

        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void FormatRespReceived(Dictionary<string, string> parameters)
        {
            var hasBlocks = parameters.ContainsKey("num_blocks");
            var hasSize = parameters.ContainsKey("eeprom_size");
            var hasFree = parameters.ContainsKey("free_space");


            if (!(hasBlocks && hasSize && hasFree))
            {
                return;
            }
            var numBlocks = uint.Parse(parameters["num_blocks"]);
            var size = uint.Parse(parameters["eeprom_size"]);
            var freeSpace = uint.Parse(parameters["free_space"]);
            CallOnFormat(numBlocks, freeSpace, size);
        }

        #endregion

        #region Read command

        /// <summary>
        /// Queues a read of one value. index and offset go out as decimal text and type is sent
        /// unchanged. Callers must keep them within the documented values (types int, long, float,
        /// string), since nothing here checks them.
        /// </summary>
        [OzA_CommandName("Read command")]
        [OzA_CommandInfo("With this command you can read data form the EEPROM. BLOCKINDEX is the block to be read from. TYPE determines the type and size of the readable data.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=read&blockindex=0&type=int&offset=0&t=3&id=EEPROM")]
        [OzA_DeviceParameter_C("read")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Ushort", Value = "0-2047", Functionality = "Index of the block to be read from.")]
        [OzA_DeviceParameter(Parameter = "type", Type = "String", Value = "int, long, float, string", Functionality = "Determines the type of the readable data.")]
        [OzA_DeviceParameter(Parameter = "offset", Type = "Byte", Value = "0-255", Functionality = "Shift within a block.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Read(uint index, string type, uint offset)
        {
            var lp = new OzPDULineProtocol
            {
                Command = "read",
                Parameters =
                {
                    { "blockindex", index.ToString() },
                    { "type", type },
                    { "offset", offset.ToString() },
                }
            };
            AppendToCommandQ(lp);
        }

        #endregion

        #region Read response

        /// <summary>
        /// The reply is read under the key "block_index", while the request sent "blockindex"; a
        /// reply carrying only "blockindex" raises nothing. Example: block_index=0, offset=0,
        /// data=27445 gives CallOnRead(0, "27445", 0). data stays a string whatever type was
        /// requested.
        /// </summary>
        [OzA_CommandName("Response to Read command")]
        [OzA_Example("c=read_resp&block_index=0&offset=0&data=27445&id=EEPROM&t=3")]
        [OzA_DeviceParameter_C("read_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Ushort", Value = "0-2047", Functionality = "Index of the scanned block.")]
        [OzA_DeviceParameter(Parameter = "offset", Type = "Byte", Value = "0-255", Functionality = "Shift within a block.")]
        [OzA_DeviceParameter(Parameter = "data", Type = "String", Value = "Various", Functionality = "Scanned data.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void ReadRespReceived(Dictionary<string, string> parameters)
        {
            if (parameters.ContainsKey("block_index") && parameters.ContainsKey("offset") &&
                parameters.ContainsKey("data"))
            {
                var index = uint.Parse(parameters["block_index"]);
                var offset = uint.Parse(parameters["offset"]);
                var iData = parameters["data"];
                CallOnRead(index, iData, offset);
            }
        }

        #endregion

        #region Write command

        /// <summary>
        /// Queues a write under the keys blockindex, type, data and offset. data is passed exactly
        /// as given, so formatting it to match type is up to the caller.
        /// </summary>
        [OzA_CommandName("Write command")]
        [OzA_CommandInfo("With this command you can write data to the EEPROM.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=write&blockindex=0&type=string&data=235&offset=1&t=4&id=EEPROM")]
        [OzA_DeviceParameter_C("write")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Ushort", Value = "0-2047", Functionality = "Index of the block to be written.")]
        [OzA_DeviceParameter(Parameter = "type", Type = "String", Value = "int, long, float, string", Functionality = "Determines the type of the data to be written.")]
        [OzA_DeviceParameter(Parameter = "data", Type = "String", Value = "Various", Functionality = "Data to be written.")]
        [OzA_DeviceParameter(Parameter = "offset", Type = "Byte", Value = "0-255", Functionality = "Shift within a block.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Write(uint index, string type, string data, uint offset)
        {
            var lp = new OzPDULineProtocol
            {
                Command = "write",
                Parameters =
                {
                    { "blockindex", index.ToString() },
                    { "type", type },
                    { "data", data },
                    { "offset", offset.ToString() },
                }
            };
            AppendToCommandQ(lp);
        }

        #endregion

        #region Write response

        /// <summary>
        /// Requires block_index, offset and data, like the read reply, and raises OnWriteResp with
        /// the same event-args type used for reads. Example: block_index=0, offset=1, data=235
        /// gives CallOnWrite(0, "235", 1).
        /// </summary>
        [OzA_CommandName("Response to Write command")]
        [OzA_Example("c=write_resp&block_index=0&offset=1&data=235&id=EEPROM&t=4")]
        [OzA_DeviceParameter_C("write_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Ushort", Value = "0-2047", Functionality = "Index of the written block.")]
        [OzA_DeviceParameter(Parameter = "offset", Type = "Byte", Value = "0-255", Functionality = "Shift within a block.")]
        [OzA_DeviceParameter(Parameter = "data", Type = "String", Value = "Various", Functionality = "Written data.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void WriteRespReceived(Dictionary<string, string> parameters)
        {
            if (parameters.ContainsKey("block_index") && parameters.ContainsKey("offset") &&
                parameters.ContainsKey("data"))
            {
                var index = uint.Parse(parameters["block_index"]);
                var offset = uint.Parse(parameters["offset"]);
                var data = parameters["data"];
                CallOnWrite(index, data, offset);
            }
        }

        #endregion

        #region Allocate command

        /// <summary>
        /// Queues an allocation of amount bytes. is_device goes out as "1" or "0", the same
        /// encoding the replies use for flags. devnum is sent even when is_device is false.
        /// </summary>
        [OzA_CommandName("Allocate command")]
        [OzA_CommandInfo("This command allocates space. The space can be allocated for a device or for any other purpose.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=allocate&devnum=1&amount=200&is_device=1&t=5&id=EEPROM")]
        [OzA_DeviceParameter_C("allocate")]
        [OzA_DeviceParameter(Parameter = "devnum", Type = "Byte", Value = "0-255", Functionality = "Number of the device in the IDManager.")]
        [OzA_DeviceParameter(Parameter = "amount", Type = "Ushort", Value = "0-4096", Functionality = "Allocated space in bytes.")]
        [OzA_DeviceParameter(Parameter = "is_device", Type = "Bool", Value = "0, 1", Functionality = "If TRUE, then the current block will be allocated for a device ID.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Allocate(uint devnum, uint amount, bool is_device)
        {
            var lp = new OzPDULineProtocol
            {
                Command = "allocate",
                Parameters =
                {
                    {"devnum", devnum.ToString()},
                    {"amount", amount.ToString()},
                    { "is_device", is_device ? "1" : "0" },
                }
            };

            AppendToCommandQ(lp);
        }

        #endregion

        #region Allocate response

        /// <summary>
        /// Example: devnum=1, blockindex=1, amount=200 with no is_device gives CallOnAlloc(1, 200,
        /// false). OnAlloc receives only devnum, amount and the flag.
        /// </summary>
        [OzA_CommandName("Response to Allocate command")]
        [OzA_Example("c=allocate_resp&devnum=1&blockindex=1&amount=200&id=EEPROM&t=5")]
        [OzA_DeviceParameter_C("allocate_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "devnum", Type = "Byte", Value = "0-255", Functionality = "Number of the device in the IDManager.")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Ushort", Value = "0-2047", Functionality = "Index of the allocated block.")]
        [OzA_DeviceParameter(Parameter = "amount", Type = "Ushort", Value = "0-4095", Functionality = "Allocated space in bytes.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void AllocateRespReceived(Dictionary<string, string> parameters)
        {
            // Raises OnAlloc only when devnum and amount are present. A missing is_device counts as false.
            if (!(parameters.ContainsKey("devnum") && parameters.ContainsKey("amount")))
                return;
                var devnum = uint.Parse(parameters["devnum"]);
                var amount = uint.Parse(parameters["amount"]);
                var isDevice = parameters.ContainsKey("is_device") && parameters["is_device"].Equals("1");
                CallOnAlloc(devnum, amount, isDevice);
        }

        #endregion

        #region Deallocate command

        /// <summary>
        /// Queues a deallocation under the key "index"; the reply handler accepts either that key
        /// or "blockindex".
        /// </summary>
        [OzA_CommandName("Deallocate command")]
        [OzA_CommandInfo("With this command you can free allocated space from the EEPROM.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=deallocate&index=2&t=6&id=EEPROM")]
        [OzA_DeviceParameter_C("deallocate")]
        [OzA_DeviceParameter(Parameter = "index", Type = "Byte", Value = "0-255", Functionality = "Index of the block to be deallocated.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Deallocate(uint index)
        {
            var lp = new OzPDULineProtocol
            {
                Command = "deallocate",
                Parameters =
                {
                    {"index", index.ToString()}
                }
            };

            AppendToCommandQ(lp);
        }

        #endregion

        #region Deallocate response

        /// <summary>
        /// Example: blockindex=0 gives CallOnDealloc(0). When both keys are present, blockindex is
        /// used, and a non-numeric value throws into the catch in DoDataReceived.
        /// </summary>
        [OzA_CommandName("Response to Deallocate command")]
        [OzA_Example("c=deallocate_resp&blockindex=0&id=EEPROM&t=6")]
        [OzA_DeviceParameter_C("deallocate_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "blockindex", Type = "Byte", Value = "0-255", Functionality = "Index of the deallocated block.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void DeallocateRespReceived(Dictionary<string, string> parameters)
        {
            // The index comes as "blockindex" (the documented key) or as "index". Without either
            // key, no event is raised.
            var indexKey = parameters.ContainsKey("blockindex") ? "blockindex" : "index";
            if (parameters.ContainsKey(indexKey))
            {
                var devnum = uint.Parse(parameters[indexKey]);
                CallOnDealloc(devnum);
            }
        }

        #endregion

        #endregion

        #region Protocol HW -> PC

        /// <summary>
        /// Wraps the values in EEPROMAllocEventArgs and raises OnAlloc. The lambda passed to Raise
        /// logs the message of any exception it is given, at INFO level. The other CallOn helpers
        /// below follow the same pattern with their own event and args type.
        /// </summary>
        void CallOnAlloc(uint devnum, uint amount, bool is_device)
        {

            OnAlloc.Raise(this, new EEPROMAllocEventArgs(devnum, amount, is_device),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnAlloc event. Message: " + exception.Message);
                }
                );
        }

        /// <summary>
        /// Reuses EEPROMAllocEventArgs. Only the first field carries data, namely the value parsed
        /// from "blockindex" or "index". amount is always 0 and is_device is always false.
        /// </summary>
        void CallOnDealloc(uint devnum)
        {

            OnDealloc.Raise(this, new EEPROMAllocEventArgs(devnum, 0, false),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnDealloc event. Message: " + exception.Message);
                }
                );
        }
        /// <summary>
        /// Raises OnReadResp with the block index, the raw data string and the offset.
        /// </summary>
        void CallOnRead(uint index, string data, uint offset)
        {

            OnReadResp.Raise(this, new EEPROMReadEventArgs(index, data, offset),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnRead event. Message: " + exception.Message);
                }
                );
        }

        /// <summary>
        /// Uses EEPROMReadEventArgs as well, so write and read subscribers receive identical
        /// argument shapes.
        /// </summary>
        void CallOnWrite(uint index, string data, uint offset)
        {

            OnWriteResp.Raise(this, new EEPROMReadEventArgs(index, data, offset),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnWrite event. Message: " + exception.Message);
                }
                );
        }

        /// <summary>
        /// The EEPROMInfoEventArgs constructor takes blocks, free space and size in this parameter
        /// order.
        /// </summary>
        void CallOnInfo(uint numBlocks, uint freeSpace, uint size)
        {
            OnInfo.Raise(this, new EEPROMInfoEventArgs(numBlocks, freeSpace, size),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnInfo event. Message: " + exception.Message);
                }
                );
        }

        /// <summary>
        /// The only helper taking an int, matching the int.Parse in ListCountReceived.
        /// </summary>
        void CallOnListCount(int count)
        {
            OnListCount.Raise(this, new EEPROMListCountEventArgs(count),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO, "Error occured during OnListCount event. Message: " + exception.Message);
                }
            );
        }

        /// <summary>
        /// Raises OnListBlock with the block's start, size, device flag and device number.
        /// </summary>
        void CallOnList(uint start, uint size, bool isDev, uint devNum)
        {

            OnListBlock.Raise(this, new EEPROMListEventArgs(start, size, isDev, devNum),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnList event. Message: " + exception.Message);
                }
                );
        }

        /// <summary>
        /// Format replies carry the same counts as info replies, so they are reported with the
        /// info event-args type.
        /// </summary>
        void CallOnFormat(uint numBlocks, uint freeSpace, uint size)
        {
            OnFormat.Raise(this, new EEPROMInfoEventArgs(numBlocks, freeSpace, size),
                (exception) =>
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO,  "Error occured during OnList event. Message: " + exception.Message);
                }
            );
        }

        #endregion

        #region IOzHelp

        /// <summary>
        /// Builds a new help panel on each call. Device is set in the object initializer, so it is
        /// already in place when Init runs.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            var hlp = new OzEEPROMController_Help
            {
                Device = this
            };

            hlp.Init();
            return hlp;
        }

        /// <summary>
        /// Returns a fresh OzGPC_OzEEPROMController, the same type InitGUI creates, but as a
        /// separate instance.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzEEPROMController(this);
        }

        #endregion
    }
}
