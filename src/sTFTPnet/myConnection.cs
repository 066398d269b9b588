using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace stftpnet
{
    class myConnection
    {
        public IPEndPoint remoteIPEndPoint;
        public UdpClient myUdpObj;
        public string FileName = String.Empty;
        private string FilePath;
        public int TimeoutCount;
        public int TimeoutCountMax;
        public bool IsEnd;
        private bool IsRead = true;
        private int BlockCodeCount = -1;
        public byte[] fileByte;
        public System.IO.FileStream myFileStream;
        private Form1 myForm1;

        public myConnection(IPEndPoint iRemote, UdpClient iUdpClient, string iFilePath, int iTimeoutMax, Form1 iForm1)
        {
            this.myForm1 = iForm1;
            this.remoteIPEndPoint = iRemote;
            this.myUdpObj = iUdpClient;
            this.FilePath = iFilePath;
            this.TimeoutCount = 0;
            this.TimeoutCountMax = iTimeoutMax;
        }

        public bool IsMyClient(IPEndPoint iRemoteIP)
        {
            if (iRemoteIP == null)
            {
                return false;
            }
            else
            {
                if (iRemoteIP.Address.ToString() == this.remoteIPEndPoint.Address.ToString() &&
                    iRemoteIP.Port == this.remoteIPEndPoint.Port)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void ErrorDataSend(int ErrorCode, String ErrorMsg)
        {
            byte[] msgByteA, sendByte;
            msgByteA = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(ErrorMsg);
            long l = msgByteA.Length;
            sendByte = new byte[l + 5];
            sendByte[0] = 0;
            sendByte[1] = 5;
            sendByte[2] = 0;
            sendByte[3] = (byte)ErrorCode;
            for (long i = 0; i < l; i++)
            {
                sendByte[i + 4] = msgByteA[i];
            }
            myUdpObj.Send(sendByte, sendByte.Length, this.remoteIPEndPoint);
            myForm1.LogWrite(this.remoteIPEndPoint,"Error - " + ErrorMsg, false);
            IsEnd = true;
        }

        private void DataSend(int blockCode)
        {
            byte[] sendByte;
            int l;
            if (fileByte.Length < blockCode * 512)
            {
                l = 512 - (blockCode * 512 - fileByte.Length);
                IsEnd = true;
            }
            else
            {
                l = 512;
            }
            if (l < 0)
            {
                IsEnd = true;
                return;
            }
            sendByte = new byte[l + 4];
            sendByte[0] = 0;
            sendByte[1] = 3;
            sendByte[2] = (byte)(blockCode / 256);
            sendByte[3] = (byte)(blockCode % 256);
            for (int i = 0; i < l; i++)
            {
                sendByte[i + 4] = fileByte[(blockCode - 1) * 512 + i];
            }
            myUdpObj.Send(sendByte, sendByte.Length, this.remoteIPEndPoint);
            myForm1.LogWrite(this.remoteIPEndPoint, "DataSend - BlockCode=" + blockCode.ToString(), false);
        }

        private void DataSendAck(int blockCode)
        {
            byte[] sendByte;
            sendByte = new byte[4];
            sendByte[0] = 0;
            sendByte[1] = 4;
            sendByte[2] = (byte)(blockCode / 256);
            sendByte[3] = (byte)(blockCode % 256);
            myUdpObj.Send(sendByte, sendByte.Length, this.remoteIPEndPoint);
            myForm1.LogWrite(this.remoteIPEndPoint, "Ack Send - BlockCode=" + blockCode.ToString(), false);
        }

        public void DataRecieve(byte[] iByte)
        {
            int sts;
            long i;
            long l;
            byte[] getByte = null;

            if (4 <= iByte.Length)
            {
                sts = iByte[0] + iByte[1];
                if (sts == 5)
                {
                    l = iByte.Length - 4;
                    string ErrMsg = "NoMessage";
                    if (0 < l)
                    {
                        getByte = new byte[l];
                        for (i = 0; i < l; i++)
                        {
                            getByte[i] = iByte[4 + i];

                        }
                        ErrMsg = System.Text.Encoding.GetEncoding("shift_jis").GetString(getByte);
                    }
                    myForm1.LogWrite(this.remoteIPEndPoint, "ErrorMsg Recieved - " + ErrMsg,false);
                    IsEnd = true;
                }
                else
                {
                    if (FileName == String.Empty)
                    {
                        l = iByte.Length - 2;
                        if (0 < l)
                        {
                            getByte = new byte[l];
                            for (i = 0; i < l; i++)
                            {
                                getByte[i] = iByte[i + 2];
                            }
                        }
                        if (sts != 1)
                        {
                            if (sts == 2)
                            {
                                IsRead = false;
                                BlockCodeCount = 0;
                            }
                            else
                            {
                                IsEnd = true;
                            }
                        }

                        if (!IsEnd)
                        {
                            long nullByte = 0;
                            l = getByte.Length;
                            for (i = 0; i < l; i++)
                            {
                                if (getByte[i] == 0)
                                {
                                    nullByte = i;
                                    break;
                                }
                            }
                            if (0 < nullByte)
                            {
                                byte[] nByte = new byte[nullByte];
                                for (i = 0; i < nullByte; i++)
                                {
                                    nByte[i] = getByte[i];
                                }
                                FileName = this.FilePath + "\\" + System.Text.Encoding.GetEncoding("shift_jis").GetString(nByte);
                                FileName = FileName.Replace("\\\\", "\\");
                                if (FileName != System.IO.Path.GetFullPath(FileName))
                                {
                                    FileName = "";
                                }
                                else
                                {
                                    string rootPath = System.IO.Path.GetFullPath(this.FilePath + "\\");
                                    if (!rootPath.EndsWith("\\"))
                                    {
                                        rootPath += "\\";
                                    }
                                    if (FileName.Length <= rootPath.Length ||
                                        !FileName.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                                    {
                                        FileName = "";
                                    }
                                }
                            }
                            if (0 < FileName.Length)
                            {
                                if (IsRead)
                                {
                                    myForm1.LogWrite(this.remoteIPEndPoint, "ReadMode - FileName=" + FileName, false);
                                    if (System.IO.File.Exists(FileName))
                                    {
                                        myFileStream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                        l = myFileStream.Length;
                                        fileByte = new byte[l];
                                        for (i = 0; i < l; i++)
                                        {
                                            fileByte[i] = (byte)myFileStream.ReadByte();
                                        }
                                        myFileStream.Close();
                                        DataSend(1);//起動シーケンス
                                    }
                                    else
                                    {
                                        ErrorDataSend(1, "File Not Found");
                                    }
                                }
                                else
                                {
                                    myForm1.LogWrite(this.remoteIPEndPoint,"WriteMode - FileName=" + FileName, false);
                                    DataSendAck(BlockCodeCount);
                                    BlockCodeCount++;
                                }
                            }
                            else
                            {
                                ErrorDataSend(1, "FilePath Not Allow");
                            }
                        }
                    }
                    else
                    {
                        int blockRecieve = 256 * iByte[2] + iByte[3];
                        l = iByte.Length - 4;
                        getByte = null;
                        if (0 < l)
                        {
                            getByte = new byte[l];
                            for (i = 0; i < l; i++)
                            {
                                getByte[i] = iByte[i + 4];
                            }
                        }
                        if (IsRead)
                        {
                            if (sts == 4)
                            {
                                // BlockCodeCount counts acknowledged blocks on past the wrap of 65535 to 0.
                                BlockCodeCount += (short)(blockRecieve - BlockCodeCount);
                                DataSend(BlockCodeCount + 1);
                            }
                            else
                            {
                                ErrorDataSend(2, "Read mode : Error Operation");
                            }
                        }
                        else
                        {
                            if (sts == 3)
                            {
                                int SendBlockAck = blockRecieve;
                                if (getByte == null)
                                {
                                    l = 0;
                                    IsEnd = true;
                                }
                                else
                                {
                                    if ((ushort)BlockCodeCount == blockRecieve)
                                    {
                                        myFileStream = new System.IO.FileStream(FileName, BlockCodeCount == 1 ? System.IO.FileMode.Create : System.IO.FileMode.Append);
                                        l = getByte.Length;
                                        myFileStream.Write(getByte, 0, System.Convert.ToInt32(l));
                                        myFileStream.Close();
                                        if (l < 512)
                                        {
                                            IsEnd = true;
                                        }
                                        BlockCodeCount++;
                                    }
                                    else
                                    {
                                        // Out of order, ahead or behind: the last block written is acknowledged again.
                                        SendBlockAck = BlockCodeCount - 1;
                                    }
                                }
                                myForm1.LogWrite(this.remoteIPEndPoint, "DataRecieve BlockCode=" + blockRecieve.ToString(), false);
                                DataSendAck(SendBlockAck);
                            }
                            else
                            {
                                ErrorDataSend(3, "Write mode : Error Operation");
                            }
                        }
                    }
                }
                this.TimeoutCount = 0;
            }
        }

    }
}
