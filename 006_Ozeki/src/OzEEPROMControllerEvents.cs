/*
 * Event argument classes carrying EEPROM controller results: overall info, the list count, one
 * list entry, read data and allocation details. Each class takes its values in the constructor and
 * keeps them in properties with private setters, so they cannot be changed from outside after
 * construction.
 */
using System;

namespace Ozeki
{
    #region OzEEPROMControllerEvents
    public class EEPROMInfoEventArgs : EventArgs
    {
        public uint FreeSpace { get; private set; }
        public uint Size { get; private set; }
        public uint NumBlocks { get; private set; }

        /// <summary>
        /// Argument order is numBlocks, freeSpace, size, which differs from the property
        /// declaration order, so check the callers when editing. The values match the info_resp
        /// parameters num_blocks, free_space and eeprom_size.
        /// </summary>
        public EEPROMInfoEventArgs(uint numBlocks, uint freeSpace, uint size)
        {
            NumBlocks = numBlocks;
            FreeSpace = freeSpace;
            Size = size;
        }
    }

    public class EEPROMListCountEventArgs : EventArgs
    {
        /// <summary>
        /// An int, unlike the uint fields of the other classes; it matches the count parameter of
        /// list_resp.
        /// </summary>
        public int Count { get; private set; }

        public EEPROMListCountEventArgs(int count)
        {
            Count = count;
        }
    }

    public class EEPROMListEventArgs : EventArgs
    {
        public uint Start { get; private set; }
        public uint Size { get; private set; }
        public bool IsDev { get; private set; }
        public uint DevNum { get; private set; }

        /// <summary>
        /// The fields match the block_start, block_size, block_is_dev and block_devnum parameters
        /// of each list PDU.
        /// </summary>
        public EEPROMListEventArgs(uint start, uint size, bool isDev, uint devNum)
        {
            Start = start;
            Size = size;
            IsDev = isDev;
            DevNum = devNum;
        }
    }


    public class EEPROMReadEventArgs : EventArgs
    {
        /// <summary>
        /// The fields match the block_index, data and offset parameters of read_resp; Data stays a
        /// string as sent.
        /// </summary>
        public uint Index { get; private set; }
        public string Data { get; private set; }
        public uint Offset { get; private set; }

        public EEPROMReadEventArgs(uint index, string data, uint offset)
        {
            Index = index;
            Data = data;
            Offset = offset;
        }
    }

    public class EEPROMAllocEventArgs : EventArgs
    {
        public uint Devnum { get; private set; }
        public uint Amount { get; private set; }
        public bool Is_device { get; private set; }

        /// <summary>
        /// Defaults let an instance be built from devnum alone, with amount 0 and is_device false.
        /// </summary>
        public EEPROMAllocEventArgs(uint devnum, uint amount = 0, bool is_device = false)
        {
            Devnum = devnum;
            Amount = amount;
            Is_device = is_device;
        }
    }

    #endregion
}
