/*
 * Runs the shared JobTests cases against CJKEASPlugin and checks the files that ForceGenOnly
 * leaves behind. The overrides supply the plug-in's entry points, its firmware file, the name the
 * file takes on the panel, and the SQL that unflags every panel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CJKEAS_Support_Plugin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CJKEASPlugin's four entry points, called with a scratch installation as PluginHost does.
    /// </summary>
    public class EasJobTests : JobTests
    {
        private readonly CJKEASPlugin plugin = new CJKEASPlugin();

        protected override int DynamicLPGen() { return plugin.DynamicLPGen(sFolder); }
        protected override int ForceGenOnly() { return plugin.ForceGenOnly(sFolder); }
        protected override int ForceLPGenAndUpload() { return plugin.ForceLPGenAndUpload(sFolder); }
        protected override int UploadOnly() { return plugin.UploadOnly(sFolder); }
        protected override string FirmwareFile { get { return "lp-lcd-cjk.bin"; } }
        protected override string RemoteFile { get { return "lp-eas-lop.bin"; } }
        protected override string NoPanelSql { get { return "UPDATE [Local Operator Panels] SET UseAltLang = 0"; } }

        [Fact]
        public void ForceGenOnly_InstallsBaseThenOneGlyphRecordPerCharacterWithCrc()
        {
            Assert.Equal(1, ForceGenOnly());

            byte[] baPack = Firmware();
            byte[] baBase = File.ReadAllBytes(Path.Combine(Install.Stub, "Setup", "CJKEAS", "lp-lcd-base.bin"));
            string sChars = Install.Cjk(Install.EasTableTexts);
            // Each character adds a 34-byte record: its 2-byte code and 32 bytes of 16 by 16 glyph
            // bits. The pack must therefore be the base file plus exactly 34 bytes per distinct
            // character.
            Assert.Equal(baBase.Length + 34 * sChars.Length, baPack.Length);
            // Only the first four bytes may differ from the base file, because they are
            // overwritten with the CRC.
            Assert.Equal(baBase.Skip(4), baPack.Skip(4).Take(baBase.Length - 4));
            for (int i = 0; i < sChars.Length; i++)
            {
                int iRecord = baBase.Length + 34 * i;
                // Records follow the ascending order that Install.Cjk gives, so record i holds the
                // code of sChars[i].
                Assert.Equal(sChars[i], (char)BitConverter.ToUInt16(baPack, iRecord));
                Assert.Contains(baPack.Skip(iRecord + 2).Take(32), b => b != 0);
            }
            Assert.Equal(Install.Crc(baPack, 4), BitConverter.ToUInt32(baPack, 0));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Install.Stub, "Firmware", "lp-lcd-cjk.bin")),
                File.ReadAllBytes(Path.Combine(sFolder, "Firmware", "_lp-tft-cjk.bin")));

            // The row under each cell holds only its frame and the code pixel: no glyph reaches it.
            using (Bitmap bmSheet = new Bitmap(Path.Combine(sFolder, "Setup", "CJKEAS", "Generated", "Font_SimSun_16_16.bmp")))
            {
                // Cells are 18 pixels apart, so y = 17, 35, and so on is the row below each cell.
                // In that row, column 1 of each cell is exempt, and every other pixel must be
                // transparent or red.
                for (int y = 17; y < bmSheet.Height; y += 18)
                {
                    for (int x = 0; x < bmSheet.Width; x++)
                    {
                        Color clPixel = bmSheet.GetPixel(x, y);
                        Assert.True(x % 18 == 1 || clPixel.A == 0 || clPixel.ToArgb() == Color.Red.ToArgb(), string.Format("glyph pixel at {0},{1}", x, y));
                    }
                }
            }
        }

        [Fact]
        public void ForceGenOnly_FallsBackToSimSunWithoutAFontName()
        {
            Install.Sql(sFolder, "UPDATE [General] SET AltFontName = NULL");
            Assert.Equal(1, ForceGenOnly());
            // Without a font name, the lower-case default is used as given in the file name, so
            // the case of Font_simsun matters on a case-sensitive file system.
            Assert.True(File.Exists(Path.Combine(sFolder, "Setup", "CJKEAS", "Generated", "Font_simsun_16_16.bmp")));
        }
    }
}
