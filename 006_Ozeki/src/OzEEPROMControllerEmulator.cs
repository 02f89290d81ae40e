/*
 * Emulates an EEPROM controller that answers line protocol commands the way the device would. It
 * keeps an in-memory table of blocks keyed by device number against a fixed total size of 2400.
 * OnPDUReceived dispatches on the command: most cases build one *_resp PDU, and a shared tail
 * copies t and id from the request and sends it. List instead sends a count header followed by one
 * PDU per block. Free space is the total minus every block size, so format and allocate change
 * what later info replies report.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzEEPROMControllerEmulator : DeviceEmulator
    {
        /// <summary>
        /// Reported as eeprom_size and used as the starting total in getFreeSpace. Allocate's
        /// random start is bounded by the literal 2400, so change both together.
        /// </summary>
        const uint size = 2400;
        /// <summary>
        /// Only sizes count, not where blocks start. With the four seeded blocks it gives 2400 -
        /// (240 + 640 + 360 + 110) = 1050, and after format it gives 2400.
        /// </summary>
        uint getFreeSpace()
        {
            uint free_space = size;
            foreach (uint key in blocks.Keys)
            {
                free_space -= blocks[key].size;
            }
            return free_space;
        }
        /// <summary>
        /// One table entry. is_dev is reported by list as "1" or "0".
        /// </summary>
        private class EEPROM_block
        {
            public uint start;
            public uint size;
            public bool is_dev;
            public EEPROM_block(uint start, uint size, bool is_dev)
            {
                this.start = start;
                this.size = size;
                this.is_dev = is_dev;
            }
        }
        /// <summary>
        /// Keyed by device number; list reports each key as both block_devnum and blockindex.
        /// </summary>
        Dictionary<uint, EEPROM_block> blocks = new Dictionary<uint, EEPROM_block>();
        /// <summary>
        /// Used only for the start offset of a newly allocated block.
        /// </summary>
        Random rand = new Random();
        public OzEEPROMControllerEmulator()
            : base()
        {
            ID = "EEPROM";
            // The seed blocks lie end to end: 0–240, 240–880, 880–1240 and 1240–1350. The first
            // two are device blocks and the last two are not.
            blocks.Add(0, new EEPROM_block(0, 240, true));
            blocks.Add(1, new EEPROM_block(240, 640, true));
            blocks.Add(2, new EEPROM_block(880, 360, false));
            blocks.Add(3, new EEPROM_block(1240, 110, false));
        }
        protected override string getEmulatedDeviceName()
        {
            return "OzEEPROMController";
        }
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // Left null for list, which sends its own PDUs, and for unknown commands, so neither
            // reaches the shared send at the end.
            OzPDULineProtocol response = null;
            switch (pdu.Command)
            {
                case "list":
                    {
                        // Unlike the shared tail, list reads t and id straight from the request,
                        // so both must be present and t must parse as a ushort.
                        sendList(pdu.Parameters["t"], pdu.Parameters["id"]);
                    }
                    break;
                case "format":
                    {
                        response = OzPDULineProtocol.CreatePDU("format_resp");
                        // Clearing happens before the counts are read, so format_resp reports 0
                        // blocks and free_space 2400.
                        blocks.Clear();
                        response.Parameters.Add("num_blocks", blocks.Keys.Count.ToString());
                        response.Parameters.Add("eeprom_size", size.ToString());
                        response.Parameters.Add("free_space", getFreeSpace().ToString());
                    }
                    break;
                case "info":
                    {
                        response = OzPDULineProtocol.CreatePDU("info_resp");
                        response.Parameters.Add("num_blocks", blocks.Keys.Count.ToString());
                        response.Parameters.Add("eeprom_size", size.ToString());
                        response.Parameters.Add("free_space", getFreeSpace().ToString());
                    }
                    break;
                case "read":
                    {
                        response = OzPDULineProtocol.CreatePDU("read_resp");
                        response.Parameters.Add("block_index", pdu.Parameters["blockindex"]);
                        response.Parameters.Add("type", pdu.Parameters["type"]);
                        // The data value is fixed whatever block and offset are asked for. The
                        // request's blockindex key comes back under the name block_index.
                        response.Parameters.Add("data", "974");
                        response.Parameters.Add("offset", pdu.Parameters["offset"]);
                    }
                    break;
                case "write":
                    {
                        response = OzPDULineProtocol.CreatePDU("write_resp");
                        response.Parameters.Add("block_index", pdu.Parameters["blockindex"]);
                        response.Parameters.Add("type", pdu.Parameters["type"]);
                        // Write only echoes the request; the block table is not touched and later
                        // reads return the same fixed data.
                        response.Parameters.Add("data", pdu.Parameters["data"]);
                        response.Parameters.Add("offset", pdu.Parameters["offset"]);
                    }
                    break;
                case "allocate":
                    {
                        response = OzPDULineProtocol.CreatePDU("allocate_resp");
                        // A block is added only for a new devnum, starting at a random offset in
                        // [0, 2400) and always flagged as a device block. A repeated devnum keeps
                        // the old block, yet the reply still echoes the requested amount and
                        // is_device. E.g. devnum=5, amount=100 lowers the next info free_space by
                        // 100.
                        if (!blocks.ContainsKey(uint.Parse(pdu.Parameters["devnum"])))
                        {
                            blocks.Add(uint.Parse(pdu.Parameters["devnum"]), new EEPROM_block((uint)rand.Next(0, 2400), uint.Parse(pdu.Parameters["amount"]), true));
                        }
                        response.Parameters.Add("devnum", pdu.Parameters["devnum"]);
                        response.Parameters.Add("amount", pdu.Parameters["amount"]);
                        response.Parameters.Add("is_device", pdu.Parameters["is_device"]);
                    }
                    break;
                case "deallocate":
                    {
                        response = OzPDULineProtocol.CreatePDU("deallocate_resp");
                        // Echoes the index without removing any block, so free space does not grow
                        // back.
                        response.Parameters.Add("index", pdu.Parameters["index"]);
                    }
                    break;
            }
            if (response != null)
            {
                // t and id are copied only when the request carried them.
                if (pdu.Parameters.ContainsKey("t"))
                    response.Parameters.Add("t", pdu.Parameters["t"]);
                if (pdu.Parameters.ContainsKey("id"))
                    response.Parameters.Add("id", pdu.Parameters["id"]);
                SendPDU(response);
            }
        }
        /// <summary>
        /// Sends list_resp with the block count and the request's t first, then one list PDU per
        /// block. Each block PDU's t is incremented before use, so a request with t=10 and four
        /// blocks gives a header at 10 and entries at 11–14. The ushort counter wraps after 65535
        /// in the default unchecked context.
        /// </summary>
        void sendList(string t, string id)
        {
            ushort t_ushort = ushort.Parse(t);
            OzPDULineProtocol response = null;
            OzPDULineProtocol response2 = null;
            response2 = OzPDULineProtocol.CreatePDU("list_resp");
            response2.Parameters.Add("count", blocks.Count.ToString());
            // t is already a string, so this adds it unchanged.
            response2.Parameters.Add("t", t.ToString());
            response2.Parameters.Add("id", id);
            SendPDU(response2);
            foreach (uint key in blocks.Keys)
            {
                response = OzPDULineProtocol.CreatePDU("list");
                response.Parameters.Add("block_start", blocks[key].start.ToString());
                response.Parameters.Add("block_size", blocks[key].size.ToString());
                response.Parameters.Add("block_is_dev", blocks[key].is_dev ? "1" : "0");
                response.Parameters.Add("block_devnum", key.ToString());
                response.Parameters.Add("blockindex", key.ToString());
                response.Parameters.Add("t", (++t_ushort).ToString());
                response.Parameters.Add("id", id);
                SendPDU(response);
            }
        }
        protected override void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
            base.VirtualSerialPort_OnConnected(sender, e);
        }
    }
}
