/*
 * Hosts the listening side of the TFTP server and the packet helpers that sessions also use.
 * ReceiveServerCallback hands each datagram to a task running ReceiveDataCalc. That method matches
 * the sender against clientList, turns an RRQ or WRQ from an unknown endpoint into a tftpcomm
 * after checking the path, and passes other packets to a matching session. Calculate,
 * CalculateMain, GetFilename and SendError read and build the big-endian TFTP fields. Stop closes
 * the sockets and, when sessions own their sockets, waits for every session to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace sTFTPnet
{
	/// <summary>
	/// Listens on serverPort for RRQ and WRQ, checks the path against rootPath and starts one
	/// tftpcomm per client. communicatePort 0 gives each session its own socket; otherwise sessions
	/// share one socket and this class routes packets by remote endpoint.
	/// </summary>
	public class tftpserver
	{
		public const UInt16 DefaultServerPort = 69;
		public const UInt16 DefaultCommPort = 0;

		public const int BlockSize = 512;
		public const int SIO_UDP_CONNRESET = -1744830452;

		/// <summary>
		/// Seconds: tftpcomm's timeout task ticks once a second and stops a session when its count
		/// exceeds this value.
		/// </summary>
		public const int DefaultTimeout = 30;
		public const int MinTimeout = 3;

		public LogWrite onLogWrite = null;
		public string serverIPAddressStr;

		public UInt16 serverPort;
		public UInt16 communicatePort;
		private UdpClient serverUdpClient;
		private UdpClient serverCommUdpClient;
		public int timeout = DefaultTimeout;

		private List<tftpcomm> clientList;

		public string rootPath;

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

		public tftpserver()
		{
			serverUdpClient = null;
			// init() resets every field to its default, then init(...) sets the address, ports and
			// root. Here rootPath ends up null, so Start fails until init(...) is called again.
			init();
			init("", DefaultServerPort, DefaultCommPort, null);
		}

		public tftpserver(string iServerHost, UInt16 iServerPort, UInt16 iCommPort, string iRootPath)
		{
			serverUdpClient = null;

			init();
			init(iServerHost, iServerPort, iCommPort, iRootPath);
		}

		public void init(string iServerHost, UInt16 iServerPort, UInt16 iCommPort, string iRootPath)
		{
			serverIPAddressStr = iServerHost;
			serverPort = iServerPort;

			communicatePort = iCommPort;

			rootPath = iRootPath;
		}

		public void init()
		{
			// A running server is stopped before its state and clientList are replaced.
			if (serverUdpClient != null)
			{
				Stop();
			}

			serverIPAddressStr = "";
			serverPort = DefaultServerPort;
			communicatePort = DefaultCommPort;
			serverCommUdpClient = null;
			clientList = new List<tftpcomm>();
			rootPath = "";
		}

		/// <summary>
		/// Returns "" on success, otherwise a message or exception text. If only the data socket
		/// fails, its exception text is returned while the listening socket stays open and IsStop
		/// becomes false.
		/// </summary>
		public string Start()
		{
			string res = "";

			if ((rootPath != null) && (0 < rootPath.Length))
			{
				if (System.IO.Directory.Exists(rootPath))
				{
					if (0 < serverPort)
					{
						try
						{
							serverUdpClient = CreateUDPServer(serverIPAddressStr, serverPort);
							serverUdpClient.BeginReceive(ReceiveServerCallback, serverUdpClient);

							serverCommUdpClient = null;
							// A separate data socket opens only when communicatePort is nonzero
							// and differs from serverPort; equal ports share serverUdpClient.
							if (0 != communicatePort)
							{
								if (serverPort != communicatePort)
								{
									try
									{
										serverCommUdpClient = CreateUDPServer(serverIPAddressStr, communicatePort);
										serverCommUdpClient.BeginReceive(ReceiveServerCallback, serverCommUdpClient);
									}
									catch (Exception ex)
									{
										res = ex.ToString();
									}
								}
							}

							string msg = "Server=" + serverIPAddressStr + ":" + serverPort.ToString() + "\r\n";
							msg = msg + "DataPort=" + communicatePort.ToString() + "\r\n";
							msg = msg + "Rootpath=" + rootPath + "\r\n";
							msg = msg + "Timeout=" + timeout.ToString() + "(sec)";

							LogWriteExec(msg, System.Diagnostics.EventLogEntryType.Information, (int)TFTPErrorCode.Started);
							IsStop = false;
						}
						catch (Exception ex)
						{
							res = ex.ToString();
						}
					}
					else
					{
						res = "ServerPort is 0";
					}
				}
				else
				{
					res = "RootPath is not Found";
				}
			}
			else
			{
				res = "RootPath is null";
			}

			return res;
		}

		//IPv6との共存
		private UdpClient CreateUDPServer(string host, UInt16 port)
		{
			// create to UDP client
			UdpClient udp = null;

			// check for IPv4 or IPv6
			IPEndPoint ipEndPoint = null;
			// Only a literal IP address is used. A host name fails Parse and, like an empty host,
			// leads to binding on all addresses.
			if ((host != null) && (0 < host.Length))
			{
				try
				{
					IPAddress ipaddress = System.Net.IPAddress.Parse(host);
					ipEndPoint = new IPEndPoint(ipaddress, port);
				}
				catch
				{
					ipEndPoint = null;
				}
			}

			if (ipEndPoint == null)
			{
				try
				{
					udp = new UdpClient(AddressFamily.InterNetworkV6);
					// IPv6Only 0 lets one socket accept IPv4 as well, as IPv4-mapped addresses. If
					// that fails, the IPv4 any-address socket is used.
					udp.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
					udp.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
				}
				catch
				{
					if (udp != null)
					{
						udp.Close();
					}
					udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
				}
			}
			else
			{
				udp = new UdpClient(ipEndPoint);
			}

			// set UDP Reset
			Socket s = udp.Client;
			// On Windows, a zero 4-byte input switches off SIO_UDP_CONNRESET, so an ICMP
			// port-unreachable from a departed client does not make the next receive on this socket
			// throw SocketException. Other systems reject this Windows-only control code.
			Byte[] optionInValue = new Byte[4];
			optionInValue[0] = 0;
			optionInValue[1] = 0;
			optionInValue[2] = 0;
			optionInValue[3] = 0;
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				s.IOControl(SIO_UDP_CONNRESET, optionInValue, null);
			}

			return udp;
		}

		private void ReceiveDataCalc(DataObj dobj)
		{
			// 共通かの判定
			bool flgOneSocket = false;
			// The receiving socket's local port tells requests on the listening port apart from
			// traffic on a data socket.
			if (((IPEndPoint)dobj.udp.Client.LocalEndPoint).Port == serverPort)
			{
				flgOneSocket = true;
			}

			tftpcomm session = null;
			try
			{
				// First throws when no session matches; the empty catch leaves session null.
				session = ClientListCopy().AsParallel().First(obj => obj.clientIPEndPoint.Equals(dobj.remoteEndpoint));
			}
			catch
			{
			}

			if (flgOneSocket && (session == null))
			{
				// サーバリクエストから処理
				// リクエストの解釈
				ushort source;
				// Strips the opcode, leaving the filename, its zero byte and the mode string.
				TFTPopcode opcode = tftpserver.Calculate(ref dobj.recieveArray, out source);

				// isUpload is false for RRQ, whose file is read and sent, and true for WRQ. flg holds
				// the existence that counts as an error.
				bool isUpload = true;
				bool flg = true;

				string errLogStr = "File Exists Error\r\n";
				switch (opcode)
				{
					case TFTPopcode.RRQ:
						// これが正常
						isUpload = false;
						flg = false;

						errLogStr = "File Not Exists Error\r\n";
						break;

					case TFTPopcode.WRQ:
						// これが正常
						break;

					// Any other opcode from an unknown endpoint is dropped without a reply.
					default:
						return;
				}

				// ファイル抽出(文字列の次のbytenoはオールゼロでクリアされている）
				string fileName = GetFilename(dobj.recieveArray);

				// Only the name up to its zero byte is used, joined to rootPath with a backslash;
				// the mode string is not read.
				FileInfo fi = new FileInfo(rootPath + @"\" + fileName);

				if (fi.Directory.Exists)
				{
					// The file's resolved directory must be rootPath or below it. A name such as
					// ..\x, whose directory is the parent of rootPath, gets NotFoundRootDirectory.
					if (IsInsideRoot(fi.Directory))
					{
						// For RRQ, flg is false, so flg becomes Exists == false, which is true for
						// a missing file. For WRQ, flg stays true, so an existing file is the
						// error.
						flg = (fi.Exists) == flg;

						if (flg)
						{
							// RFC 1350: 1 file not found for RRQ, 6 file already exists for WRQ.
							SendError(errLogStr, (UInt16)(isUpload ? 6 : 1), dobj.udp, dobj.remoteEndpoint);
							LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.FileExistsError);
						}
						else
						{
							// tftpcomm opens the file in its constructor, so file errors surface
							// in the catches below.
							try
							{
								// With communicatePort 0 the session binds a new socket on the
								// address the request came in on.
								if (communicatePort == 0)
								{
									session = new tftpcomm(this, fi.FullName, isUpload, dobj.remoteEndpoint, ((IPEndPoint)dobj.udp.Client.LocalEndPoint).Address, CallbackLogWrite);
								}
								else
								{
									if (serverCommUdpClient == null)
									{
										// When communicatePort equals serverPort,
										// serverCommUdpClient stays null, so sessions answer from
										// the listening socket.
										session = new tftpcomm(this, fi.FullName, isUpload, dobj.remoteEndpoint, serverUdpClient, CallbackLogWrite);
									}
									else
									{
										session = new tftpcomm(this, fi.FullName, isUpload, dobj.remoteEndpoint, serverCommUdpClient, CallbackLogWrite);
									}
								}
							}
							catch (System.Security.SecurityException)
							{
								errLogStr = "(File=" + fi.FullName + ")File NotAccess Error:\r\n";
								SendError(errLogStr, (UInt16)TFTPSendErrorCode.FileAccessError, dobj.udp, dobj.remoteEndpoint);
								LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.FileAccessError);
							}
							catch (System.IO.IOException)
							{
								errLogStr = "(File=" + fi.FullName + ")File I/O Error:\r\n";
								SendError(errLogStr, (UInt16)TFTPSendErrorCode.FileOpenError, dobj.udp, dobj.remoteEndpoint);
								LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.FileOpenError);
							}
							catch (Exception ex)
							{
								// Exceptions that are neither security nor IO exceptions, such as
								// UnauthorizedAccessException, land here.
								errLogStr = "(File=" + fi.FullName + ")File Read/Write Error:\r\n" + ex.ToString();
								SendError(errLogStr, (UInt16)TFTPSendErrorCode.ReadWriteError, dobj.udp, dobj.remoteEndpoint);
								LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.ReadWriteError);
							}
						}
					}
					else
					{
						errLogStr = "Not Found Directory";
						SendError(errLogStr, (UInt16)TFTPSendErrorCode.NotFoundRootDirectory, dobj.udp, dobj.remoteEndpoint);
						LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.NotFoundRootDirectory);
					}
				}
				else
				{
					errLogStr = "Not Found Directory";
					SendError(errLogStr, (UInt16)TFTPSendErrorCode.NotFoundDirectory, dobj.udp, dobj.remoteEndpoint);
					LogWriteExec(errLogStr, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.NotFoundDirectory);
				}
			}
			else if (session != null)
			{
				// With per-session sockets (communicatePort 0), a known client's packet on the
				// listening port is ignored, since the session reads its own socket. On a separate
				// data socket, or when both ports are equal, the session handles it. A repeated
				// request from an endpoint that already has a session is never treated as new.
				if (!flgOneSocket || (serverPort == communicatePort))
				{
					session.ReceiveDataCalc(dobj.recieveArray);
				}
			}
		}

		private bool IsInsideRoot(DirectoryInfo dir)
		{
			// Both paths are made absolute and lose trailing separators. The separator appended to
			// root keeps C:\tftp2 from matching a root of C:\tftp, and case is ignored.
			string root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string target = dir.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return target.Equals(root, StringComparison.OrdinalIgnoreCase)
				|| target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		object LockObject = new object();

		public void ClientListAddDel(tftpcomm obj, bool IsAdd)
		{
			// Remove finds the session through tftpcomm.Equals, which compares the per-session
			// numbers.
			lock (LockObject)
			{
				if (IsAdd)
				{
					clientList.Add(obj);
				}
				else
				{
					clientList.Remove(obj);
				}
			}
		}

		/// <summary>
		/// Copy of clientList taken under LockObject, to be queried while sessions add and remove
		/// themselves.
		/// </summary>
		private tftpcomm[] ClientListCopy()
		{
			lock (LockObject)
			{
				return clientList.ToArray();
			}
		}

		public volatile bool IsStop = true;

		//非同期での受信完了時に実行されるメソッド
		private void ReceiveServerCallback(IAsyncResult ar)
		{
			UdpClient u = (UdpClient)ar.AsyncState;

			IPEndPoint RemoteIpEndPoint = null;

			try
			{
				byte[] receiveBytes = u.EndReceive(ar, ref RemoteIpEndPoint);

				if (RemoteIpEndPoint != null)
				{
					// Handling runs on a task so the next BeginReceive is issued at once, and
					// packets from several clients are processed concurrently.
					Task.Factory.StartNew(o =>
					 {
						 ReceiveDataCalc((DataObj)o);
					 }, new DataObj(receiveBytes, RemoteIpEndPoint, u));
				}
				//再度受信開始
				u.BeginReceive(ReceiveServerCallback, u);
			}
			catch (SocketException ex)
			{
				string str = "受信エラー(ErroeCode=" + ex.ErrorCode.ToString() + ")\r\n(" + ex.Message + ")";
				LogWriteExec(str, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.RecievedError);
			}
			catch (System.ObjectDisposedException ex)
			{
				// Closing a socket in Stop completes its pending receive with this exception; once
				// IsStop is set, it is not logged.
				if (!IsStop)
				{
					string str = "Socketは閉じられています。\n" + ex.ToString();
					LogWriteExec(str, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.SocketError);
				}
			}
		}

		public void Stop()
		{
			if (!IsStop)
			{
				IsStop = true;

				if (serverUdpClient != null)
				{
					serverUdpClient.Close();
					serverUdpClient = null;

					// Per-session sockets belong to the sessions, so they are stopped and awaited
					// here, on copies because each Stop removes itself from clientList.
					if (0 == communicatePort)
					{
						// Each Stop closes its session's file and socket and removes the session
						// from clientList; ForAll runs them in parallel.
						ClientListCopy().AsParallel().ForAll(obj => obj.Stop());

						// Polls every 200 ms. Stopped sessions leave clientList, so the check ends
						// as All on an empty copy, which is true.
						do
						{
							// 全Hostが終了していなければWait
							if (ClientListCopy().AsParallel().All(obj => obj.IsStop))
							{
								break;
							}
							System.Threading.Thread.Sleep(200);
						} while (true);
					}
					else
					{
						// Otherwise the sessions use a server socket, and only the separate data
						// socket is closed here.
						if (serverCommUdpClient != null)
						{
							serverCommUdpClient.Close();
							serverCommUdpClient = null;
						}
					}
					clientList.Clear();
					clientList = null;

					LogWriteExec("Server Stoped", System.Diagnostics.EventLogEntryType.Information, (int)TFTPErrorCode.Stoped);
				}
			}
		}

		/// <summary>
		/// Layout: opcode 5 as bytes 0 and 5, errNo in two bytes high byte first (via Array.Reverse
		/// on a little-endian host), the text in the default encoding, then a zero byte.
		/// </summary>
		public static void SendError(string errStr, UInt16 errNo, UdpClient udp, IPEndPoint remote)
		{
			System.IO.MemoryStream mem = new System.IO.MemoryStream();
			// ErrorCode
			mem.WriteByte(0);
			mem.WriteByte(5);
			byte[] hako = BitConverter.GetBytes(errNo);
			Array.Reverse(hako);
			mem.Write(hako, 0, hako.Length);
			// erro message
			hako = Encoding.Default.GetBytes(errStr);
			mem.Write(hako, 0, hako.Length);
			mem.WriteByte(0);
			mem.Close();

			hako = mem.ToArray();
			udp.Send(hako, hako.Length, remote);
		}

		/// <summary>
		/// Returns the bytes before the first zero, or the whole array if there is none, decoded
		/// with Encoding.Default. No bytes give "", and a null array throws.
		/// </summary>
		public static string GetFilename(byte[] hako)
		{
			string res = "";

			System.IO.MemoryStream mem = new System.IO.MemoryStream();
			for (int i = 0; i < hako.Length; i++)
			{
				if (hako[i] == 0)
				{
					break;
				}
				mem.WriteByte(hako[i]);
			}
			mem.Close();
			byte[] hako2 = mem.ToArray();
			if ((hako2 != null) && (0 < hako2.Length))
			{
				res = Encoding.Default.GetString(hako2);
			}
			return res;
		}

		/// <summary>
		/// Reads the first two bytes high byte first and replaces hako with the remainder, or with
		/// null when nothing follows. For example, {0,4,0,7} returns 4 and leaves {0,7}; a second
		/// call returns 7 and leaves null. Null or one-byte input returns 65535 and stays
		/// unchanged.
		/// </summary>
		public static UInt16 CalculateMain(ref byte[] hako)
		{
			UInt16 res = System.UInt16.MaxValue;
			byte[] hako2 = new byte[2];

			if ((hako != null) && (1 < hako.Length))
			{
				try
				{
					hako2[0] = hako[1];
					hako2[1] = hako[0];
					res = BitConverter.ToUInt16(hako2, 0);
					if (2 < hako.Length)
					{
						hako2 = new byte[hako.Length - 2];
						Array.Copy(hako, 2, hako2, 0, hako2.Length);
						hako = hako2;
					}
					else
					{
						hako = null;
					}
				}
				catch
				{
				}
			}
			return res;
		}

		/// <summary>
		/// Maps opcodes 1 to 6 to the enum; any other value, or null input, gives NONE. source
		/// keeps the raw value, which is 65535 for null or too-short input.
		/// </summary>
		public static TFTPopcode Calculate(ref byte[] hako, out UInt16 source)
		{
			TFTPopcode res = TFTPopcode.NONE;
			source = System.UInt16.MaxValue;
			if (hako != null)
			{
				source = CalculateMain(ref hako);
				switch (source)
				{
					case 1:
						res = TFTPopcode.RRQ;
						break;

					case 2:
						res = TFTPopcode.WRQ;
						break;

					case 3:
						res = TFTPopcode.DATA;
						break;

					case 4:
						res = TFTPopcode.ACK;
						break;

					case 5:
						res = TFTPopcode.ERROR;
						break;

					case 6:
						res = TFTPopcode.OACK;
						break;
				}
			}
			return res;
		}
	}

	/// <summary>
	/// Holds one received datagram, its sender and the socket it arrived on, passed to
	/// ReceiveDataCalc through Task.Factory.StartNew. The static strings are the event log source
	/// and registry key that sTFTPService uses.
	/// </summary>
	public class DataObj
	{
		public byte[] recieveArray;
		public IPEndPoint remoteEndpoint;
		public UdpClient udp;

		public DataObj(byte[] hako, IPEndPoint remoteEp, UdpClient iudp)
		{
			recieveArray = hako;
			remoteEndpoint = remoteEp;
			udp = iudp;
		}

		public static string EventLogSourceName = "sTFTPService";
		public static string RegKeyPath = "SOFTWARE\\sTFTPnet";
	}
}
