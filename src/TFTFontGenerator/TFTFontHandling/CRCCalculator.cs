using System.Linq;

namespace TFTFontGenerator.TFTFontHandling
{
    class CRCCalculator
    {
        //The CRC calculation came up for the PowerBase Bootloader in Assembly Code which was converted to C++. This class 
        //uses the same function from our power base code.

        /* In brief:							   	*/
        /* Modified from a well known algorithm and 		*/
        /* is called "bitwise version"				*/

        static ushort POLINOM = 0xA001;

        /// <summary>
        /// Reflected CRC-16 with polynomial 0xA001, processing one value per call; i_pcMessagePtr
        /// is a char value, not a pointer, and ++ steps that value. It is correct only when called
        /// with i_ulLength 1.
        /// </summary>
        internal ushort CalcCRCI(char i_pcMessagePtr, ulong i_ulLength, ushort i_usStartValue)
        {
            ulong usCRCShft;
            // Held in a ulong, but only the low 16 bits stay set, because the start value is
            // 16-bit and each step shifts right; the result cast to ushort is therefore exact.
            ulong usCRC = i_usStartValue;
            for (ulong ulCount = 0; ulCount < i_ulLength; ulCount++)
            {
                usCRC = usCRC ^ (i_pcMessagePtr++);
                for (ulong ulIter = 0; ulIter < 8; ulIter++)
                {
                    usCRCShft = (usCRC & 0x0001);
                    usCRC = usCRC >> 1;
                    if (usCRCShft > 0)
                    {
                        usCRC = usCRC ^ POLINOM;
                    }
                }
            }
            return (ushort)usCRC;
        }

        /***************************** FUNCTION ****************************************************/
        /* Function:     UShort CalcCRC(UChar i_pcMessagePtr, ULong i_ulLength)            */
        /* Parameters:    i_pcMessagePtr = Pointer to start of data                */
        /*       i_ulLength = length of data                   */
        /* Return values: Calculated Checksum                     */
        /* Description:   -                            */
        /*                            */
        /*******************************************************************************************/
        private ushort CalcCRC(char i_pcMessagePtr, ulong i_ulLength)
        {
            return CalcCRCI(i_pcMessagePtr, i_ulLength, 0xFFFF);
        }
    }
}
