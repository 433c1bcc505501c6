/*
 * Runs the inherited JobTests checks against CJKTFTPlugin by forwarding each entry point with the
 * scratch folder. It adds two plugin-specific tests: one checks that a regenerated list picks up
 * newly added characters, and one walks the generated font pack's header fields and its
 * visualization XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CJK_TFT_Plugin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CJKTFTPlugin's four entry points, called with a scratch installation as PluginHost does.
    /// </summary>
    public class TftJobTests : JobTests
    {
        private readonly CJKTFTPlugin plugin = new CJKTFTPlugin();

        protected override int DynamicLPGen() { return plugin.DynamicLPGen(sFolder); }
        protected override int ForceGenOnly() { return plugin.ForceGenOnly(sFolder); }
        protected override int ForceLPGenAndUpload() { return plugin.ForceLPGenAndUpload(sFolder); }
        protected override int UploadOnly() { return plugin.UploadOnly(sFolder); }
        protected override string FirmwareFile { get { return "lp-tft-cjk.bin"; } }
        protected override string RemoteFile { get { return "lp-tft-cjk.bin"; } }
        /// <summary>
        /// Sets BoardType to 1 on every row of Boards.
        /// </summary>
        protected override string NoPanelSql { get { return "UPDATE [Boards] SET BoardType = 1"; } }

        [Fact]
        public void DynamicLPGen_RecordsAListThatGrew()
        {
            // The first generation records the current characters. The inserted Japanese row then
            // adds 日 and 語, which DynamicLPGen must write into ExistingList.bin.
            Install.Sql(sFolder, NoPanelSql);
            Assert.Equal(1, ForceGenOnly());
            Install.Sql(sFolder, "INSERT INTO [Language] VALUES ('Japanese', '日本語')");
            DynamicLPGen();

            // The list is stored as UTF-16 little-endian, so it is decoded with Encoding.Unicode.
            string sExisting = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(sFolder, "Setup", "CJKTFT", "Debug", "ExistingList.bin")));
            Assert.Contains("日", sExisting);
            Assert.Contains("語", sExisting);
        }

        [Fact]
        public void ForceGenOnly_InstallsSevenSizesIntoThePatchedBaseFile()
        {
            Assert.Equal(1, ForceGenOnly());

            byte[] baPack = Firmware();
            byte[] baBase = File.ReadAllBytes(Path.Combine(Install.Stub, "Setup", "CJKTFT", "lp-cjk-base.bin"));
            // Masking the length with ~1 drops an odd trailing byte so that only whole UTF-16
            // characters are decoded, for example 1001 bytes become 1000.
            string sBase = Encoding.Unicode.GetString(baBase, 0, baBase.Length & ~1);
            // The pack always holds line feed and carriage return besides the CJK characters.
            int iCount = 2 + Install.Cjk(Install.EasTableTexts + Install.TftOnlyTableTexts + Install.XmlTexts + Install.XlsTexts).Length;
            // The base file, but for the fields that the run patches: checked one by one.
            byte[] baPatchedBase = baBase.ToArray();
            foreach (string sId in new[] { "cjk-8", "cjk-10", "cjk-12", "cjk-14", "cjk-16", "cjk-24", "cjk-32" })
            {
                // IndexOf returns a character index, and doubling it gives the byte offset. The
                // 4-byte field sits 40 bytes after the id: an id at character 100 puts the field
                // at byte 240.
                int iField = 2 * sBase.IndexOf(sId, StringComparison.Ordinal) + 40;
                Array.Copy(baPack, iField, baPatchedBase, iField, 4);
                // The field holds an address. Subtracting 0x80F00000 gives the section's offset in
                // the pack, which must fall past the base file with 16 bytes to spare. The
                // section's character count is read 8 bytes into it.
                uint uiSection = BitConverter.ToUInt32(baPack, iField) - 0x80F00000;
                Assert.InRange(uiSection, (uint)baBase.Length, (uint)baPack.Length - 16);
                Assert.Equal(iCount, (int)BitConverter.ToUInt32(baPack, (int)uiSection + 8));
            }
            // Bytes 164–167 hold the pack's total length, and bytes 200–201 hold the value
            // Install.Crc returns for the pack with 256.
            Assert.Equal(baPack.Length, (int)BitConverter.ToUInt32(baPack, 164));
            Assert.Equal(Install.Crc(baPack, 256), BitConverter.ToUInt16(baPack, 200));
            // With every patched field copied over, the rest of the pack's first baBase.Length
            // bytes must equal the base file unchanged.
            Array.Copy(baPack, 164, baPatchedBase, 164, 4);
            Array.Copy(baPack, 200, baPatchedBase, 200, 2);
            Assert.Equal(baPatchedBase, baPack.Take(baBase.Length));

            // The visualization must name the new font file and the "cjk" font, and SimSun must no
            // longer appear.
            string sXml = File.ReadAllText(Path.Combine(sFolder, "Setup", "XP", "XP1", "Pal1131_XP1-visualization.xml"));
            Assert.Contains("FontFilePath=\"fonts\\lp-tft-cjk.bin\"", sXml);
            Assert.Contains("Font=\"cjk\"", sXml);
            Assert.DoesNotContain("SimSun", sXml);
        }
    }
}
