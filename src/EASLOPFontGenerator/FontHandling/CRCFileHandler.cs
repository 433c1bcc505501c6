using System;
using System.IO;
using TFTFontGenerator.TFTFontHandling;

namespace EASLOPFontGenerator.FontHandling
{
    /// <summary>
    /// Patches an LP file's CRC: the project's CRC (CRCCalculator) over the
    /// bytes after the first four, stored in those four as a little-endian UInt32.
    /// </summary>
    internal class CRCFileHandler
    {
        /// <summary>
        /// Returns 0 if the file is not found or can't be opened, 1 once it is patched.
        /// </summary>
        internal int fnUpdateBinCRC(string sFileLoc)
        {
            FileStream fsLPFile;
            try
            {
                fsLPFile = new FileStream(sFileLoc, FileMode.Open);
            }
            catch
            {
                Console.WriteLine("File was not found or error opening file.");
                return 0;
            }
            CRCCalculator crcCalculator = new CRCCalculator();
            ushort usCrcAccu = 0xFFFF;
            fsLPFile.Position = 4;
            for (int iByte = fsLPFile.ReadByte(); iByte >= 0; iByte = fsLPFile.ReadByte())
            {
                usCrcAccu = crcCalculator.CalcCRCI((char)iByte, 1, usCrcAccu);
            }
            fsLPFile.Position = 0;
            using (BinaryWriter bwLPFile = new BinaryWriter(fsLPFile))
            {
                bwLPFile.Write((UInt32)usCrcAccu);
            }
            return 1;
        }
    }
}
