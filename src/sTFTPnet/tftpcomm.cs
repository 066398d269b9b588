/*
 * Carries out one TFTP transfer with one client. For a read it sends the file in 512-byte DATA
 * blocks and waits for each ACK; for a write it ACKs each DATA block and appends it to a newly
 * created file. A session either owns a socket and receives on it itself, or uses a socket shared
 * through tftpserver, which then calls ReceiveDataCalc for each packet from this client.
 * RecieveStart registers the session, sends the first packet and starts a once-a-second timeout
 * task that every handled packet resets. Stop closes the file and any owned socket and removes the
 * session from the server's list.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Threading;

namespace sTFTPnet
{
	public class tftpcomm
	{
		/// <summary>
		/// Shared by all sessions and advanced under LockObject, so each session gets its own
		/// number, starting at -32768. GetHashCode and Equals use that number, and
		/// clientList.Remove relies on it.
		/// </summary>
		private static int HashCodebase = Int16.MinValue;

		static object LockObject = new object();

		public LogWrite onLogWrite = null;
		private UdpClient clientUdpClient;
		public IPEndPoint clientIPEndPoint;
		string clientIPEndPointStr;
		bool IsUpload;
		UInt16 blockNo;
		// A read's count of acknowledged blocks, which goes on past 65535 where blockNo wraps.
		int blockCount;

		private FileStream fileStream;

		bool IsShareudp;
		int HashCode;

		private void LogWriteExec(string msg, System.Diagnostics.EventLogEntryType type, int no)
		{
			if (onLogWrite != null)
			{
				onLogWrite(msg, type, no);
			}
		}

		/// <summary>
		/// This constructor owns its socket, bound on port 0 so the system picks a free port. It
		/// binds on serverIPAddress when a server address is configured, otherwise on dual-stack
		/// IPv6 any with IPv4 any as the fallback. File and socket exceptions go to the caller.
		/// </summary>
		public tftpcomm(tftpserver ioya, string fileName, bool iIsUpload, IPEndPoint iIPEndPoint, IPAddress serverIPAddress, LogWrite LogWriteFunc)
		{
			init(ioya, iIPEndPoint, fileName, iIsUpload, false, LogWriteFunc);

			if ((oya.serverIPAddressStr != null) && (0 < oya.serverIPAddressStr.Length))
			{
				clientUdpClient = new UdpClient(new IPEndPoint(serverIPAddress, 0));
			}
			else
			{
				try
				{
					clientUdpClient = new UdpClient(AddressFamily.InterNetworkV6);
					clientUdpClient.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
					clientUdpClient.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
				}
				catch
				{
					if (clientUdpClient != null)
					{
						clientUdpClient.Close();
					}
					clientUdpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
				}
			}

			RecieveStart();
		}

		/// <summary>
		/// This constructor shares the server's socket and never calls BeginReceive; tftpserver
		/// routes this client's packets in.
		/// </summary>
		public tftpcomm(tftpserver ioya, string fileName, bool iIsUpload, IPEndPoint iIPEndPoint, UdpClient serverUdpClient, LogWrite LogWriteFunc)
		{
			init(ioya, iIPEndPoint, fileName, iIsUpload, true, LogWriteFunc);

			clientUdpClient = serverUdpClient;

			RecieveStart();
		}

		private void RecieveStart()
		{
			// Listed before the first packet goes out, so an ACK that comes straight back finds
			// this session.
			oya.ClientListAddDel(this, true);

			// A null packet is the opening step: a read sends block 1 from offset 0, and a write
			// sends ACK 0.
			ReceiveDataCalc(null);

			TaskTimeout = new Task(() =>
			{
				do
				{
					System.Threading.Thread.Sleep(1000);
					CountTimeout++;
					// With the default timeout of 30, the session stops on the 31st tick, about 31
					// seconds after the last packet reset CountTimeout.
					if (oya.timeout < CountTimeout)
					{
						LogWriteExec("Timeout From (" + clientIPEndPointStr + ")", System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.TimeoutError);
						this.Stop();
					}
				} while (!IsStop);
			});
			TaskTimeout.Start();
		}

		private void init(tftpserver ioya, IPEndPoint iIPEndPoint, string fileName, bool iIsUpload, bool iIsShareudp, LogWrite LogWriteFunc)
		{
			IsStop = false;

			// The handler is attached before the first log call so that the Connected message
			// reaches the server's handler.
			onLogWrite += LogWriteFunc;

			lock (LockObject)
			{
				HashCode = HashCodebase;
				HashCodebase++;
			}

			oya = ioya;

			IsShareudp = iIsShareudp;
			blockNo = 0;
			clientIPEndPoint = iIPEndPoint;
			clientIPEndPointStr = clientIPEndPoint.Address.ToString() + ":" + clientIPEndPoint.Port.ToString();
			IsUpload = iIsUpload;

			string msg = "Connected From (" + clientIPEndPointStr + ")";
			msg = msg + "(File=" + fileName + ")";
			if (IsUpload)
			{
				// CreateNew throws IOException if the file already exists, and Open throws if it
				// is missing; tftpserver catches these when it builds the session.
				fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write);
			}
			else
			{
				fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			}

			if (IsUpload)
			{
				msg = msg + "(Write)";
			}
			else
			{
				msg = msg + "(Read)";
			}
			LogWriteExec(msg, System.Diagnostics.EventLogEntryType.Information, (int)TFTPErrorCode.Connected);
		}

		private void CreateBlockNo(ref System.IO.MemoryStream mem)
		{
			// Writes blockNo high byte first. BitConverter gives host order, so Array.Reverse
			// yields network order on a little-endian host.
			byte[] hako = System.BitConverter.GetBytes(blockNo);
			Array.Reverse(hako);
			mem.Write(hako, 0, hako.Length);
		}

		/// <summary>
		/// Builds an ERROR packet: the opcode, the FileIOError code, the message in the default
		/// encoding and a terminating zero byte.
		/// </summary>
		private System.IO.MemoryStream CreateIOErrorPacket(string message)
		{
			System.IO.MemoryStream mem = new System.IO.MemoryStream();

			// Error OpCode
			byte[] hako = BitConverter.GetBytes((UInt16)TFTPopcode.ERROR);
			mem.WriteByte(hako[1]);
			mem.WriteByte(hako[0]);

			// ErrorNo
			hako = BitConverter.GetBytes((UInt16)TFTPSendErrorCode.FileIOError);
			mem.WriteByte(hako[1]);
			mem.WriteByte(hako[0]);

			hako = Encoding.Default.GetBytes(message);
			mem.Write(hako, 0, hako.Length);
			mem.WriteByte(0);

			return mem;
		}

		public void ReceiveDataCalc(byte[] hako)
		{
			// Any packet that reaches this method, even one that is then ignored, restarts the
			// timeout count.
			CountTimeout = 0;
			byte[] sendArray;

			UInt16 myblockNo;
			TFTPopcode opcode;
			int nextReadSize = (-1);
			System.IO.MemoryStream ms = new System.IO.MemoryStream();

			if (IsUpload)
			{
				// Ack OpCode
				sendArray = BitConverter.GetBytes((UInt16)TFTPopcode.ACK);
				ms.WriteByte(sendArray[1]);
				ms.WriteByte(sendArray[0]);

				if (hako == null)
				{
					CreateBlockNo(ref ms);
				}
				else
				{
					try
					{
						UInt16 source;
						opcode = tftpserver.Calculate(ref hako, out source);
						switch (opcode)
						{
							case TFTPopcode.DATA:
								myblockNo = tftpserver.CalculateMain(ref hako);
								// Only the next block is written; a repeated or out-of-order block
								// gets the current ACK again and is not written twice. After block
								// 65535 the next one is 0.
								if (myblockNo == (UInt16)(blockNo + 1))
								{
									// hako is null when the DATA packet carried only an opcode and
									// a block number, that is, an empty final block, which sets
									// nextReadSize to 0.
									if (hako == null)
									{
										nextReadSize = 0;
									}
									else
									{
										nextReadSize = hako.Length;
										fileStream.Write(hako, 0, nextReadSize);
										fileStream.Flush();
									}
									blockNo++;
									CreateBlockNo(ref ms);
								}
								else
								{
									CreateBlockNo(ref ms);
								}
								break;

							case TFTPopcode.ACK:
							case TFTPopcode.ERROR:
							default:
								// Anything other than DATA is logged and answered with the current
								// ACK. nextReadSize stays -1, so the session keeps receiving.
								GetErrorPacket(hako, opcode, source);
								// 前回送信したＡＣＫを再送
								CreateBlockNo(ref ms);
								break;
						}
					}
					catch (System.IO.IOException ex)
					{
						// A write failure replaces the ACK with an ERROR packet, and nextReadSize
						// 0 ends the session.
						ms = CreateIOErrorPacket(ex.Message);
						nextReadSize = 0;
					}
				}
			}
			else
			{
				// Data OpCode
				sendArray = BitConverter.GetBytes((UInt16)TFTPopcode.DATA);
				ms.WriteByte(sendArray[1]);
				ms.WriteByte(sendArray[0]);
				if (hako != null)
				{
					// Ack OpCode
					UInt16 source;
					opcode = tftpserver.Calculate(ref hako, out source);
					switch (opcode)
					{
						case TFTPopcode.ACK:
							myblockNo = tftpserver.CalculateMain(ref hako);
							// The acknowledged number becomes blockNo and the next DATA carries
							// blockNo + 1, so an ACK for an older block resends the block after
							// it. blockCount moves by the same step, across the wrap from 65535
							// to 0.
							blockCount += (Int16)(myblockNo - blockNo);
							// For example, blockNo 65535 followed by ACK 0 gives 0 - 65535 =
							// -65535, which as Int16 is 1, so blockCount rises by one. ACK 4 after
							// blockNo 5 gives -1, so block 5 goes out again.
							blockNo = myblockNo;
							break;

						case TFTPopcode.ERROR:
						default:
							// An ERROR or unknown packet is only logged; the block after blockNo
							// is still sent again.
							GetErrorPacket(hako, opcode, source);
							break;
					}
				}

				try
				{
					// block no
					sendArray = BitConverter.GetBytes((UInt16)(blockNo + 1));
					ms.WriteByte(sendArray[1]);
					ms.WriteByte(sendArray[0]);

					// Block blockCount + 1 starts at blockCount * 512; for example, blockCount 3
					// gives offset 1536. The long cast keeps the product from overflowing int.
					long pos = (long)blockCount * tftpserver.BlockSize;
					if ((0 <= pos) && (pos <= fileStream.Length))
					{
						fileStream.Position = pos;
						sendArray = new byte[tftpserver.BlockSize];
						// A file whose length is a multiple of 512 ends with a 0-byte read, so its
						// last DATA block is empty.
						nextReadSize = fileStream.Read(sendArray, 0, sendArray.Length);
						if (0 < nextReadSize)
						{
							// データ追加
							ms.Write(sendArray, 0, nextReadSize);
						}
					}
					else
					{
						// An ACK pointing past the end, or before the start, sends nothing and ends
						// the session without the pause.
						nextReadSize = 0;
						ms = null;
					}
				}
				catch (System.IO.IOException ex)
				{
					ms = CreateIOErrorPacket(ex.Message);
					nextReadSize = 0;
				}
			}

			if (ms != null)
			{
				ms.Close();

				// ToArray still returns the contents after Close.
				sendArray = ms.ToArray();
				clientUdpClient.Send(sendArray, sendArray.Length, clientIPEndPoint);
			}

			bool flg;
			// A value of -1 (nothing written, or the opening ACK) or a full 512-byte block keeps
			// the session receiving. Values 0 to 511 mark the last block: the session pauses 3
			// seconds if a packet was sent, then stops.
			switch (nextReadSize)
			{
				case (-1):
				case tftpserver.BlockSize:
					flg = true;
					break;

				default:
					if (ms != null)
					{
						Thread.Sleep(3000);
					}
					Stop();
					flg = false;
					break;
			}

			if (flg)
			{
				// A shared-socket session gets its next packet from tftpserver instead.
				if (!IsShareudp)
				{
					clientUdpClient.BeginReceive(ReceiveCallback, clientUdpClient);
				}
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			UdpClient u = (UdpClient)ar.AsyncState;

			IPEndPoint RemoteIpEndPoint = null;

			try
			{
				byte[] receiveBytes = u.EndReceive(ar, ref RemoteIpEndPoint);
				if (RemoteIpEndPoint != null)
				{
					// Only the client's packets are handled; ReceiveDataCalc starts the next
					// receive itself.
					if ((receiveBytes != null) && clientIPEndPoint.Equals(RemoteIpEndPoint))
					{
						//取得したデータ処理を行うメソッドへ
						ReceiveDataCalc(receiveBytes);
					}
					else
					{
						//再度受信開始
						u.BeginReceive(ReceiveCallback, u);
					}
				}
			}
			catch (SocketException ex)
			{
				string str = "受信エラー(" + clientIPEndPointStr + ")(ErroeCode=" + ex.ErrorCode.ToString() + ")\r\n(" + ex.Message + ")";
				LogWriteExec(str, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.RecievedError);
				Stop();
			}
			catch (System.ObjectDisposedException ex)
			{
				// Stop closes an owned socket, which ends the pending receive with this exception;
				// once IsStop is set, it is not logged.
				if (!IsStop)
				{
					string str = "Socketは閉じられています(" + clientIPEndPointStr + ")。\r\n" + ex.ToString();
					LogWriteExec(str, System.Diagnostics.EventLogEntryType.Error, (int)TFTPErrorCode.SocketError);
					Stop();
				}
			}
		}

		private void GetErrorPacket(byte[] hako, TFTPopcode opcode, UInt16 source)
		{
			// errNo stays 0 unless an ERROR packet carries a code, and it becomes the log entry's
			// id.
			int errNo = 0;

			string str = "Error Packet at (" + clientIPEndPointStr + ")\r\n";

			switch (opcode)
			{
				case TFTPopcode.ERROR:
					if (hako == null)
					{
						str += "Not Found ErrorNo";
					}
					else
					{
						// CalculateMain strips the error code; the rest, up to its first zero
						// byte, is the message.
						errNo = tftpserver.CalculateMain(ref hako);
						if (hako == null)
						{
							str += "Not Found ErrorMessage";
						}
						else
						{
							str += "ErrorMessage=" + tftpserver.GetFilename(hako) + "\r\n" + "Binary=" + BitConverter.ToString(hako);
						}
					}
					break;

				default:
					str += "Unknown ErrorMessage=(" + source.ToString() + ")" + ((hako == null) ? "" : BitConverter.ToString(hako));
					break;
			}

			LogWriteExec(str, System.Diagnostics.EventLogEntryType.Error, errNo);
		}

		public volatile bool IsStop;
		private Task TaskTimeout;
		private volatile int CountTimeout;
		private tftpserver oya;

		public void Stop()
		{
			if (!IsStop)
			{
				// Set first so that the timeout loop ends and a later ObjectDisposedException in
				// ReceiveCallback is not logged.
				IsStop = true;

				if (fileStream != null)
				{
					if (IsUpload)
					{
						fileStream.Flush();
					}
					fileStream.Close();
					fileStream = null;
				}

				// A shared socket belongs to tftpserver and stays open.
				if (!IsShareudp)
				{
					if (clientUdpClient != null)
					{
						clientUdpClient.Close();
					}
				}
				clientUdpClient = null;

				oya.ClientListAddDel(this, false);

				string str = "Closed at (" + clientIPEndPointStr + ")";
				LogWriteExec(str, System.Diagnostics.EventLogEntryType.Information, (int)TFTPErrorCode.Closed);
			}
		}

		public override bool Equals(object obj)
		{
			bool flg = false;
			try
			{
				// A null or non-tftpcomm argument throws in the cast or the call, and the empty
				// catch returns false.
				flg = this.GetHashCode() == ((tftpcomm)obj).GetHashCode();
			}
			catch
			{
			}
			return flg;
		}

		public override int GetHashCode()
		{
			return this.HashCode;
		}
	}
}
