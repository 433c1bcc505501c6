using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EASLOPFontGenerator;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TFTFontGenerator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Extraction, identification and generation rules, through the FontHandler and
    /// TFTFontHandler facades.
    /// </summary>
    public class TFTFontHandlerTests
    {
        private readonly FontHandler easHandler = new FontHandler();
        private readonly TFTFontHandler tftHandler = new TFTFontHandler();

        private static string Config(string sFolder)
        {
            return sFolder + @"\Setup\Config.mdb";
        }

        [Fact]
        public void LOPLanguagExtraction_GivesSortedDistinctCharactersOfEveryReadableTable()
        {
            string sFolder = Install.NewFolder();
            // Each handler returns the sorted distinct CJK characters of the tables it reads; the
            // TFT handler reads the EAS tables plus its own.
            Assert.Equal(Install.Cjk(Install.EasTableTexts), new string(easHandler.LOPLanguagExtraction(Config(sFolder)).ToArray()));
            Assert.Equal(Install.Cjk(Install.EasTableTexts + Install.TftOnlyTableTexts), new string(tftHandler.LOPLanguagExtraction(Config(sFolder)).ToArray()));

            // Dropping Mimics shows that a missing table is skipped rather than fatal: only its
            // characters disappear.
            Install.Sql(sFolder, "DROP TABLE [Mimics]");
            string sWithoutMimics = Install.EasTableTexts.Replace(Install.MimicsTexts, "");
            Assert.Equal(Install.Cjk(sWithoutMimics), new string(easHandler.LOPLanguagExtraction(Config(sFolder)).ToArray()));
            Assert.Equal(Install.Cjk(sWithoutMimics + Install.TftOnlyTableTexts), new string(tftHandler.LOPLanguagExtraction(Config(sFolder)).ToArray()));
        }

        [Fact]
        public void IdentifyXPs_TakesFlaggedPanelsAndTftBoardsOnly()
        {
            string sFolder = Install.NewFolder();
            // The stock database yields exactly one panel, at 127.0.0.1.
            Assert.Equal(new[] { "127.0.0.1" }, easHandler.IdentifyXPs(Config(sFolder)));

            LinkedList<int> llNumbers = new LinkedList<int>();
            LinkedList<string> llIPs = new LinkedList<string>();
            tftHandler.IdentifyXPs(Config(sFolder), ref llNumbers, ref llIPs);
            Assert.Equal(new[] { 1 }, llNumbers);
            Assert.Equal(new[] { "127.0.0.1" }, llIPs);

            // The IPs stay in step with the XP numbers: the first row of an XP with several, none
            // for one with no row.
            Install.Sql(sFolder, "INSERT INTO [XProcessor] VALUES (1, '127.0.0.9'); INSERT INTO [Boards] VALUES (3, 930980), (4, 6022641); INSERT INTO [XProcessor] VALUES (4, '127.0.0.4')");
            llNumbers.Clear();
            llIPs.Clear();
            tftHandler.IdentifyXPs(Config(sFolder), ref llNumbers, ref llIPs);
            // The inserted board rows add XPs 3 and 4 after 1. The IP list gets null for XP 3, so
            // index i of both lists still refers to the same XP.
            Assert.Equal(new[] { 1, 3, 4 }, llNumbers);
            Assert.Equal(new[] { "127.0.0.1", null, "127.0.0.4" }, llIPs);
        }

        [Fact]
        public void AMissingDatabaseGivesEmptyLists()
        {
            string sConfig = Config(Install.NewTemp());
            LinkedList<int> llNumbers = new LinkedList<int>();
            LinkedList<string> llIPs = new LinkedList<string>();
            tftHandler.IdentifyXPs(sConfig, ref llNumbers, ref llIPs);

            // Every reader answers the failed open with an empty list rather than an exception.
            Assert.Empty(easHandler.LOPLanguagExtraction(sConfig));
            Assert.Empty(tftHandler.LOPLanguagExtraction(sConfig));
            Assert.Empty(easHandler.IdentifyXPs(sConfig));
            Assert.Empty(llNumbers);
            Assert.Empty(llIPs);
        }

        [Fact]
        public void LangTableExtraction_GivesTheCharactersBelowTheHeaderOrNullForANonWorkbook()
        {
            // Row 0 is a header whose 言語 must not appear. The space and the second 確認 must not
            // appear either, and the English column adds no CJK characters.
            string[,] sRows = { { "English", "言語" }, { "Start pump", "起動ポンプ" }, { "Stop\nall", "全停止" }, { "Acknowledge", "確認 確認" } };
            HSSFWorkbook wbTable = new HSSFWorkbook();
            ISheet shTexts = wbTable.CreateSheet("Texts");
            for (int i = 0; i < sRows.GetLength(0); i++)
            {
                IRow rwRow = shTexts.CreateRow(i);
                rwRow.CreateCell(0).SetCellValue(sRows[i, 0]);
                rwRow.CreateCell(1).SetCellValue(sRows[i, 1]);
            }
            wbTable.CreateSheet("English");
            wbTable.CreateSheet("Alternative");
            string sFile = Path.Combine(Install.NewTemp(), "AltLanguage.xls");
            using (FileStream fsFile = File.Create(sFile))
            {
                wbTable.Write(fsFile);
            }
            Assert.Equal(Install.Cjk("起動ポンプ全停止確認"), new string(tftHandler.LangTableExtraction(sFile).ToArray()));

            // A file that is not an .xls makes the workbook load throw, and the handler turns that
            // into null rather than an empty list.
            File.WriteAllText(sFile, "not a workbook");
            Assert.Null(tftHandler.LangTableExtraction(sFile));
        }

        [Fact]
        public void FontGenerator_KeepsTheFirst1000CharactersAndDrawsTheRestAsExcluded()
        {
            string sFolder = Install.NewFolder();
            // 1001 consecutive characters from U+4E00, one more than the pack keeps.
            TFTFontGenerator.SFontGenerationInfo SInfo = new TFTFontGenerator.SFontGenerationInfo
            {
                iCharHeightPixels = 14, iCharWidthPixels = 16, iFontSize = 8, sFontName = "SimSun",
                sOutputDir = sFolder + @"\Setup\",
                llCharacterList = new LinkedList<char>(Enumerable.Range(0x4E00, 1001).Select(i => (char)i))
            };
            tftHandler.FontGenerator(ref SInfo);

            string sTft = Path.Combine(sFolder, "Setup", "CJKTFT");
            byte[] baPack = File.ReadAllBytes(Path.Combine(sTft, "Generated", "lp-tft-cjk.bin"));
            string sBase = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(sTft, "lp-cjk-base.bin")));
            // The base file is read as UTF-16 text to find the size-8 section name. The UInt32 40
            // bytes past that name, less 0x80F00000, is the section's offset in the pack, and the
            // word 8 bytes into the section is its character count.
            uint uiSection = BitConverter.ToUInt32(baPack, 2 * sBase.IndexOf("cjk-8", StringComparison.Ordinal) + 40) - 0x80F00000;
            Assert.Equal(1000u, BitConverter.ToUInt32(baPack, (int)uiSection + 8));
            // 1000 two-byte codes make 2000 bytes, so the extra character is left out of the list
            // as well, and it goes to the Excluded sheet instead.
            Assert.Equal(2000, new FileInfo(Path.Combine(sTft, "Debug", "ExistingList.bin")).Length);
            Assert.True(File.Exists(Path.Combine(sTft, "Excluded", "Font_8_16.bmp")));
        }
    }
}
