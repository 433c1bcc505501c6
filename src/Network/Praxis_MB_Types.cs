using System;
using System.Net.Sockets;

namespace Network
{
    /// <summary>
    /// Header fields make up 7 bytes on the wire: transaction ID, protocol, length and unit ID.
    /// Length defaults to 1, which counts the unit ID byte.
    /// </summary>
    public class MBAP_HEADER
    {
        // These does not require any conversions as byte ordering is not major issue. 
        public ushort TransactionID;
        public ushort Protocol;
        // This Length is of the bytes of remaining portion of the message.
        private ushort Length = 1;
        //Do not require any conversion as one Byte. 
        public byte UnitID;

        // Check MBAP header for standard protocol
        public bool CheckMBAPHdrForProtocol(ushort i_wProtocol)
        {
             return this.Protocol == i_wProtocol;
        }

        // Standard Modbus Protocol Processing. 
        public void SetMBAPHdrForProtocol(ushort i_wProtocol)
        {
            Protocol = i_wProtocol;
        }
        
        // Set Length of remaining bytes in frame.
        public void SetMBAPHdrLength(ushort i_wSize)
        {
            Length = i_wSize;
        }
   
        // Get The Header Length excluding the size of the Unit ID. 
        public ushort ReturnMBAPHdrLength()
        {
            // This returns the stored value as it is. After SetMBAPToUDPFrame that value is
            // byte-swapped.
            return Length;
        }

        // Return this headers size. 
        public ushort fnGetMBAPHdrSize()
        {
            // 2 for transaction ID, 2 for protocol, 2 for length and 1 for unit id.
            return 7;
        }
    };


    public class UDP_FRAME_PAYLOAD
    {
        static ushort MAX_PRX_PAYLOAD = 1471;

        public MBAP_HEADER Header;
        public PRAXIS_MSG Message;
        public byte[] Body = new byte[MAX_PRX_PAYLOAD];

        // Get the mbap header 
        public byte GetMBAPFromUDPFrame(ref MBAP_HEADER o_pHeader)
        {
            // If either header is null, 0 is returned and o_pHeader is left unchanged.
            if (o_pHeader == null || Header == null)
            {
                return 0;
            }

            // These swaps undo the in-place swap done by SetMBAPToUDPFrame, so o_pHeader receives
            // host-order values.
            o_pHeader.TransactionID = MBTOHs(Header.TransactionID);
            o_pHeader.Protocol = MBTOHs(Header.Protocol);
            o_pHeader.SetMBAPHdrLength(MBTOHs(Header.ReturnMBAPHdrLength()));
            o_pHeader.UnitID = Header.UnitID;
            
            return 1;
        }

        // Pack the UDP Frame before transmission
        public int fnPackUDPFrame()
        {
            if (Header == null || Message == null)
            {
                return 0;
            }
  
            ushort msgLength = (ushort)(Header.ReturnMBAPHdrLength() + 
                                        Message.Header.fnReturnLength());
            // Update the header length
            Header.SetMBAPHdrLength(msgLength); 
            SetMBAPToUDPFrame();
            SetPraxisMsgToUDPFrame(ref Message);

            return 1;
        }

        // Set MBAP to UDP Frame
        public byte SetMBAPToUDPFrame()
        {
            // The swap changes the shared Header instance. Calling it twice restores the original
            // order.
            Header.TransactionID = HTOMBs(Header.TransactionID);
            Header.Protocol = HTOMBs(Header.Protocol);
            Header.SetMBAPHdrLength(HTOMBs(Header.ReturnMBAPHdrLength()));

            return 1;
        }

        // Set Praxis Message to UDP Frame
        public byte SetPraxisMsgToUDPFrame(ref PRAXIS_MSG pmPXMsg)
        {

            // Body layout: bytes 0-1 hold the message length and bytes 2-3 the message ID, each
            // low byte first, followed by the data from byte 4.
            // Set the lower byte of Message Length
            Body[0] = (Byte)(pmPXMsg.Header.fnReturnLength() & 0x00FF);
            
            // Set the higher byte of Message Length
            Body[1] = (Byte)(pmPXMsg.Header.fnReturnLength() >> 8);

            // Set the lower byte of Message ID
            Body[2] = (Byte)(pmPXMsg.Header.MsgID & 0x00FF);

            // Set the higher byte of Message ID
            Body[3] = (Byte)(pmPXMsg.Header.MsgID >> 8);

            // According to the latest protocol 02/09/2015. Message Length Includes Message ID.
            for (int i = 0; i < pmPXMsg.Header.fnReturnLength() + 2; i++)
            {
                this.Body[i+4] = pmPXMsg.Data[i];
            }
            return 1;
        }

