using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BootLoader
{
    /// <summary>
    /// Talks to the unit's bootloader on the one MPUSB handle DeviceHandler gives it, writing and
    /// reading on that handle. The bootloader's requests begin with BootloaderRequest, never with
    /// 0x31 (M_T.mtPcToPic) as every application command does, and their codes lie outside CMD:
    ///   ask version:    55 A1                                  answer: 55 A1, 10 version, 10 date
    ///   write a block:  55 A2, offset (4 bytes, low first), count, count bytes of the image
    ///   start firmware: 55 A3                                  the unit restarts into the image
    /// No request is longer than one 64-byte packet.
    /// </summary>
    public class BootLoaderIF
    {
        private const byte BootloaderRequest = 0x55;
        private const byte AskVersion = 0xA1;
        private const byte WriteBlock = 0xA2;
        private const byte StartFirmware = 0xA3;
        private const int PacketSize = 64;
        private const int BlockHeaderSize = 7;
        private const int FieldSize = 10;
        private const int Timeout = 100;

        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBRead(uint USBHandle, byte[] ReadDataBuffer, int ReadDataBufferSize, ref int pReceivedByteSize, int Milliseconds);
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBWrite(uint USBHandle, byte[] WriteDataBuffer, int WriteDataBufferSize, ref int pSentByteSize, int Milliseconds);

        public delegate void WriteProccessEventHandler(object sender, double percent);
        public event WriteProccessEventHandler WriteProccess;
        public delegate void DataChangedEventHandler(object sender, string comment);
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// True only when the bootloader answers the version request; a unit running its
        /// application, or an invalid handle, gives no answer and so false.
        /// </summary>
        public bool IsInBootLoader(uint handle, out string ver, out string date)
        {
            ver = string.Empty;
            date = string.Empty;
            if (!Send(handle, new byte[] { BootloaderRequest, AskVersion }))
            {
                return false;
            }
            byte[] answer = new byte[PacketSize];
            int received = 0;
            MPUSBRead(handle, answer, PacketSize, ref received, Timeout);
            if (received < 2 + 2 * FieldSize || answer[0] != BootloaderRequest || answer[1] != AskVersion)
            {
                return false;
            }
            ver = Encoding.ASCII.GetString(answer, 2, FieldSize).TrimEnd('\0');
            date = Encoding.ASCII.GetString(answer, 2 + FieldSize, FieldSize).TrimEnd('\0');
            return true;
        }

        /// <summary>
        /// Writes the image in filePath block by block, reporting the percent written after each
        /// block, then starts it. A missing file or a packet the unit does not take throws.
        /// </summary>
        public void DownloadFirmware(uint handle, string filePath)
        {
            byte[] image = File.ReadAllBytes(filePath);
            OnDataChanged("Writing " + Path.GetFileName(filePath));
            for (int offset = 0; offset < image.Length; offset += PacketSize - BlockHeaderSize)
            {
                int count = Math.Min(PacketSize - BlockHeaderSize, image.Length - offset);
                byte[] packet = new byte[BlockHeaderSize + count];
                packet[0] = BootloaderRequest;
                packet[1] = WriteBlock;
                for (int i = 0; i < 4; i++)
                {
                    packet[2 + i] = (byte)(offset >> (8 * i));
                }
                packet[6] = (byte)count;
                Array.Copy(image, offset, packet, BlockHeaderSize, count);
                if (!Send(handle, packet))
                {
                    throw new IOException("The bootloader did not take the block at " + offset);
                }
                if (WriteProccess != null)
                {
                    WriteProccess(this, 100.0 * (offset + count) / image.Length);
                }
            }
            OnDataChanged("Firmware written");
            if (!Send(handle, new byte[] { BootloaderRequest, StartFirmware }))
            {
                throw new IOException("The bootloader did not take the start request");
            }
        }

        private static bool Send(uint handle, byte[] packet)
        {
            int sent = 0;
            MPUSBWrite(handle, packet, packet.Length, ref sent, Timeout);
            return sent == packet.Length;
        }

        private void OnDataChanged(string comment)
        {
            if (DataChanged != null)
            {
                DataChanged(this, comment);
            }
        }
    }
}
