using System;
using System.IO;
using System.Linq;


namespace TFTFontGenerator.TFTFontHandling
{
    class CRCFileHandler
    {
        /********************************************************************
        * Functions: fnUpdateBinCRC
        * 
        *  Role:   In CRC custom calculation algorithms we need to update the CRC because of header changes, meta data changes and so forth.     
        *          For this function we are changing the CRC in header so we can use it with the generic CRC Calculator from PowerBase Code
        *********************************************************************/
        internal int fnUpdateBinCRC(string sFilePath)
        {
            ushort usCrcAccu = 0xFFFF;
            FileStream fsFontFileToUpdate;
            try
            {
                fsFontFileToUpdate = new FileStream(sFilePath, FileMode.Open);
                // Setting Position beyond the end of a file shorter than 256 bytes does not throw;
                // the loop then runs zero times and stores the CRC as 0xFFFF.
                fsFontFileToUpdate.Position = 256;
            }
            catch
            {
                Console.WriteLine("File was not found or error opening file.");
                return 0;
            }

            CRCCalculator outCRCCalc = new CRCCalculator();
            char cDataCurrentByte;

            long lFileLength = fsFontFileToUpdate.Length;
            BinaryReader binReadFontFile = new BinaryReader(fsFontFileToUpdate);

            for (long fileStPointer = 256; fileStPointer < lFileLength; fileStPointer++)
            {
                // Each byte is widened to char (0 to 255) and fed into the CRC one at a time, with
                // the running value carried forward.
                cDataCurrentByte = (char)binReadFontFile.ReadByte();
                usCrcAccu = outCRCCalc.CalcCRCI(cDataCurrentByte, 1, usCrcAccu);
            }

            fsFontFileToUpdate.Position = 200;

            BinaryWriter binWriteFontFile = new BinaryWriter(fsFontFileToUpdate);
            // Writes the CRC as 2 little-endian bytes at offset 200.
            binWriteFontFile.Write(usCrcAccu);

            binWriteFontFile.BaseStream.Position = 164;
            // Writes the total file length as a 4-byte little-endian uint at offset 164; these
            // writes stay inside the header, so the length does not change.
            binWriteFontFile.Write((uint)fsFontFileToUpdate.Length);

            binReadFontFile.Close();
            binWriteFontFile.Close();
            return 1;
        }
    }
}