        // Praxis to MB. 
        private ushort HTOMBs(ushort i_wValue)
        {
            // This swap works the same on any host byte order. For example, 0x0102 becomes 0x0201,
            // because the cast drops the bits shifted past 16.
            return (ushort)((i_wValue >> 8) | (i_wValue<<8)) ;
        }

        // MB to Praxis.
        private ushort MBTOHs(ushort i_wValue)
        {
            return (ushort)((i_wValue >> 8) | (i_wValue << 8));
        }
        

    }

    public class PRAXIS_MSG_HEADER
    {
        public ushort MsgID;

        // Length is Private as defined by the protocol and all messages starting with a particular MessageID
        // Should have a pre-defined length. 
        private ushort Length = sizeof(UInt16); 
        
        // Returns the length of the Message
        public ushort fnReturnLength()
        {
            // The default is 2, the size of a UInt16.
            return Length;
        }
        
        // Sets the length of the message. 
        // Do not set length if some of the data does not contain a message.
        // Length should always exclude the size of the Block Length in the Packet.
        // CHANGE 02/19/2015 Length Should Includ the Size of Anything after Length
        public void fnSetLength(ushort iLength)
        {
            Length = iLength;
        }
    }

    /// <summary>
    /// Data is 4 bytes shorter than the frame body, because the body keeps 4 bytes for the length
    /// and message ID.
    /// </summary>
    public class PRAXIS_MSG //2 bytes significant
    {
        // Data Length
        private static ushort MAX_PRX_PAYLOAD = 1471;
        /// <summary>
        /// Each instance starts with 0xFFFF, and fResetXProcessor copies this value into the MBAP
        /// protocol field.
        /// </summary>
        private ushort MBAP_PROT_PRAXIS_IOES = 0xFFFF;

        // Message Payload
        public PRAXIS_MSG_HEADER Header = new PRAXIS_MSG_HEADER();

        // Data
        public byte[] Data = new byte[MAX_PRX_PAYLOAD - 4];

        public ushort fnReturnMaxPayLoad()
        {
            return MAX_PRX_PAYLOAD;
        }

        public ushort fnReturnPROT_PRAXIS_IOES()
        {
            return MBAP_PROT_PRAXIS_IOES;
        }

        public void fnSetPROT_PRAXIS_IOES(ushort iProtocol)
        {
            MBAP_PROT_PRAXIS_IOES = iProtocol;
        }

    }


    // Communication Functions
    class PraxisUDP
    {
        // Integer Port Number
        private int iPortNumber = 502;

        // Classes OF Praxis UDP
        // Build a MBAP header
        public MBAP_HEADER mhMHeader = new MBAP_HEADER();

        // UDP Frame Payload
        public UDP_FRAME_PAYLOAD ufpPayLoad = new UDP_FRAME_PAYLOAD();
        
        // Praxis Message SubClasses
        public PRAXIS_MSG_HEADER pmhMsgHeader = new PRAXIS_MSG_HEADER();
        public PRAXIS_MSG pmMsg = new PRAXIS_MSG();

        // Set/Get Functions for this protocol
        private string sIPAddress;
        public void fnSetIPAddress(string sIPAddress)
        {
            this.sIPAddress = sIPAddress;
        }

        internal string fnReturnIPAddress()
        {
            return sIPAddress;
        }

        /// <summary>
        /// Function that resets the x-Processor
        /// </summary>
        /// <param name="strIPAddress"></param>
        /// <param name="i_iValue">0 for Reset Chosen XP, 1 for Reset on Boot, 2 for Reboot XP</param>
        /// <returns></returns>
        public int fResetXProcessor(string strIPAddress, int i_iValue)
        {
            // Sends message 195. For values 1 and 2 the length becomes 8 and Data[2] is set. For 0
            // or any other value, the default length of 2 is sent with zeroed data.
            sIPAddress = strIPAddress;

            // Here Send the message for Reset Processor
            pmhMsgHeader.MsgID = 195;
            pmMsg.Header = pmhMsgHeader;

            mhMHeader.SetMBAPHdrForProtocol(pmMsg.fnReturnPROT_PRAXIS_IOES());
            mhMHeader.UnitID = 0x0;

            ufpPayLoad.Header = mhMHeader;

            // Process the i_iValue
            if ((i_iValue > 0) && (i_iValue <= 0x02))
            {
                // The length is 2 + 4 + 2 = 8.
                ushort i_wLength = (ushort)(pmMsg.Header.fnReturnLength() + 
                                            sizeof(int) + // For the i_iValue Added
                                            sizeof(ushort)); // Size of Message Header. 

                pmMsg.Header.fnSetLength(i_wLength);
                if (i_iValue == 1)
                {
                    pmMsg.Data[2] = 0x02;
                }
                else
                {
                    pmMsg.Data[2] = 0x01;
                }
            }

            ufpPayLoad.Message = pmMsg;
            return fnTransmitData();
        }

