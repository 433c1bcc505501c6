using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Network
{
    /// <summary>
    /// Sends a file to an XP by a TFTP write (RFC 1350, octet mode) on the standard port 69.
    /// </summary>
    public class TFTPClient
    {
        private string sServerAddress;
        private int iServerPort = 69;
        // Each packet is sent again after this many milliseconds without its ACK, a few times.
        private int iTimeOutMs = 1000;
        private int iMaxResends = 5;

        public TFTPClient(string sIPAddress)
        {
            sServerAddress = sIPAddress;
        }

        /// <summary>
        /// Sends sLocalFile as sRemoteFile in blocks of iBlockSize bytes, numbered from 1; the last
        /// block is shorter, or empty when the file fills whole blocks. Throws on an ERROR packet or
        /// when a packet stays unanswered after the resends.
        /// </summary>
        public void Put(string sRemoteFile, string sLocalFile, int iBlockSize)
        {
            byte[] baFile = File.ReadAllBytes(sLocalFile);
            using (UdpClient udpClient = new UdpClient())
            {
                udpClient.Client.ReceiveTimeout = iTimeOutMs;
                // WRQ: opcode 2, file name, 0, mode, 0
                byte[] baRequest = Encoding.ASCII.GetBytes("\0\u0002" + sRemoteFile + "\0octet\0");
                // The server answers from a port of its own, where the data then goes.
                IPEndPoint ipServer = fnSendAndWaitAck(udpClient, baRequest, new IPEndPoint(IPAddress.Parse(sServerAddress), iServerPort), 0);
                for (int iBlock = 1; (iBlock - 1) * iBlockSize <= baFile.Length; iBlock++)
                {
                    int iOffset = (iBlock - 1) * iBlockSize;
                    int iLength = Math.Min(iBlockSize, baFile.Length - iOffset);
                    // DATA: opcode 3, block number, data
                    byte[] baData = new byte[4 + iLength];
                    baData[1] = 3;
                    baData[2] = (byte)(iBlock >> 8);
                    baData[3] = (byte)iBlock;
                    Array.Copy(baFile, iOffset, baData, 4, iLength);
                    fnSendAndWaitAck(udpClient, baData, ipServer, (ushort)iBlock);
                }
            }
        }

        /// <summary>
        /// Sends the packet until the ACK of usBlock arrives and returns where it came from.
        /// </summary>
        private IPEndPoint fnSendAndWaitAck(UdpClient udpClient, byte[] baPacket, IPEndPoint ipTarget, ushort usBlock)
        {
            for (int iTry = 0; iTry <= iMaxResends; iTry++)
            {
                udpClient.Send(baPacket, baPacket.Length, ipTarget);
                try
                {
                    while (true)
                    {
                        IPEndPoint ipFrom = new IPEndPoint(IPAddress.Any, 0);
                        byte[] baReply = udpClient.Receive(ref ipFrom);
                        // ERROR: opcode 5, error code, message, 0
                        if (baReply.Length >= 4 && baReply[1] == 5)
                        {
                            throw new IOException("TFTP error: " + Encoding.ASCII.GetString(baReply, 4, baReply.Length - 4).TrimEnd('\0'));
                        }
                        // ACK: opcode 4, block number; an ACK of an earlier block is not answered.
                        if (baReply.Length >= 4 && baReply[1] == 4 && (ushort)((baReply[2] << 8) | baReply[3]) == usBlock)
                        {
                            return ipFrom;
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }
            throw new IOException("TFTP: no answer from " + ipTarget);
        }
    }
}
