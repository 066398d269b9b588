/*
 * A window that sets up, starts and stops one TFTP server object and shows its log. Clicking Load
 * copies the control values into a new tftpserver, hooks the log callback and calls Start;
 * initAble then locks or unlocks the inputs and flips the button between Load and Stop. The
 * button's text doubles as the running flag, compared against the resource strings in
 * buttonLoad_Click and buttonExit_Click. A check box links the two port spinners, and public
 * properties let startup code preset the fields before the window is shown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;

namespace sTFTPnetGUI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Used for both ports when the linked ports receive a value of zero or less.
        /// </summary>
        const int defaultPort = sTFTPnet.tftpserver.DefaultServerPort;//IPEndPoint.MinPortより大きい値で

        /// <summary>
        /// The running server, or null when there is none; created in buttonLoad_Click, then
        /// stopped and cleared by initAble(true).
        /// </summary>
        sTFTPnet.tftpserver temptftpserver;

        public Form1()
        {
            InitializeComponent();
            this.Text = jp.dip.rocketeer.Common.GetVersion.ToStr();
        }

        /// <summary>
        /// Copies v into both spinners while they are linked. Each assignment raises the other
        /// spinner's ValueChanged and re-enters here with the same value. NumericUpDown raises no
        /// event when the value is unchanged, so this stops after one round. Only CommPort can
        /// reach zero, because its Minimum is left at 0; while linked, that sets both to
        /// defaultPort.
        /// </summary>
        private void ValueChanged(int v) {
            if (checkBoxIsSame.Checked)
            {
                if (0 < v)
                {
                    numericUpDownCommPort.Value = v;
                    numericUpDownServer.Value = v;
                }
                else
                {
                    numericUpDownCommPort.Value = defaultPort;
                    numericUpDownServer.Value = defaultPort;
                }
            }
        }
        private void numericUpDownServer_ValueChanged(object sender, EventArgs e)
        {
            ValueChanged((int)numericUpDownServer.Value);
        }
        private void numericUpDownCommPort_ValueChanged(object sender, EventArgs e)
        {
            ValueChanged((int)numericUpDownCommPort.Value);
        }
        /// <summary>
        /// Ticking the box makes CommPort follow ServerPort; unticking leaves both values as they
        /// are.
        /// </summary>
        private void checkBoxIsSame_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkBoxIsSame.Checked)
            {
                numericUpDownCommPort.Value = numericUpDownServer.Value;
            }
        }

        /// <summary>
        /// Replaces the whole Text on every call, so each line costs a copy of the log so far. type
        /// and no are not used. A line looks like "yyyy/MM/dd HH:mm:ss msg" with zero-padded
        /// fields. Calls from the server's and the sessions' threads are posted to the window's
        /// thread; BeginInvoke, because Stop runs there and waits for sessions that log.
        /// </summary>
        private void CallbackLogWriteToGui(string msg ,EventLogEntryType type,int no)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => CallbackLogWriteToGui(msg, type, no)));
                return;
            }
            DateTime timeStamp = DateTime.Now;
            textBoxLog.Text = textBoxLog.Text
                + timeStamp.Year + "/"
                + timeStamp.Month.ToString().PadLeft(2, '0') + "/"
                + timeStamp.Day.ToString().PadLeft(2, '0') + " "
                + timeStamp.Hour.ToString().PadLeft(2, '0') + ":"
                + timeStamp.Minute.ToString().PadLeft(2, '0') + ":"
                + timeStamp.Second.ToString().PadLeft(2, '0') + " "
                + msg + "\r\n";
        }
        /// <summary>
        /// true means idle: inputs are enabled, any server is stopped and discarded, and the button
        /// reads Load. false means running: inputs are locked and the button reads Stop. Either way
        /// the button is enabled again, undoing the disable made when it was clicked.
        /// </summary>
        private void initAble(bool iBool)
        {
            textBoxServer.Enabled = iBool;
            numericUpDownCommPort.Enabled = iBool;
            numericUpDownServer.Enabled = iBool;
            checkBoxIsSame.Enabled = iBool;
            textBoxRootPath.Enabled = iBool;
            buttonSelectFolder.Enabled = iBool;
            if (iBool==true)
            {
                if (temptftpserver != null)
                {
                    temptftpserver.Stop();
                    temptftpserver = null;
                }
                buttonLoad.Text = Properties.Resources.ButtonTextLoad;
            }
            else
            {
                buttonLoad.Text = Properties.Resources.ButtonTextStop;
            }
            buttonLoad.Enabled = true;
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            // Stays disabled until initAble runs, so a second click cannot arrive while the server
            // is starting or stopping.
            buttonLoad.Enabled = false;
            if (buttonLoad.Text == Properties.Resources.ButtonTextLoad)
            {
                if (temptftpserver == null)
                {
                    temptftpserver = new sTFTPnet.tftpserver();
                    temptftpserver.serverIPAddressStr = textBoxServer.Text;
                    // The casts fit: both port spinners stay within 0 to 65535 and the timeout
                    // within 3 to 65535.
                    temptftpserver.serverPort = (ushort)numericUpDownServer.Value;
                    temptftpserver.communicatePort = (ushort)numericUpDownCommPort.Value;
                    temptftpserver.rootPath = textBoxRootPath.Text;
                    temptftpserver.timeout = (int)numericUpDownTimeout.Value;
                    temptftpserver.onLogWrite += CallbackLogWriteToGui;

                    // An empty string means started. Any other text is the error message, logged
                    // as StartError.
                    string iStr = temptftpserver.Start();
                    if (0 < iStr.Length)
                    {
                        CallbackLogWriteToGui(iStr, EventLogEntryType.Error, (int)sTFTPnet.TFTPErrorCode.StartError);
                        // On failure the instance is stopped and dropped, so the next click builds
                        // a fresh one.
                        initAble(true);
                    }
                    else
                    {
                        initAble(false);
                    }
                }
                else
                {
                    // A leftover server while the button reads Load is stopped rather than started
                    // again.
                    initAble(true);
                }
            }
            else
            {
                initAble(true);
            }
        }

        private void buttonSelectFolder_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.ShowNewFolderButton = true;
            folderBrowserDialog1.Description = Properties.Resources.RootPathDialogDescription;
            // The dialog opens at the current path only if it names an existing folder; cancelling
            // leaves the text box unchanged.
            if (0 < textBoxRootPath.TextLength && Directory.Exists(textBoxRootPath.Text))
            {
                folderBrowserDialog1.SelectedPath = textBoxRootPath.Text;
            }
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxRootPath.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        ///ルートパス
        public string rootPath {
            get { return this.textBoxRootPath.Text; }
            // Null and paths to folders that do not exist are ignored, keeping the previous text.
            set { if (value != null && Directory.Exists(value)) { this.textBoxRootPath.Text = value; } }
        }
        ///サーバIP
        public string ServerHost
        {
            get { return textBoxServer.Text; }
            set { if (value != null) { this.textBoxServer.Text = value; } }
        }
        ///サーバポート
        public ushort ServerPort
        {
            get { return (ushort)numericUpDownServer.Value; }
            set { PortSet(ref numericUpDownServer, value); }
        }
        ///通信ポート
        public ushort CommPort
        {
            get { return (ushort)numericUpDownCommPort.Value; }
            set { PortSet(ref numericUpDownCommPort, value); }
        }
        ///タイムアウト(sec)
        public ushort Timeout
        {
            get { return (ushort)numericUpDownTimeout.Value; }
            // Out-of-range values are dropped without notice: with Minimum 3, setting 2 keeps the
            // old value.
            set { UpDownSet(ref numericUpDownTimeout, value); }
        }
        ///最小タイムアウト(sec)
        public ushort MinTimeout
        {
            get { return (ushort)numericUpDownTimeout.Minimum; }
            // Zero is ignored. A minimum above Maximum also raises Maximum, and a current Value
            // below it is lifted first: with Value 30, setting MinTimeout to 40 leaves both Value
            // and Minimum at 40.
            set { if (0 < value)
                  { if(numericUpDownTimeout.Maximum < value){numericUpDownTimeout.Maximum=value;}
                    if(numericUpDownTimeout.Value < value){numericUpDownTimeout.Value=value;}
                    numericUpDownTimeout.Minimum=value;
                  }
            }
        }
        
        private void UpDownSet(ref NumericUpDown obj, ushort v)
        {
            if (obj.Minimum <= v && v <= obj.Maximum) { obj.Value = v; }
        }
        private void PortSet(ref NumericUpDown obj, ushort v)
        {
            // Unlinked first, so the new value does not carry over to the other port.
            checkBoxIsSame.Checked = false;
            UpDownSet(ref obj, v);
            PortCheck();
        }
        /// <summary>
        /// Ticks the box whenever both ports end up equal, as when ServerPort and CommPort are both
        /// set to 69. Ticking then copies ServerPort into CommPort, which changes nothing.
        /// </summary>
        private void PortCheck()
        {
            if (numericUpDownCommPort.Value == numericUpDownServer.Value)
            {
                checkBoxIsSame.Checked = true;
            }
            else
            {
                checkBoxIsSame.Checked = false;
            }
        }
        /// <summary>
        /// Exitを押下時
        /// 解放処理を行わずApplication.Exit();した場合、
        /// 次回再起動時に起動できなくなる可能性があるので
        /// 必ず行う
        /// </summary>
        private void buttonExit_Click(object sender, EventArgs e)
        {
            // A Stop caption means a server is running, so it is stopped before exit.
            if (buttonLoad.Text == Properties.Resources.ButtonTextStop)
            {
                initAble(true);
            }
            Application.Exit();
        }
    }
}