        /// <summary>
        /// Function to transmit the data to the x-Processor; returns 1 when it was sent, 0 otherwise
        /// </summary>
        private int fnTransmitData()
        {
            string sIPAddress = fnReturnIPAddress();
            UdpClient udpClientTX = new UdpClient(sIPAddress, iPortNumber);
            
            try
            {
                udpClientTX.Connect(sIPAddress, iPortNumber);
            }
            catch
            {
                Console.WriteLine("Socket couldn't be established");
            }

            // Calculate the MBAPHdr Length Accounting for the unit ID in the header.
            ushort mbaPayLoadLength = (ushort)(mhMHeader.ReturnMBAPHdrLength() +
                                               pmMsg.Header.fnReturnLength() + 2); //0811 Specfic Defines size of Praxis Message. 

            mhMHeader.SetMBAPHdrLength(mbaPayLoadLength);
            ufpPayLoad.Header = mhMHeader;

            // Ensure that everything is arranged in Network Byte Order. 
            ufpPayLoad.SetMBAPToUDPFrame();
            ufpPayLoad.SetPraxisMsgToUDPFrame(ref pmMsg);

            byte[] bytes = this.fnConvertPayloadToByteArray();
            
            try
            {
                // Send UDP Data
                // UdpClient class provides a way to send data without the need for explicitly creating a
                // socket. Specifiy The IP Address and Port Number when the object is instantiated.
                udpClientTX.Send(bytes, bytes.Length);
            }
            catch
            {
                Console.WriteLine("Send on Socket Error");
                return 0;
            }
            finally
            {
                udpClientTX.Close();
            }
            return 1;
        }

        // Convert the Payload to a byte array for transmission
        private byte[] fnConvertPayloadToByteArray()
        {
            MBAP_HEADER mbap = new MBAP_HEADER();
            // Swaps the length back into a separate header so the array size uses the host-order
            // value. For a length of 11 the size is 17: 7 header bytes plus 10 body bytes.
            ufpPayLoad.GetMBAPFromUDPFrame(ref mbap);
            int size = 6 + mbap.ReturnMBAPHdrLength();
            byte[] result = new byte[size];
            // MBAP
            // Transaction Identifier: Lower 8 bits
            result[0] = (Byte)(ufpPayLoad.Header.TransactionID & 0x00FF);
            // Transaction Identifier: Higher 8 bits
            result[1] = (Byte)(ufpPayLoad.Header.TransactionID >> 8);

            // Protocol: Lower 8 bits
            result[2] = (Byte)(ufpPayLoad.Header.Protocol & 0x00FF);
            // Protocol: Higher 8bits
            result[3] = (Byte)(ufpPayLoad.Header.Protocol >> 8);

            // Set the lower byte of MBAP Length
            result[4] = (Byte)(ufpPayLoad.Header.ReturnMBAPHdrLength() & 0x00FF);
            // Set the higher byte of MBAP Length
            result[5] = (Byte)(ufpPayLoad.Header.ReturnMBAPHdrLength() >> 8);

            // UnitID
            result[6] = ufpPayLoad.Header.UnitID;

            // Store the remaining bytes in the buffer
            for (int i = 7; i < size; i++)
            {
                result[i] = ufpPayLoad.Body[i-7];
            }

            // All four objects are replaced here, so the next call starts from the default
            // lengths. Without this, the shared message header would keep the previous length and
            // the MBAP header would keep its swapped values.
            fnClearFrameLoads();

            return result;
        }
        
        // Clear all allocated memory
        private void fnClearFrameLoads()
        {
            ufpPayLoad = new UDP_FRAME_PAYLOAD();
            mhMHeader = new MBAP_HEADER();
            pmhMsgHeader = new PRAXIS_MSG_HEADER();
            pmMsg = new PRAXIS_MSG();
        }
    }
}
