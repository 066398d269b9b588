/*
 * Entry point for a TFTP server executable. It registers an event log source, parses command-line
 * options into a tftpserver, and can overlay those settings with values from a registry key before
 * acting on the chosen mode. Normal mode runs the server on the console until Return is pressed.
 * Install and uninstall register or remove this executable as a Windows service, and install
 * appends " -service" to the service's ImagePath. Service mode hands the configured server to
 * sTFTPService, and gui mode launches a sibling GUI executable with the effective settings as
 * arguments.
 */
using System;

using System.Reflection;

using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Diagnostics;

namespace sTFTPnet
{
	public static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void  Main(string[] args)
		{
			// Event source registration is best-effort: any failure, such as lacking rights, is
			// swallowed so startup continues.
			try
			{
				if (!System.Diagnostics.EventLog.SourceExists(DataObj.EventLogSourceName))
				{
					// An empty log name is tried first, and if that throws, the Application log is
					// used instead.
					try
					{
						System.Diagnostics.EventLog.CreateEventSource(
						DataObj.EventLogSourceName,
						""); // EventLog Name
					}
					catch (Exception)
					{
						System.Diagnostics.EventLog.CreateEventSource(
						DataObj.EventLogSourceName,
						"Application"); // EventLog Name
					}
				}
			}
			catch
			{
			}

			// argsStr and argsInt advance this shared index onto an option's value, and the loop's
			// i++ then moves past it to the next option.
			int i=0;

			tftpserver ts=new tftpserver();
			bool useReg = false;
			execMode mode = execMode.normal;
			// With no arguments at all only the usage text is printed, so even plain console mode
			// needs at least one option.
			if (0 < args.Length)
			{
				while (i < args.Length)
				{
					// Options are matched case-insensitively and unknown arguments are skipped
					// silently; when several mode flags appear, the last one wins.
					switch ( args[i].ToLower() )
					{
					case "-path":
						ts.rootPath = argsStr(args, ref i);
						break;
					case "-serverhost":
						ts.serverIPAddressStr = argsStr(args, ref i);
						break;
					case "-serverport":
						// A missing value or one that is not a valid UInt16 gives the default, so
						// "-serverport 70000" yields DefaultServerPort.
						ts.serverPort=argsInt(args, ref i, tftpserver.DefaultServerPort);
						break;
					case "-dataport":
						ts.communicatePort = argsInt(args, ref i, tftpserver.DefaultCommPort);
						break;
					case "-timeout":
						ts.timeout=argsInt(args, ref i, tftpserver.DefaultTimeout);
						// A timeout below MinTimeout is reset to DefaultTimeout rather than raised
						// to the minimum, and a value equal to MinTimeout is kept here.
						if (ts.timeout<tftpserver.MinTimeout)
						{
							ts.timeout=tftpserver.DefaultTimeout;
						}
						break;
					case "-registry":
						useReg = true;
						break;
					case "-install" :
						mode=execMode.install;
						break;
					case "-uninstall":
						mode = execMode.uninstall;
						break;
					case "-service":
						mode = execMode.service;
						break;
					case "-gui":
						mode = execMode.gui;
						break;
					}
					i++;
				}
			}
			else
			{
				usage();
				return;
			}

			// Service mode always reads the registry, because the installed ImagePath only gets
			// "-service" appended and carries no other options.
			if (useReg || mode == execMode.service)
			{
				try
				{
					// The key is opened read-only. A missing key leaves the command-line values in
					// place, and any value present overrides its command-line counterpart.
					RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(DataObj.RegKeyPath, false);
					if (RegKey != null)
					{
						string str;

						str  = (String)RegKey.GetValue("path");
						if (str != null)
						{
							ts.rootPath = str;
						}
						str =(String)RegKey.GetValue("serverhost");
						if (str != null)
						{
							ts.serverIPAddressStr = str;
						}

						try
						{
							// The current value is passed as the fallback, so an absent registry
							// value keeps it. Each read has its own try, so a non-numeric value or
							// one above 65535 only skips that setting.
							ts.serverPort=Convert.ToUInt16(RegKey.GetValue("serverport", ts.serverPort));
						}
						catch
						{
						}
						try
						{
							ts.communicatePort=Convert.ToUInt16(RegKey.GetValue("dataport", ts.communicatePort));
						}
						catch
						{
						}
						try
						{
							// Unlike the -timeout option, this accepts only values strictly above
							// MinTimeout and otherwise keeps the previous timeout.
							UInt16 pvalue = Convert.ToUInt16(RegKey.GetValue("timeout", ts.timeout));
							if (pvalue>tftpserver.MinTimeout)
							{
								ts.timeout=pvalue;
							}
						}
						catch
						{
						}
					}
				}
				catch (Exception ex)
				{
					// service時対応
					if (mode == execMode.service)
					{
						// A registry failure is reported only in service mode, as event ID 3333;
						// in every other mode it is ignored.
						CallbackLogWriteToEventLog(ex.ToString(), EventLogEntryType.Error, 3333);
					}
				}
			}

			// The entry assembly's path serves both as the target for the service installer and as
			// the base for locating the GUI executable.
			System.Reflection.Assembly asm = Assembly.GetEntryAssembly();
			string s = asm.Location;
			RegistryKey key;
			string[] v;

			switch (mode)
			{
			case execMode.normal:
				ts.onLogWrite+=new LogWrite(CallbackLogWriteToConsole);
					
				// An empty string means the server started; any other text is logged under
				// StartError, and Main returns without waiting.
				string rs = ts.Start();
				if (0<rs.Length)
				{
					CallbackLogWriteToConsole(rs, EventLogEntryType.Error, (int)TFTPErrorCode.StartError);
					return;
				}

				// The main thread blocks on console input while the server runs, and Stop is
				// called only after Return is pressed.
				Console.Error.WriteLine("Press Return Key and Exit.");
				Console.ReadLine();

				ts.Stop();
				break;

			case execMode.install:
				Console.Error.WriteLine("高い権限がないとNTサービスとして登録できないかも");
				// Installation proceeds only if no service already has this name, compared
				// case-insensitively.
				if (!ServiceExists(DataObj.EventLogSourceName))
				{
					ServiceInstall(s, true);

					// ImagePath 取得&  -Service追加
					string regpath = "SYSTEM\\CurrentControlSet\\services\\" + DataObj.EventLogSourceName;
					string srch = "ImagePath";
					// The ImagePath written by the installer is reopened writable and suffixed
					// with " -service", so the service control manager starts this executable in
					// service mode.
					key = Registry.LocalMachine.OpenSubKey(regpath, true);
					if (key != null)
					{
						s  = (String)key.GetValue(srch);
						if (s!=null)
						{
							s = s + " -service";
							key.SetValue(srch, s);
						}
					}
					
					// The console callback ignores the entry type, so passing Error has no effect
					// on what is printed.
					CallbackLogWriteToConsole(DataObj.EventLogSourceName + "(NTService) is Installed", EventLogEntryType.Error, (int)TFTPErrorCode.ServiceInstall);
				}
				else
				{
					CallbackLogWriteToConsole("Service Install Error", EventLogEntryType.Error, (int)TFTPErrorCode.ServiceInstallError);
				}

				break;
			case execMode.uninstall:
				Console.Error.WriteLine("高い権限がないとNTサービスから削除できないかも");
				if (ServiceExists(DataObj.EventLogSourceName))
				{
					// ServiceInstall with false passes "/u" ahead of the path to the installer
					// helper.
					ServiceInstall(s, false);

					CallbackLogWriteToConsole(DataObj.EventLogSourceName + "(NTService) is unInstalled", EventLogEntryType.Error, (int)TFTPErrorCode.ServiceUnInstall);
				}
				else
				{
					CallbackLogWriteToConsole("Service UnInstall Error", EventLogEntryType.Error, (int)TFTPErrorCode.ServiceUnInstallError);
				}

				break;
			case execMode.service:
				// The service receives the already-configured server and logs to the event log;
				// ServiceBase.Run blocks until the service stops.
				sTFTPService service = new sTFTPService();
				service.tftpserver = ts;
				service.onLogWrite += new LogWrite(CallbackLogWriteToEventLog);
				ServiceBase.Run(new ServiceBase[] { service });
				break;
			case execMode.gui:
				// The last path segment is replaced, so C:\tools\sTFTPnet.exe becomes
				// C:\tools\sTFTPnetGUI.exe.
				v = s.Split(System.IO.Path.DirectorySeparatorChar);
				v[v.Length - 1] = "sTFTPnetGUI.exe";
				s = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), v);
				if (System.IO.File.Exists(s))
				{
					
					System.Diagnostics.Process p = new System.Diagnostics.Process();
					System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(s);
					ps.UseShellExecute = false;
					
					s = "";
					if (ts.rootPath != null && 0 < ts.rootPath.Length)
					{
						// Quotes are stripped so a path cannot break out of its quoted argument, and
						// trailing backslashes are doubled so the last one does not escape the
						// closing quote.
						s += "-path \""+ System.Text.RegularExpressions.Regex.Replace(ts.rootPath.Replace("\"", ""), @"\\+$", "$0$0")+"\" ";
					}

					if (0 < ts.serverIPAddressStr.Length)
					{
						s += "-serverhost \"" + ts.serverIPAddressStr.Replace("\"", "") + "\" ";
					}
							
					// Ports and timeout are always passed, so the GUI receives the effective
					// values, including any that came from the registry.
					s += "-serverport " + ts.serverPort.ToString()+" ";
					s += "-dataport " + ts.communicatePort.ToString() + " ";
					s += "-timeout " + ts.timeout.ToString() + " ";
					ps.Arguments = s;

					p.StartInfo = ps;
					// The GUI is started without waiting for it, and this process then returns.
					p.Start();
				}
				else
				{
					CallbackLogWriteToConsole("GUI Program Not Found", EventLogEntryType.Error, (int)TFTPErrorCode.GUIFileNotFound);
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Does a linear, case-insensitive search of all installed services by service name.
		/// </summary>
		public static bool ServiceExists(string serviceName)
		{
			bool exists = false;
			ServiceController[] services = ServiceController.GetServices();
			foreach (ServiceController service in services)
				if (String.Compare(service.ServiceName, serviceName, true) == 0)
				{
					exists = true;
					break;
				}
			return exists;
		}

		/// <summary>
		/// A true mode builds {path} to install, and false builds {"/u", path} to uninstall, for
		/// ManagedInstallerClass.InstallHelper.
		/// </summary>
		private static void ServiceInstall(string iStr, bool mode)
		{
			string[] v=null;
			if (mode)
			{
				v=new string[1];
			}
			else
			{
				v=new string[2];
				v[0] = "/u";
			}
			v[v.Length-1]=iStr;
			ManagedInstallerClass.InstallHelper(v);
		}

		/// <summary>
		/// Moves index onto the option's value. If the option is the last argument, it returns ""
		/// and leaves index at args.Length, which ends the caller's loop after its i++.
		/// </summary>
		public static string argsStr(string[] args, ref int index)
		{
			string ret = "";
			index++;
			if (index < args.Length)
			{
				ret = args[index];
			}
			return ret;
		}

		/// <summary>
		/// Works like argsStr, but parses the value as UInt16 and returns defaultValue when the
		/// value is absent, negative, non-numeric or above 65535.
		/// </summary>
		public static UInt16 argsInt(string[] args, ref int index, UInt16 defaultValue)
		{
			UInt16 ret = defaultValue;
			index++;
			if (index<args.Length)
			{
				try
				{
					ret=UInt16.Parse(args[index]);
				}
				catch
				{
					ret=defaultValue;
				}
			}
			return ret;
		}

		// for console
		private static void CallbackLogWriteToConsole(string msg, EventLogEntryType type, int no)
		{
			// Builds a local timestamp in the form yyyy/MM/dd HH:mm:ss by zero-padding each part;
			// type and no are not used.
			System.DateTime now = System.DateTime.Now;
			Console.Error.WriteLine(now.Year.ToString() + "/" + now.Month.ToString().PadLeft(2, '0') + "/" + now.Day.ToString().PadLeft(2, '0') + " " + now.Hour.ToString().PadLeft(2, '0') + ":" + now.Minute.ToString().PadLeft(2, '0') + ":" + now.Second.ToString().PadLeft(2, '0') + " " + msg);

		}
		// for Service Event log
		private static void CallbackLogWriteToEventLog(string msg, EventLogEntryType type, int no)
		{
			// Writes under the source registered at startup, using no as the event ID.
			EventLog.WriteEntry(DataObj.EventLogSourceName, msg, type, no);
		}

		private static void usage()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
			Assembly asm2 = Assembly.GetEntryAssembly();
			string mod = asm2.Location;
			// Takes the text after the last backslash as the executable name for the usage header.
			string[] spl = mod.Split('\\');
			mod = spl[spl.Length - 1];

			Console.Error.WriteLine(mod + " ver " + fileVersionInfo.FileVersion);
			Console.Error.WriteLine("                            created by author@tftp-maker.example\n");

			string ver;
			ver = Assembly.GetExecutingAssembly().ImageRuntimeVersion;
			Console.Error.WriteLine("      Compiled ver." + ver);

			ver = System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
			// Pointer size shows whether the process is running as 32-bit or 64-bit.
			if (IntPtr.Size == 4)
			{
				ver += "(Win32)";
			}
			else if(IntPtr.Size == 8)
			{
				ver += "(Win64)";
			}
			else
			{
				ver += "(IntPtr.Size=" + IntPtr.Size.ToString() + ")";
			}
			Console.Error.WriteLine("           Run ver." + ver);

			Console.Error.WriteLine(mod + " [options]");
			Console.Error.WriteLine("  -Path <<publicpath>>");
			Console.Error.WriteLine("  -ServerHost <<serverbind>>");
			Console.Error.WriteLine("  -ServerPort <<serverport>>(Default="+tftpserver.DefaultServerPort.ToString()+"/udp)");
			Console.Error.WriteLine("  -DataPort <<dataPort>> ("+tftpserver.DefaultCommPort.ToString()+": efemeral(default)");
			Console.Error.WriteLine("  -Timeout <<sec>>(>" + tftpserver.MinTimeout.ToString()+")(Default=" + tftpserver.DefaultTimeout.ToString()+")");
			Console.Error.WriteLine("  -Registry");
			Console.Error.WriteLine("  -Install");
			Console.Error.WriteLine("  -Uninstall");
			Console.Error.WriteLine("  -Service");
			Console.Error.WriteLine("  -GUI");
		}
	}

	/// <summary>
	/// Shared signature for the console and event log callbacks and the onLogWrite events they are
	/// attached to.
	/// </summary>
	public delegate void LogWrite(string msg, EventLogEntryType type, int no);


	/// <summary>
	/// The mode is set by the last mode flag on the command line, and normal is used when no mode
	/// flag is given.
	/// </summary>
	public enum execMode
	{
		normal,
		install,
		uninstall,
		service,
		gui,
	}

	/// <summary>
	/// These values are passed as the no argument of the log callbacks and become event IDs,
	/// ranging from 50000 to 50018.
	/// </summary>
	public enum TFTPErrorCode
	{
		/// <summary>
		/// Success Connect
		/// </summary>
		Connected = 50000,
		/// <summary>
		/// 使用終了
		/// </summary>
		Closed= 50001,
		/// <summary>
		/// 読込or書込し失敗
		/// </summary>
		ReadWriteError = 50002,
		/// <summary>
		/// フォルダー無し
		/// </summary>
		NotFoundDirectory = 50003,
		/// <summary>
		/// 基底パスが見つからない
		/// </summary>
		NotFoundRootDirectory  =50004,
		/// <summary>
		/// ソケットエラー
		/// </summary>
		SocketError = 50005,
		/// <summary>
		/// 相手から受け取った返答がオカシイよ
		/// </summary>
		RecievedError = 50006,
		/// <summary>
		/// ファイルが存在する
		/// </summary>
		FileExistsError = 50007,
		/// <summary>
		/// スタート完了
		/// </summary>
		Started = 50008,
		/// <summary>
		/// 停止完了
		/// </summary>
		Stoped = 50009,
		/// <summary>
		/// 起動に失敗
		/// </summary>
		StartError = 50010,
		/// <summary>
		/// サービスインストール失敗
		/// </summary>
		ServiceInstallError = 50011,
		/// <summary>
		/// サービスアンインストール失敗
		/// </summary>
		ServiceUnInstallError = 50012,
		/// <summary>
		/// サービスインストール完了
		/// </summary>
		ServiceInstall = 50013,
		/// <summary>
		/// サービスアンインストール完了
		/// </summary>
		ServiceUnInstall = 50014,
		/// <summary>
		/// タイムアウトエラー。何回か試したのち、あきらめた時に発行される。
		/// </summary>
		TimeoutError = 50015,
		/// <summary>
		/// ファイルオープンに失敗。ファイルが存在しないとか、許可権限が無いとか
		/// </summary>
		FileOpenError = 50016,
		/// <summary>
		/// ファイルアクセスメソッドが失敗した
		/// </summary>
		FileAccessError = 50017,
		/// <summary>
		/// GUIが見付からない
		/// </summary>
		GUIFileNotFound = 50018
	}

	/// <summary>
	/// Numbered from zero, independently of the TFTPErrorCode values.
	/// </summary>
	public enum TFTPSendErrorCode
	{
		ReadWriteError = 0,
		NotFoundDirectory = 1,
		NotFoundRootDirectory = 2,
		FileOpenError = 3,
		FileAccessError = 4,
		FileIOError = 5
	}
}
