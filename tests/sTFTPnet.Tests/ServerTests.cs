using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace sTFTPnet.Tests
{
    /// <summary>sTFTPnet.exe run under Mono as its users run it.</summary>
    public class ServerTests
    {
        [Fact]
        public void NoArgumentsPrintsTheUsage()
        {
            using (var exe = new Exe(""))
            {
                Assert.True(exe.Process.WaitForExit(10000));
                foreach (string option in new[] { "-Path", "-ServerHost", "-ServerPort", "-DataPort", "-Timeout", "-Registry", "-Install", "-Uninstall", "-Service", "-GUI" })
                    Assert.Contains("  " + option, exe.Log);
            }
        }

        [Fact]
        public void DownloadSendsFilesInBlocksAndRefusesMissingOrOutsideNames()
        {
            string outside = Helpers.NewDir(), root = Path.Combine(outside, "root");
            Directory.CreateDirectory(root);
            File.WriteAllBytes(Path.Combine(root, "three.bin"), Helpers.Bytes(1300));
            File.WriteAllBytes(Path.Combine(root, "even.bin"), Helpers.Bytes(1024));
            File.WriteAllBytes(Path.Combine(root, "one.bin"), Helpers.Bytes(100));
            File.WriteAllText(Path.Combine(outside, "x"), "secret");
            using (var exe = Exe.Serve(root, 16901))
            {
                // A one-block session stops as it starts; once closed, the same client socket may ask again.
                using (var c = new Tftp())
                {
                    Assert.Equal(Helpers.Bytes(100), c.Get(16901, "one.bin"));
                    Assert.True(exe.WaitFor("Closed at"), exe.Log);
                    Assert.Equal(Helpers.Bytes(100), c.Get(16901, "one.bin"));
                }
                using (var c = new Tftp())
                {
                    Assert.Equal(Helpers.Bytes(1300), c.Get(16901, "three.bin"));
                    Assert.Equal(new[] { 512, 512, 276 }, c.BlockSizes);
                }
                using (var c = new Tftp())
                {
                    Assert.Equal(Helpers.Bytes(1024), c.Get(16901, "even.bin"));
                    Assert.Equal(new[] { 512, 512, 0 }, c.BlockSizes);
                }
                // A packet of only an unknown opcode is logged and the download goes on.
                using (var c = new Tftp())
                {
                    c.OnPeer = peer => c.Send(new byte[] { 0, 9 }, peer);
                    Assert.Equal(Helpers.Bytes(1300), c.Get(16901, "three.bin"));
                }
                // Past block 65535 the block number wraps to 0 and the data goes on.
                byte[] big = Helpers.Bytes(65536 * 512 + 100);
                File.WriteAllBytes(Path.Combine(root, "big.bin"), big);
                using (var c = new Tftp { Resend = false })
                {
                    var get = Task.Run(() => c.Get(16901, "big.bin"));
                    Assert.True(get.Wait(60000));
                    Assert.Equal(big, get.Result);
                }
                // TFTP error codes: 1 file not found, 2 access violation.
                foreach (var refused in new[] { Tuple.Create("missing.bin", 1), Tuple.Create("../x", 2) })
                    using (var c = new Tftp())
                    {
                        Assert.Null(c.Get(16901, refused.Item1));
                        Assert.Equal(refused.Item2, c.ErrorCode);
                    }
            }
        }

        [Fact]
        public void UploadWritesTheFileAndRefusesAnExistingName()
        {
            string root = Helpers.NewDir(), file = Path.Combine(root, "up.bin");
            using (Exe.Serve(root, 16902))
            {
                using (var c = new Tftp()) Assert.True(c.Put(16902, "up.bin", Helpers.Bytes(1400)));
                Assert.True(Helpers.WaitUntil(() => File.ReadAllBytes(file).Length == 1400, 5000));
                Assert.Equal(Helpers.Bytes(1400), File.ReadAllBytes(file));
                using (var c = new Tftp())
                {
                    Assert.False(c.Put(16902, "up.bin", Helpers.Bytes(100)));
                    Assert.Equal(6, c.ErrorCode);
                }
                Assert.Equal(Helpers.Bytes(1400), File.ReadAllBytes(file));

                // A block 1 from another host is not written; the client's own upload is.
                using (var other = new Tftp())
                using (var c = new Tftp { OnPeer = peer => { var data = new byte[516]; data[1] = 3; data[3] = 1; other.Send(data, peer); } })
                    Assert.True(c.Put(16902, "two.bin", Helpers.Bytes(1400)));
                Assert.True(Helpers.WaitUntil(() => File.ReadAllBytes(Path.Combine(root, "two.bin")).Length == 1400, 5000));
                Assert.Equal(Helpers.Bytes(1400), File.ReadAllBytes(Path.Combine(root, "two.bin")));

                // Past block 65535 the block number wraps to 0 and the upload goes on. The request is
                // not resent: a busy server can read the resend before the first session is listed.
                byte[] big = Helpers.Bytes(65536 * 512 + 100);
                string bigFile = Path.Combine(root, "big.bin");
                using (var c = new Tftp { Resend = false }) Assert.True(c.Put(16902, "big.bin", big));
                Assert.True(Helpers.WaitUntil(() => new FileInfo(bigFile).Length == big.Length, 5000));
                Assert.Equal(big, File.ReadAllBytes(bigFile));
            }
        }

        [Fact]
        public void DownloadWorksInEachDataPortMode()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(1100));
            // serverport, dataport, and the port DATA must come from (0: any other port).
            foreach (int[] mode in new[] { new[] { 16903, 0, 0 }, new[] { 16904, 16904, 16904 }, new[] { 16905, 16906, 16906 } })
                using (Exe.Serve(root, mode[0], "-dataport " + mode[1]))
                // A client that never resends: its first ACK must find the session.
                using (var c = new Tftp { Resend = false })
                {
                    Assert.Equal(Helpers.Bytes(1100), c.Get(mode[0], "f.bin"));
                    if (mode[2] == 0) Assert.NotEqual(mode[0], c.Peer.Port);
                    else Assert.Equal(mode[2], c.Peer.Port);
                }
        }

        [Fact]
        public void IdleSessionIsClosedAfterTheTimeoutAndShortTimeoutsGive30()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(2000));
            using (var exe = Exe.Serve(root, 16907, "-timeout 3"))
            using (var c = new Tftp())
            {
                Assert.Contains("Timeout=3(sec)", exe.Log);
                var sw = Stopwatch.StartNew();
                c.Send(Tftp.Request(1, "f.bin"), new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 16907));
                Assert.True(exe.WaitFor("Timeout From"), exe.Log);
                Assert.InRange(sw.ElapsedMilliseconds, 3000, 8000);
                Assert.True(exe.WaitFor("Closed at"), exe.Log);
            }
            using (var exe = Exe.Serve(root, 16908, "-timeout 2"))
                Assert.Contains("Timeout=30(sec)", exe.Log);
        }

        [Fact]
        public void RegistryValuesSetRootPortAndTimeoutAndBadOnesKeepTheEarlierValue()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(700));
            WriteRegistry(root, 16909, new Dictionary<string, object> { { "dataport", "not a port" }, { "timeout", 7 } });
            try
            {
                using (var exe = new Exe("-registry -path /nonexistent -serverport 16999 -dataport 16910"))
                using (var c = new Tftp())
                {
                    Assert.True(exe.WaitFor("Press Return Key and Exit."), exe.Log);
                    Assert.Contains("Timeout=7(sec)", exe.Log);
                    Assert.Equal(Helpers.Bytes(700), c.Get(16909, "f.bin"));
                    Assert.Equal(16910, c.Peer.Port);
                }
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\sTFTPnet", false); }
        }

        static void WriteRegistry(string root, int port, Dictionary<string, object> more)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\sTFTPnet"))
            {
                key.SetValue("path", root);
                key.SetValue("serverhost", "127.0.0.1");
                key.SetValue("serverport", port);
                foreach (var kv in more) key.SetValue(kv.Key, kv.Value);
            }
        }

        [Fact]
        public void ServiceUnderMonoServiceServesLogsToTheEventLogAndStopsOnSigterm()
        {
            string root = Helpers.NewDir(), work = Helpers.NewDir(), events = Path.Combine(work, "events");
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(900));
            WriteRegistry(root, 16911, new Dictionary<string, object>());
            int daemon = 0;
            try
            {
                var env = new Dictionary<string, string> { { "MONO_EVENTLOG_TYPE", "local:" + events } };
                // mono-service runs the service in a daemon of its own, whose pid it writes to the lock file.
                using (new Exe("mono-service", "-l:" + Path.Combine(work, "lock") + " sTFTPnet.exe -service", null, env))
                {
                    Assert.True(Helpers.WaitUntil(() => EventLog(events).Contains("(NTService) is Started"), 10000));
                    daemon = int.Parse(File.ReadAllText(Path.Combine(work, "lock")).Trim());
                    using (var c = new Tftp()) Assert.Equal(Helpers.Bytes(900), c.Get(16911, "f.bin"));
                    Process.Start("kill", "-TERM " + daemon).WaitForExit();
                    Assert.True(Helpers.WaitUntil(() => !Helpers.Alive(daemon), 10000));
                    Assert.True(Helpers.PortFree(16911));
                    Assert.Contains("(NTService) is Stoped", EventLog(events));
                }
            }
            finally
            {
                if (Helpers.Alive(daemon)) Process.Start("kill", "-KILL " + daemon).WaitForExit();
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\sTFTPnet", false);
            }
        }

        static string EventLog(string dir)
        {
            return !Directory.Exists(dir) ? "" : string.Concat(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void GuiOptionStartsTheGuiBesideTheExeOrSaysItIsMissing()
        {
            string root = Helpers.NewDir();
            // A root with a trailing backslash (the same folder under MONO_IOMAP) reaches the GUI whole.
            foreach (string path in new[] { root, root + "\\" })
            {
                using (var exe = new Exe("-gui -path \"" + path.Replace("\\", "\\\\") + "\" -serverhost 127.0.0.1 -serverport 16912 -timeout 5"))
                    Assert.True(exe.Process.WaitForExit(10000), exe.Log);
                string gui = null;
                Assert.True(Helpers.WaitUntil(() => (gui = GuiProcess(path)) != null, 10000));
                try
                {
                    Assert.Contains("sTFTPnetGUI.exe\0-path\0" + path + "\0-serverhost\0127.0.0.1\0-serverport\016912\0-dataport\00\0-timeout\05", File.ReadAllText("/proc/" + gui + "/cmdline"));
                }
                finally { Process.GetProcessById(int.Parse(gui)).Kill(); }
            }

            string alone = Helpers.NewDir();
            File.Copy(Path.Combine(Helpers.Bin, "sTFTPnet.exe"), Path.Combine(alone, "sTFTPnet.exe"));
            using (var exe = new Exe("mono", "sTFTPnet.exe -gui -path \"" + root + "\"", alone))
            {
                Assert.True(exe.Process.WaitForExit(10000));
                Assert.Contains("GUI Program Not Found", exe.Log);
            }
        }

        static string GuiProcess(string root)
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    string cmd = File.ReadAllText(dir + "/cmdline");
                    if (cmd.Contains("sTFTPnetGUI.exe") && cmd.Contains(root)) return Path.GetFileName(dir);
                }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
            return null;
        }

        [Fact]
        public void ReturnStopsConsoleModeAndFreesThePort()
        {
            using (var exe = Exe.Serve(Helpers.NewDir(), 16913))
            {
                Assert.False(Helpers.PortFree(16913));
                exe.Process.StandardInput.WriteLine();
                Assert.True(exe.Process.WaitForExit(10000), exe.Log);
                Assert.Contains("Server Stoped", exe.Log);
                Assert.True(Helpers.PortFree(16913));
            }
        }
    }
}
