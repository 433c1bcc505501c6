using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The three uploading entry points, which both plug-ins share; each plug-in's test class
    /// runs them through its own entry points, as PluginHost calls them.
    /// </summary>
    public abstract class JobTests
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so each test gets its own copy of the
        /// installation.
        /// </summary>
        protected readonly string sFolder = Install.NewFolder();

        protected abstract int DynamicLPGen();
        protected abstract int ForceGenOnly();
        protected abstract int ForceLPGenAndUpload();
        protected abstract int UploadOnly();
        protected abstract string FirmwareFile { get; }
        protected abstract string RemoteFile { get; }
        // Leaves the database with no panel of the plug-in's kind.
        protected abstract string NoPanelSql { get; }

        protected byte[] Firmware()
        {
            return File.ReadAllBytes(Path.Combine(sFolder, "Firmware", FirmwareFile));
        }

        [Fact]
        public void DynamicLPGen_UploadsOnceAndSkipsACoveredList()
        {
            using (Panel panel = new Panel())
            {
                // The first run finds no list yet and uploads. The second run, with an unchanged
                // database, finds every character covered, returns 0 and sends nothing.
                Assert.Equal(1, DynamicLPGen());
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, RemoteFile)));

                File.Delete(Path.Combine(panel.Folder, RemoteFile));
                Assert.Equal(0, DynamicLPGen());
                Assert.Empty(panel.Received());
            }
        }

        [Fact]
        public void ForceLPGenAndUpload_UploadsACoveredList()
        {
            // Generating first leaves the list covered, which ForceLPGenAndUpload must disregard
            // and upload anyway.
            Assert.Equal(1, ForceGenOnly());
            using (Panel panel = new Panel())
            {
                Assert.Equal(1, ForceLPGenAndUpload());
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, RemoteFile)));
            }
        }

        [Fact]
        public void AFailedInstallStopsTheRunBeforeAnyUpload()
        {
            // A folder where the backup of the firmware file goes makes its move fail.
            Directory.CreateDirectory(Path.Combine(sFolder, "Firmware", "_lp-tft-cjk.bin"));
            byte[] baOld = Firmware();
            using (Panel panel = new Panel())
            {
                // All three generating entry points return 0 and send nothing, and the installed
                // firmware stays as it was.
                Assert.Equal(0, DynamicLPGen());
                Assert.Equal(0, ForceLPGenAndUpload());
                Assert.Equal(0, ForceGenOnly());
                Assert.Empty(panel.Received());
            }
            Assert.Equal(baOld, Firmware());
        }

        [Fact]
        public void UploadOnly_SendsTheFirmwareFileOnlyToPanelsOfItsKind()
        {
            using (Panel panel = new Panel())
            {
                Assert.Equal(1, UploadOnly());
                Assert.Equal(Firmware(), File.ReadAllBytes(Path.Combine(panel.Folder, RemoteFile)));

                File.Delete(Path.Combine(panel.Folder, RemoteFile));
                // With no panel of the plug-in's kind left, UploadOnly returns 0 and sends
                // nothing.
                Install.Sql(sFolder, NoPanelSql);
                Assert.Equal(0, UploadOnly());
                Assert.Empty(panel.Received());
            }
        }
    }
}
