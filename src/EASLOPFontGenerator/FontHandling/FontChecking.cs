using System;
using System.Collections.Generic;
using System.IO;

namespace EASLOPFontGenerator.FontHandling
{
    /// <summary>
    /// Compares a character list with ExistingList.bin, the list of characters that the last
    /// generation wrote: little-endian UInt16 codes in ascending order.
    /// </summary>
    internal class FontChecking
    {
        /// <summary>
        /// Returns 1 when every character of the list is already in the file, 0 when the file is
        /// not found, -1 when the arguments are invalid and -2 when the list is not covered.
        /// </summary>
        internal int fnIsDuplicateList(ref LinkedList<char> llListToSearch, string sOutPutDir)
        {
            if (llListToSearch == null || llListToSearch.Count == 0 || String.IsNullOrEmpty(sOutPutDir))
            {
                Console.WriteLine("Error: List to Search is Empty or does not exist.");
                return -1;
            }
            FileStream fsExistingList;
            try
            {
                fsExistingList = new FileStream(Path.Combine(sOutPutDir, "ExistingList.bin"), FileMode.Open);
            }
            catch
            {
                Console.WriteLine("File Does not Exist or Error Reading File");
                return 0;
            }
            // An odd trailing byte is ignored.
            ushort[] usExistingList = new ushort[fsExistingList.Length / 2];
            using (BinaryReader brExistingList = new BinaryReader(fsExistingList))
            {
                for (long i = 0; i < usExistingList.Length; i++)
                {
                    usExistingList[i] = brExistingList.ReadUInt16();
                }
            }
            foreach (char cChar in llListToSearch)
            {
                if (Array.BinarySearch(usExistingList, (ushort)cChar) < 0)
                {
                    return -2;
                }
            }
            return 1;
        }
    }
}
