/*
 * Entry point: builds the form, sets its minimum timeout from the server class, applies
 * command-line options, then runs the window. MinTimeout is set before parsing so that a -timeout
 * below it is ignored by the form. Option names match in any letter case, and unknown ones are
 * skipped. argsStr and argsInt receive the index by reference, so they can move it past an
 * option's value. Port options go through PortSet, which re-ticks the link box only when both
 * ports end up equal.
 */
using System;
using System.Windows.Forms;

namespace sTFTPnetGUI
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 form = new Form1();
            form.MinTimeout = sTFTPnet.tftpserver.MinTimeout;

            if (0 < args.Length) { 
                for (int i = 0; i < args.Length; i++)
                {
                   switch (args[i].ToLower())
                   {
                    case "-path":
                      form.rootPath = sTFTPnet.Program.argsStr(args, ref i);
                      break;
                    case "-serverhost":
                      form.ServerHost = sTFTPnet.Program.argsStr(args, ref i);
                      break;
                    case "-serverport":
                      form.ServerPort = sTFTPnet.Program.argsInt(args, ref i, sTFTPnet.tftpserver.DefaultServerPort);
                      break;
                    case "-dataport":
                      form.CommPort = sTFTPnet.Program.argsInt(args, ref i, sTFTPnet.tftpserver.DefaultCommPort);
                      break;
                    case "-timeout":
                      form.Timeout = sTFTPnet.Program.argsInt(args, ref i, sTFTPnet.tftpserver.DefaultTimeout);
                      break;
                    }
                }
            }
            Application.Run(form);
        }
    }
}
