using System;
using System.IO;
using System.Linq;
using CJKEAS_Support_Plugin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CJKEASPlugin's four entry points, called with a scratch installation as PluginHost does.
    /// </summary>
    public class EasJobTests
    {
        private readonly CJKEASPlugin plugin = new CJKEASPlugin();
        private readonly string sFolder = Install.NewFolder();

        private byte[] Firmware()
        {
            return File.ReadAllBytes(Path.Combine(sFolder, "Firmware", "lp-lcd-cjk.bin"));
        }

        [Fact]
        public void ForceGenOnly_InstallsBaseThenOneGlyphRecordPerCharacterWithCrc()
        {
            Assert.Equal(1, plugin.ForceGenOnly(sFolder));

            byte[] baPack = Firmware();
            byte[] baBase = File.ReadAllBytes(Path.Combine(Install.Stub, "Setup", "CJKEAS", "lp-lcd-base.bin"));
            string sChars = Install.Cjk(Install.EasTableTexts);
            Assert.Equal(baBase.Length + 34 * sChars.Length, baPack.Length);
            Assert.Equal(baBase.Skip(4), baPack.Skip(4).Take(baBase.Length - 4));
            for (int i = 0; i < sChars.Length; i++)
            {
                int iRecord = baBase.Length + 34 * i;
                Assert.Equal(sChars[i], (char)BitConverter.ToUInt16(baPack, iRecord));
                Assert.Contains(baPack.Skip(iRecord + 2).Take(32), b => b != 0);
            }
            Assert.Equal(Install.Crc(baPack, 4), BitConverter.ToUInt32(baPack, 0));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Install.Stub, "Firmware", "lp-lcd-cjk.bin")),
                File.ReadAllBytes(Path.Combine(sFolder, "Firmware", "_lp-tft-cjk.bin")));
        }

        [Fact]
        public void DynamicLPGen_UploadsOnceAndSkipsACoveredList()
        {
            using (Panel panel = new Panel())
            {
                Assert.Equal(1, plugin.DynamicLPGen(sFolder));
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, "lp-eas-lop.bin")));

                File.Delete(Path.Combine(panel.Folder, "lp-eas-lop.bin"));
                Assert.Equal(0, plugin.DynamicLPGen(sFolder));
                Assert.Empty(panel.Received());
            }
        }

        [Fact]
        public void ForceLPGenAndUpload_UploadsACoveredList()
        {
            Assert.Equal(1, plugin.ForceGenOnly(sFolder));
            using (Panel panel = new Panel())
            {
                Assert.Equal(1, plugin.ForceLPGenAndUpload(sFolder));
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, "lp-eas-lop.bin")));
            }
        }

        [Fact]
        public void UploadOnly_SendsTheFirmwareFileOnlyToFlaggedPanels()
        {
            using (Panel panel = new Panel())
            {
                Assert.Equal(1, plugin.UploadOnly(sFolder));
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, "lp-eas-lop.bin")));

                File.Delete(Path.Combine(panel.Folder, "lp-eas-lop.bin"));
                Install.Sql(sFolder, "UPDATE [Local Operator Panels] SET UseAltLang = 0");
                Assert.Equal(0, plugin.UploadOnly(sFolder));
                Assert.Empty(panel.Received());
            }
        }
    }
}
