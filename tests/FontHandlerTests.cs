/*
 * Checks two EAS generator rules through FontHandler: how IsDuplicateList tells its four outcomes
 * apart, and how PatchLPFile stores the CRC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EASLOPFontGenerator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The EAS generator's rules, through its FontHandler facade.
    /// </summary>
    public class FontHandlerTests
    {
        private readonly FontHandler fHandler = new FontHandler();

        [Fact]
        public void IsDuplicateList_TellsCoveredMissingInvalidAndUncoveredApart()
        {
            string sDir = Install.NewTemp();
            LinkedList<char> llList = new LinkedList<char>("中文");
            // The new folder has no ExistingList.bin yet, so the result is 0.
            Assert.Equal(0, fHandler.IsDuplicateList(ref llList, sDir));

            using (BinaryWriter bwExisting = new BinaryWriter(File.Create(Path.Combine(sDir, "ExistingList.bin"))))
            {
                // Install.Cjk sorts the codes in ascending order, which the binary search over the
                // file needs.
                foreach (char cChar in Install.Cjk("中文总览"))
                {
                    bwExisting.Write((UInt16)cChar);
                }
            }
            Assert.Equal(1, fHandler.IsDuplicateList(ref llList, sDir));

            LinkedList<char> llUncovered = new LinkedList<char>("中高");
            // 高 is not in the file, so this list is not covered.
            Assert.Equal(-2, fHandler.IsDuplicateList(ref llUncovered, sDir));

            LinkedList<char> llEmpty = new LinkedList<char>();
            LinkedList<char> llNone = null;
            // The argument checks come before the file is opened, so -1 is returned even though
            // the file now exists.
            Assert.Equal(-1, fHandler.IsDuplicateList(ref llEmpty, sDir));
            Assert.Equal(-1, fHandler.IsDuplicateList(ref llNone, sDir));
            Assert.Equal(-1, fHandler.IsDuplicateList(ref llList, null));
        }

        [Fact]
        public void PatchLPFile_WritesTheCrcOfTheRestIntoTheFirstFourBytes()
        {
            string sFile = Path.Combine(Install.NewTemp(), "lp.bin");
            File.WriteAllBytes(sFile, new byte[] { 0xAA, 0xBB, 0xCC, 0xDD, (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9' });

            Assert.Equal(1, fHandler.PatchLPFile(sFile));
            // The CRC covers only the nine digits after the four leading bytes. It is stored
            // zero-extended and little-endian in those four bytes.
            Assert.Equal(0x4B37u, BitConverter.ToUInt32(File.ReadAllBytes(sFile), 0));
            Assert.Equal(0, fHandler.PatchLPFile(sFile + ".missing"));
        }
    }
}
