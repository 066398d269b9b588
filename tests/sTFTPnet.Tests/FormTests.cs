using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using sTFTPnetGUI;
using Xunit;

namespace sTFTPnet.Tests
{
    /// <summary>Form1 set up as Program.Main sets it up, shown under Xvfb and driven through its controls.</summary>
    public class FormTests
    {
        /// <summary>The form with its options set; Dispose stops a server it still runs.</summary>
        class Window : IDisposable
        {
            public readonly Form1 Form = new Form1();

            public Window(string root, int port, ushort timeout = 30)
            {
                Form.MinTimeout = 3;
                Form.rootPath = root;
                Form.ServerHost = "127.0.0.1";
                Form.ServerPort = (ushort)port;
                Form.Timeout = timeout;
                Form.Show();
                Application.DoEvents();
            }

            public Control this[string name] { get { return Form.Controls[name]; } }
            public string Log { get { return this["textBoxLog"].Text; } }

            public void Click(string button)
            {
                ((Button)this[button]).PerformClick();
                Application.DoEvents();
            }

            /// <summary>Waits for the condition while pumping the window's messages.</summary>
            public bool Pump(Func<bool> condition, int ms = 10000, int every = 100)
            {
                return Helpers.WaitUntil(() => { Application.DoEvents(); return condition(); }, ms, every);
            }

            public bool WaitForLog(string text, int ms = 10000)
            {
                return Pump(() => Log.Contains(text), ms);
            }

            public void Dispose()
            {
                if (!Form.IsDisposed && this["buttonLoad"].Text == "Stop") Click("buttonLoad");
                Form.Dispose();
            }
        }

        static readonly string[] Inputs = { "textBoxServer", "numericUpDownServer", "numericUpDownCommPort", "checkBoxIsSame", "textBoxRootPath", "buttonSelectFolder" };

        [Fact]
        public void LoadServesWithTheFormsValuesAndStopStopsIt()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(800));
            using (var w = new Window(root, 16941))
            {
                w.Click("buttonLoad");
                Assert.Equal("Stop", w["buttonLoad"].Text);
                Assert.All(Inputs, name => Assert.False(w[name].Enabled, name));
                using (var c = new Tftp()) Assert.Equal(Helpers.Bytes(800), c.Get(16941, "f.bin"));
                Assert.True(w.WaitForLog("Connected From"), w.Log);

                w.Click("buttonLoad");
                Assert.Equal("Load", w["buttonLoad"].Text);
                Assert.All(Inputs, name => Assert.True(w[name].Enabled, name));
                Assert.True(Helpers.PortFree(16941));
            }
        }

        [Fact]
        public void ClientsComingInTogetherAreServedAndLoggedWhileTheWindowPaints()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(3000));
            using (var w = new Window(root, 16950))
            {
                w.Click("buttonLoad");
                // The sessions log from their own threads while this thread pumps the window's messages.
                // A request resent while the server is busy can open one more session, so at least 8.
                var gets = Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() => { using (var c = new Tftp()) return c.Get(16950, "f.bin"); }, TaskCreationOptions.LongRunning)).ToArray();
                Assert.True(w.Pump(() => gets.All(g => g.IsCompleted) && Regex.Matches(w.Log, "Connected From").Count >= 8, 20000, 5), w.Log);
                Assert.All(gets, g => Assert.Equal(Helpers.Bytes(3000), g.Result));
                Assert.True(w.Form.Visible);
            }
        }

        [Fact]
        public void LoadWithAnEmptyOrMissingRootLogsTheErrorAndStaysIdle()
        {
            using (var w = new Window(null, 16942))
            {
                foreach (var root in new[] { new[] { "", "RootPath is null" }, new[] { "/nonexistent/stftp", "RootPath is not Found" } })
                {
                    w["textBoxRootPath"].Text = root[0];
                    w.Click("buttonLoad");
                    Assert.Contains(root[1], w.Log);
                    Assert.Equal("Load", w["buttonLoad"].Text);
                    Assert.True(Helpers.PortFree(16942));
                }
            }
        }

        [Fact]
        public void TheTimeoutBoxReachesTheServer()
        {
            string root = Helpers.NewDir();
            File.WriteAllBytes(Path.Combine(root, "f.bin"), Helpers.Bytes(2000));
            using (var w = new Window(root, 16943, 3))
            using (var c = new Tftp())
            {
                w.Click("buttonLoad");
                c.Send(Tftp.Request(1, "f.bin"), new IPEndPoint(IPAddress.Loopback, 16943));
                Assert.True(w.WaitForLog("Timeout From", 8000), w.Log);
            }
        }

        [Fact]
        public void TheSameBoxKeepsBothPortsEqual()
        {
            using (var w = new Window(null, 16944))
            {
                var same = (CheckBox)w["checkBoxIsSame"];
                Assert.False(same.Checked);
                w.Form.CommPort = 16944;
                Assert.True(same.Checked);
                // As -dataport then -serverport set them: the second port does not carry over.
                w.Form.ServerPort = 16945;
                Assert.False(same.Checked);
                Assert.Equal(16944, w.Form.CommPort);

                // A click goes through CheckState, which raises CheckStateChanged under Mono too.
                same.CheckState = CheckState.Checked;
                Assert.Equal(16945, w.Form.CommPort);
                ((NumericUpDown)w["numericUpDownServer"]).Value = 16946;
                Assert.Equal(16946, w.Form.CommPort);
                ((NumericUpDown)w["numericUpDownCommPort"]).Value = 16947;
                Assert.Equal(16947, w.Form.ServerPort);
            }
        }

        [Fact]
        public void OptionSettersDropValuesOutsideTheirRange()
        {
            string root = Helpers.NewDir();
            using (var w = new Window(root, 16948, 10))
            {
                w.Form.rootPath = "/nonexistent/stftp";
                w.Form.Timeout = 2;
                w.Form.ServerPort = 0;
                Assert.Equal(root, w.Form.rootPath);
                Assert.Equal(10, w.Form.Timeout);
                Assert.Equal(16948, w.Form.ServerPort);
            }
        }

        [Fact]
        public void ExitStopsARunningServer()
        {
            using (var w = new Window(Helpers.NewDir(), 16949))
            {
                w.Click("buttonLoad");
                Assert.False(Helpers.PortFree(16949));
                w.Click("buttonExit");
                Assert.True(Helpers.PortFree(16949));
            }
        }
    }
}
