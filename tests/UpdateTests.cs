/*
 * Checks the online commands without real network traffic: the local help file, the block under
 * the win7 field, the MD5 argument, failures through a proxy on a closed port, and the update
 * check. For the update check, LocalMirror is registered for the update address so that WebRequest
 * reads mirror_<name> files from the test folder. CheckUpdate writes the version file before each
 * run and deletes it afterwards. Each test removes the files it creates in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Xunit;

namespace 猫娘.Tests
{
    // Update, about, help and MD5 jobs (issue 7); none starts or needs the stand-in mirror.
    public class UpdateTests
    {
        public UpdateTests() { Game.Start(); }

        [Fact]
        public void NyaHelpShowsLocalHelpFile()
        {
            // A help.txt in the working folder is shown by nya help, with no fetch.
            File.WriteAllText("help.txt", "本地帮助 签到 摸摸");
            try { Assert.Contains("本地帮助 签到 摸摸", Game.Run("nya help")); }
            finally { File.Delete("help.txt"); }
        }

        [Fact]
        public void Win7BlocksOnlineCommands()
        {
            // With win7 set, each online command prints the block message and unknown input gets
            // the win7 variant of the unknown-command line.
            Game.SetField("win7", true);
            try
            {
                string block = LocManager.Get("sys_win7_block");
                foreach (var c in new[] { "nya help", LocManager.Get("cmd_about"), LocManager.Get("cmd_update"), "nya force-update" })
                    Assert.Contains(block, Game.Run(c));
                Assert.Contains(LocManager.Get("ui_unknown_cmd_win7"), Game.Run("不存在的命令"));
            }
            finally { Game.SetField("win7", false); }
        }

        [Fact]
        public void Md5ArgumentWritesHashOfExe()
        {
            // A copy of the test's assembly serves as the executable; ParseArgs with MD5 must
            // write its MD5 as lowercase hex with no dashes to MD5.txt.
            File.Copy(typeof(Program).Assembly.Location, "猫娘.exe", true);
            try
            {
                Game.Call("ParseArgs", (object)new[] { "MD5" });
                string want;
                using (var md5 = MD5.Create()) want = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes("猫娘.exe"))).Replace("-", "").ToLowerInvariant();
                Assert.Equal(want, File.ReadAllText("MD5.txt"));
            }
            finally { File.Delete("猫娘.exe"); File.Delete("MD5.txt"); }
        }

        [Fact]
        public void NoMirrorGivesErrors()
        {
            // a proxy on a just-closed local port: every fetch fails without leaving the machine
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            // Port 0 makes the system pick a free port, which is closed again before the proxy
            // points at it.
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var old = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("localhost", port);
            try
            {
                Assert.False(File.Exists("help.txt"));
                Assert.Contains(LocManager.Get("nya_help_fail"), Game.Run("nya help"));
                Assert.Contains(LocManager.Get("sys_network_error"), Game.Run(LocManager.Get("cmd_about")));
                // Formatted with an empty detail so that only the message's fixed text is matched.
                string fail = LocManager.Get("sys_update_fail", "");
                Assert.Contains(fail, Game.Run(LocManager.Get("cmd_update")));
                string o = Game.Run("nya force-update");
                Assert.Contains(fail, o);
                Assert.False(File.Exists("updata.exe"));
            }
            finally { WebRequest.DefaultWebProxy = old; }
        }

        // Serves the mirror's files from mirror_<name> in the test folder, with no network.
        class LocalMirror : IWebRequestCreate
        {
            /// <summary>
            /// Maps any URI to mirror_ plus its file name in the current folder, so a request for
            /// version.txt reads mirror_version.txt.
            /// </summary>
            public WebRequest Create(Uri uri) { return WebRequest.Create(new Uri(Path.GetFullPath("mirror_" + Path.GetFileName(uri.LocalPath)))); }
        }

        static string CheckUpdate(string version, string stdin)
        {
            WebRequest.RegisterPrefix("https://mirror.nekocat.example/", new LocalMirror());
            File.WriteAllText("mirror_version.txt", version);
            try { return Game.Run(LocManager.Get("cmd_update"), stdin); }
            finally { File.Delete("mirror_version.txt"); }
        }

        [Fact]
        public void UpdateComparesVersionPartsAsNumbers()
        {
            string avail = LocManager.Get("sys_update_avail", "1.1", "1.0.0.0");
            Assert.Contains(avail, CheckUpdate("1.1", "n\n"));
            Assert.Contains(LocManager.Get("sys_latest"), CheckUpdate("0.9.9.99", ""));
        }

        [Fact]
        public void UpdateNeverRunsAnUnverifiedUpdater()
        {
            // Both the local and the downloaded updater hold arbitrary text. After y, the update
            // must report the verification failure and leave no updata.exe.
            File.WriteAllText("updata.exe", "not the updater");
            File.WriteAllText("mirror_updata.exe", "not the updater either");
            try
            {
                string o = CheckUpdate("1.0.0.1", "y\n");
                Assert.Contains(LocManager.Get("sys_update_verify_updater_fail"), o);
                Assert.False(File.Exists("updata.exe"));
            }
            finally { File.Delete("updata.exe"); File.Delete("mirror_updata.exe"); }
        }
    }
}
