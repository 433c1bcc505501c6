extern alias eas;
using System;
using System.IO;
using Xunit;
using TFTPClient = eas::Network.TFTPClient;

namespace Tests
{
    public class TFTPClientTests
    {
        [Fact]
        public void Put_DeliversFilesOfPartAndWholeBlocksByteForByte()
        {
            using (Panel panel = new Panel())
            {
                // A fixed seed keeps the file contents the same on every run.
                Random rnd = new Random(7);
                // 1543 bytes is three full 512-byte blocks plus a 7-byte tail. 1024 is an exact
                // multiple, so under TFTP the transfer must end with an empty block.
                foreach (int iLength in new[] { 3 * 512 + 7, 2 * 512 })
                {
                    byte[] baFile = new byte[iLength];
                    rnd.NextBytes(baFile);
                    string sLocal = Path.Combine(Install.NewTemp(), "local.bin");
                    File.WriteAllBytes(sLocal, baFile);

                    new TFTPClient("127.0.0.1").Put("put" + iLength + ".bin", sLocal, 512);

                    Assert.Equal(baFile, File.ReadAllBytes(Path.Combine(panel.Folder, "put" + iLength + ".bin")));
                }
            }
        }

        [Fact]
        public void Put_ThrowsWhenThePanelAnswersWithAnError()
        {
            using (Panel panel = new Panel())
            {
                string sLocal = Path.Combine(Install.NewTemp(), "local.bin");
                File.WriteAllBytes(sLocal, new byte[100]);

                // The remote name contains a folder part. The test expects an error reply to come
                // back from Put as an exception.
                Assert.ThrowsAny<Exception>(() => new TFTPClient("127.0.0.1").Put("no-such-folder/x.bin", sLocal, 512));
            }
        }
    }
}
