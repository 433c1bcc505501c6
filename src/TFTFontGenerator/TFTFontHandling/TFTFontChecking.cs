using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace TFTFontGenerator.TFTFontHandling
{
    class TFTFontChecking
    {
        /********************************************************************
        * Class: TFTFontChecking
        * 
        *  Role:   The role of this class is to compare 2 lists. If the list to ssearch already contains the font file then no need to create a new one. Otherwise we continue by creating a 
        *          new font file and using it in the next function -  fnCreateTft Font File 
        *  Functions:                          General Description:
        *  * fnIsDuplicateList                 Compares our generated list with the list stored in the existing fonts bin.
        *********************************************************************/
        internal int fnIsDuplicateList(ref LinkedList<char> llListToSearch, string sOutputDir)
        {
            // ExistingList.bin is read as consecutive little-endian UInt16 codes, 2 bytes per
            // character, and must be sorted ascending for BinarySearch.
            string existingFontsFileName = "ExistingList.bin";
            string existingFontFileLocation = Path.Combine(sOutputDir, existingFontsFileName);

            // Returns 1 only if every character in the list is already in ExistingList.bin;
            // returns 0 if the file is missing, the list is longer or empty, or any character is
            // absent.
            FileStream existingFont;
            try
            {
                existingFont = new FileStream(existingFontFileLocation, FileMode.Open);
            }
            catch
            {
                Console.WriteLine("File Does not Exist or Error Reading File");
                return 0;
            }
            long existingFontCount;

            // A file of L bytes holds L/2 codes, so a longer search list cannot be covered; an odd
            // trailing byte is ignored.
            if (llListToSearch.Count > existingFont.Length / 2)
            {
                existingFont.Close();
                return 0;
            }
            
            existingFontCount = (existingFont.Length / 2);

            ushort[] existingListInHex = new ushort[existingFontCount];

            char[] charListToCheck = ToArray(ref llListToSearch);
            if (charListToCheck.Length == 0)
            {
                Console.WriteLine("Error: List to Search is Empty or does not exist.");
                existingFont.Close();
                return 0;
            }
            if (charListToCheck.Length > existingFontCount)
            {
                existingFont.Close();
                return 0;
            }
            BinaryReader binreader = new BinaryReader(existingFont);
            for (long i = 0; i < existingFontCount; i++)
            {
                existingListInHex[i] = binreader.ReadUInt16();
            }
            binreader.Close();

            for (long i = 0; i < charListToCheck.Length; i++)
            {
                // Casting a char to ushort keeps the same 16-bit value, so the search matches the
                // stored UInt16 codes.
                if (Array.BinarySearch(existingListInHex, (ushort)charListToCheck[i]) < 0)
                {
                    return 0;
                }
            }

            return 1;
        }

        private char[] ToArray(ref LinkedList<char> llListToConvert)
        {
            char[] chList;
            int iCount;

            try
            {
                iCount = llListToConvert.Count;
                chList = new char[iCount];  //If i < count the list needs resizing (slow)
            }
            catch
            {
                chList = new char[0];
                return chList;
            }

            LinkedListNode<char> chNode = llListToConvert.First;
            for (int i = 0; i < iCount; i++)
            {
                chList[i] = chNode.Value;
                chNode = chNode.Next;
            }
            return chList;
        }
    }
}
