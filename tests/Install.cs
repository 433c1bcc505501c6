using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The upload tests share the panel stand-in's port 69, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Scratch installation folders built from stubs/install, and the texts that its files hold.
    /// </summary>
    internal static class Install
    {
        // CJK texts of Setup/Config.sql: those of the table Mimics, those of all the tables that
        // both plug-ins read, and those of the tables that only the TFT plug-in reads.
        internal const string MimicsTexts = "总览";
        internal const string EasTableTexts = "高温报警主机转速传感器故障报警系统机舱中文" + MimicsTexts + "正常失败低高";
        internal const string TftOnlyTableTexts = "作业完成树";
        // CJK texts of the visualization XML and of AltLanguage.xls below its header row.
        internal const string XmlTexts = "左舷主机燃油压力右舷主机冷却水温度启动滑油泵停止发电机并车空压机运行日用柜液位";
        internal const string XlsTexts = "起動ポンプ全停止確認";

        internal static readonly string Stub = FindStub();

        /// <summary>
        /// Copies stubs/install to a new folder and builds Setup\Config.mdb from Config.sql.
        /// </summary>
        internal static string NewFolder()
        {
            string sFolder = NewTemp();
            foreach (string sFile in Directory.GetFiles(Stub, "*", SearchOption.AllDirectories))
            {
                string sCopy = sFolder + sFile.Substring(Stub.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(sCopy));
                File.Copy(sFile, sCopy);
            }
            Sql(sFolder, ".read " + Path.Combine(sFolder, "Setup", "Config.sql"));
            return sFolder;
        }

        internal static void Sql(string sFolder, string sCommand)
        {
            Process prSqlite = Process.Start(new ProcessStartInfo("sqlite3", string.Format("\"{0}\" \"{1}\"", Path.Combine(sFolder, "Setup", "Config.mdb"), sCommand)) { UseShellExecute = false });
            prSqlite.WaitForExit();
            Assert.Equal(0, prSqlite.ExitCode);
        }

        internal static string NewTemp()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "cjk-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        /// <summary>
        /// The distinct CJK characters (0x3000 and up) of the texts, ascending.
        /// </summary>
        internal static string Cjk(string sTexts)
        {
            return new string(sTexts.Where(c => c >= 0x3000).Distinct().OrderBy(c => c).ToArray());
        }

        /// <summary>
        /// CRC-16 (reflected, polynomial 0xA001, start 0xFFFF) of the bytes from iStart on.
        /// </summary>
        internal static ushort Crc(byte[] baData, int iStart)
        {
            ushort usCrc = 0xFFFF;
            for (int i = iStart; i < baData.Length; i++)
            {
                usCrc ^= baData[i];
                for (int iBit = 0; iBit < 8; iBit++)
                {
                    usCrc = (usCrc & 1) != 0 ? (ushort)((usCrc >> 1) ^ 0xA001) : (ushort)(usCrc >> 1);
                }
            }
            return usCrc;
        }

        private static string FindStub()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sDir, "stubs", "install")))
            {
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            }
            return Path.Combine(sDir, "stubs", "install");
        }
    }

    /// <summary>
    /// The panel stand-in: tftpd-hpa receiving into a folder of its own at 127.0.0.1.
    /// </summary>
    internal sealed class Panel : IDisposable
    {
        internal readonly string Folder = Install.NewTemp();
        private readonly Process prTftpd;

        internal Panel()
        {
            prTftpd = Process.Start(new ProcessStartInfo("/usr/sbin/in.tftpd", "--listen --foreground --address 127.0.0.1:69 --create --secure --user root " + Folder) { UseShellExecute = false });
            Thread.Sleep(300);
        }

        internal string[] Received()
        {
            return Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray();
        }

        public void Dispose()
        {
            prTftpd.Kill();
            prTftpd.WaitForExit();
        }
    }
}
