/*
 * Runs a tftpserver as a Windows service. OnStart starts the server that something else must
 * assign to the public tftpserver field. Failures go straight to the event log under
 * DataObj.EventLogSourceName, while start and stop messages go through onLogWrite.
 * ProjectInstaller registers the service under the same name.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

namespace sTFTPnet
{
	public class sTFTPService : ServiceBase
	{
		private System.ComponentModel.IContainer components;

		public LogWrite onLogWrite = null;
		public tftpserver tftpserver = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ServiceName = "sTFTPService";
		}

		private void LogWriteExec(string msg, System.Diagnostics.EventLogEntryType type, int no)
		{
			if (onLogWrite != null)
			{
				onLogWrite(msg, type, no);
			}
		}
		private void CallbackLogWrite(string msg, System.Diagnostics.EventLogEntryType type, int no)
		{
			LogWriteExec(msg, type, no);
		}

		public sTFTPService()
		{
			InitializeComponent();
		}


		protected override void OnStart(string[] args)
		{
			// Without a configured server, the error is logged and OnStart returns, so the service
			// keeps running with nothing listening.
			if (this.tftpserver == null)
			{
				EventLog.WriteEntry(DataObj.EventLogSourceName, DataObj.EventLogSourceName + "(NTService) is NoSetting\r\nCheck Regstry HKLM\\" + DataObj.RegKeyPath, EventLogEntryType.Error, 1121);
				return;
			}

			try
			{
				string res = tftpserver.Start();
				// Start returns an empty string on success and error text otherwise. On error the
				// service stops itself, which runs OnStop.
				if (0 < res.Length)
				{
					EventLog.WriteEntry(DataObj.EventLogSourceName, DataObj.EventLogSourceName + "(NTService) is Error: " + res, EventLogEntryType.Error, 1121);
					this.Stop();
				}
				else
				{
					// This handler is attached only after Start returns, so messages that Start
					// logs go to whatever handler the server already had. Session messages logged
					// later are forwarded to this service's onLogWrite.
					tftpserver.onLogWrite = new LogWrite(CallbackLogWrite);
					string msg = DataObj.EventLogSourceName + "(NTService) is Started\r\n";
					msg += tftpserver.serverIPAddressStr + ":" + tftpserver.serverPort.ToString() + "@" + tftpserver.communicatePort.ToString() + "/" + tftpserver.rootPath;
					LogWriteExec(msg, EventLogEntryType.Information, 1123);
				}
			}
			catch (System.Exception ex)
			{
				EventLog.WriteEntry(DataObj.EventLogSourceName, DataObj.EventLogSourceName + "(NTService) is Error:\r\n" + ex.ToString(), EventLogEntryType.Error, 1121);
				this.Stop();
			}
		}

		protected override void OnStop()
		{
			if (tftpserver != null)
			{
				tftpserver.Stop();
				LogWriteExec(DataObj.EventLogSourceName + "(NTService) is Stoped", EventLogEntryType.Information, 1122);
			}
		}
	}

	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private IContainer components;

		private ServiceProcessInstaller serviceProcessInstaller;
		private ServiceInstaller serviceInstaller;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The service runs as NetworkService. Its ServiceName matches the one sTFTPService sets
		/// for itself.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

			this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.NetworkService;
			this.serviceProcessInstaller.Password = null;
			this.serviceProcessInstaller.Username = null;

			this.serviceInstaller.Description = "TFTP Service";
			this.serviceInstaller.DisplayName = "sTFTPnet";
			this.serviceInstaller.ServiceName = "sTFTPService";

			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
			this.serviceProcessInstaller,
			this.serviceInstaller});
		}
	}
}
