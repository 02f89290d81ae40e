/*
 * Builds, serializes and parses an RTCP sender report: the header, the sender SSRC, a five-word
 * sender information block and zero or more six-word reception report blocks. The constructor
 * derives the header fields from the block count. GetBytes copies each part into one buffer in
 * that order, and Parse reads the same layout back at fixed word offsets.
 */
using System;

namespace Ozeki.VoIP {
    internal class RTCPPacketSR : RTCPPacket {
        public uint Ssrc;
        public RTCPSenderInformation SenderInfo;
        public RTCPReceptionReport[] ReportBlocks;

        public RTCPPacketSR(uint ssrc, RTCPSenderInformation senderInfo, RTCPReceptionReport[] reportBlocks) {
            Ssrc = ssrc;
            SenderInfo = senderInfo;
            ReportBlocks = reportBlocks;

            var header = new RTCPPacketHeader();
            header.ReceptionReportCount = ReportBlocks.Length;
            header.PacketType = 200;
            // The header length counts 32-bit words minus one. The header, SSRC and sender info
            // take 1 + 1 + 5 = 7 words, plus 6 per block, so with two blocks the length is 7 + 12
            // - 1 = 18.
            header.Length = (ushort)(7 + 6 * ReportBlocks.Length - 1);

            Header = header;
        } // public RTCPPacketSR(uint ssrc, RTCPSenderInformation senderInfo, RTCPReceptionReport[] reportBlocks) (ends)

        public override uint GetSsrc() => Ssrc;

        public override byte[] GetBytes() {
            // The buffer holds Length + 1 words, e.g. 19 * 4 = 76 bytes for two blocks, which
            // matches the sum of the copied parts.
            byte[] data = new byte[(Header.Length + 1) * sizeof(uint)];
            int offset = 0;

            byte[] headerData = Header.GetData();
            Buffer.BlockCopy(headerData, 0, data, offset, headerData.Length);
            offset += headerData.Length;

            byte[] ssrcData = PacketOperations.BigEndianDWord(Ssrc);
            Buffer.BlockCopy(ssrcData, 0, data, offset, ssrcData.Length);
            offset += ssrcData.Length;

            byte[] senderInfoData = SenderInfo.GetBytes();
            Buffer.BlockCopy(senderInfoData, 0, data, offset, senderInfoData.Length);
            offset += senderInfoData.Length;
            
            foreach (var block in ReportBlocks) {
                byte[] blockData = block.GetBytes();
                Buffer.BlockCopy(blockData, 0, data, offset, blockData.Length);
                offset += blockData.Length;
            } // foreach (var block in ReportBlocks) (ends)

            return data;
        } // public override byte[] GetBytes() (ends)


        public static RTCPPacketSR Parse(byte[] data) {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            // These constructed values are overwritten below by the parsed header, SSRC, sender
            // info and reports.
            var p = new RTCPPacketSR(0, new RTCPSenderInformation(), Array.Empty<RTCPReceptionReport>());

            p.Header = RTCPPacketHeader.Parse(data);
            p.Ssrc = ReadUInt32BigEndian(data, 1);
            p.SenderInfo = RTCPSenderInformation.Parse(data, 2);

            // Report blocks start at word 7, after the header, SSRC and sender info words.
            int reportBlockWordOffset = 7;
            var reports = new RTCPReceptionReport[p.Header.ReceptionReportCount];
            for (int i = 0; i < p.Header.ReceptionReportCount; i++) {
                reports[i] = RTCPReceptionReport.Parse(data, reportBlockWordOffset);
                reportBlockWordOffset += 6; // each report block is 6 words
            } // for (int i = 0; i < p.Header.ReceptionReportCount; i++) (ends)
            p.ReportBlocks = reports;

            return p;
        } // public static RTCPPacketSR Parse(byte[] data) (ends)

    } // internal class RTCPPacketSR : RTCPPacket (ends)
} // namespace Ozeki.VoIP (ends)
