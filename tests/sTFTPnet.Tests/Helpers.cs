using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace sTFTPnet.Tests
{
    /// <summary>Folders, processes and a small TFTP client (RRQ/WRQ, DATA/ACK) for the tests.</summary>
    public static class Helpers
    {
        static readonly string TestBin = Path.GetDirectoryName(typeof(Helpers).Assembly.Location);

        /// <summary>The GUI's output folder, which holds both exes: .../bin/CONFIG/TFM of the same build.</summary>
        public static readonly string Bin = Path.GetFullPath(Path.Combine(TestBin, "../../../../../src/sTFTPnetGUI/bin",
            new DirectoryInfo(TestBin).Parent.Name, new DirectoryInfo(TestBin).Name));

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "stftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static byte[] Bytes(int length)
        {
            var data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>No UDP socket of this machine is bound to the port (Mono lets a second bind share it).</summary>
        public static bool PortFree(int port)
        {
            string bound = ":" + port.ToString("X4") + " ";
            return !(File.ReadAllText("/proc/net/udp") + File.ReadAllText("/proc/net/udp6")).Contains(bound);
        }

        /// <summary>The process runs and is not a zombie.</summary>
        public static bool Alive(int pid)
        {
            try { return pid > 0 && !File.ReadAllText("/proc/" + pid + "/status").Contains("State:\tZ"); }
            catch (IOException) { return false; }
        }

        public static bool WaitUntil(Func<bool> condition, int ms, int every = 100)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(every);
            }
            return true;
        }
    }

    /// <summary>A program run under Mono, its stderr and stdout collected.</summary>
    public class Exe : IDisposable
    {
        public readonly Process Process;
        readonly StringBuilder log = new StringBuilder();

        public Exe(string program, string args, string dir = null, IDictionary<string, string> env = null)
        {
            var psi = new ProcessStartInfo(program, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = dir ?? Helpers.Bin,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (env != null) foreach (var kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            Process = new Process { StartInfo = psi };
            Process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            Process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            Process.Start();
            Process.BeginErrorReadLine();
            Process.BeginOutputReadLine();
        }

        /// <summary>sTFTPnet.exe from the GUI's output folder.</summary>
        public Exe(string args) : this("mono", "sTFTPnet.exe " + args) { }

        /// <summary>Console mode on 127.0.0.1, once it is serving.</summary>
        public static Exe Serve(string root, int port, string more = "")
        {
            var exe = new Exe("-path \"" + root + "\" -serverhost 127.0.0.1 -serverport " + port + " " + more);
            Assert.True(exe.WaitFor("Press Return Key and Exit."), exe.Log);
            return exe;
        }

        public string Log { get { lock (log) return log.ToString(); } }

        public bool WaitFor(string text, int ms = 10000)
        {
            return Helpers.WaitUntil(() => Log.Contains(text), ms);
        }

        public void Dispose()
        {
            if (!Process.HasExited) { Process.Kill(); Process.WaitForExit(5000); }
            Process.Dispose();
        }
    }

    /// <summary>A TFTP client on 127.0.0.1 that resends its last packet after a second of silence, unless Resend is off.</summary>
    public class Tftp : IDisposable
    {
        public bool Resend = true;
        public readonly UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>The endpoint that sent the last packet: the session's socket.</summary>
        public IPEndPoint Peer;
        public int ErrorCode = -1;
        public readonly List<int> BlockSizes = new List<int>();
        /// <summary>Called with the session's endpoint once it is known, before the client's next packet.</summary>
        public Action<IPEndPoint> OnPeer;

        public Tftp() { Udp.Client.ReceiveTimeout = 1000; }

        public static byte[] Request(int opcode, string name)
        {
            var mem = new MemoryStream();
            mem.WriteByte(0);
            mem.WriteByte((byte)opcode);
            byte[] text = Encoding.ASCII.GetBytes(name + "\0octet\0");
            mem.Write(text, 0, text.Length);
            return mem.ToArray();
        }

        static byte[] Packet(int opcode, int block, byte[] data, int offset, int count)
        {
            var packet = new byte[4 + count];
            packet[1] = (byte)opcode;
            packet[2] = (byte)(block >> 8);
            packet[3] = (byte)block;
            Array.Copy(data, offset, packet, 4, count);
            return packet;
        }

        public void Send(byte[] packet, IPEndPoint to) { Udp.Send(packet, packet.Length, to); }

        /// <summary>Waits for a packet with the given opcode and block, or an ERROR; resends on silence.</summary>
        byte[] Exchange(byte[] packet, IPEndPoint to, int opcode, int block)
        {
            Send(packet, to);
            for (int tries = 0; tries < 8;)
            {
                byte[] got;
                try { var from = new IPEndPoint(IPAddress.Any, 0); got = Udp.Receive(ref from); Peer = from; }
                catch (SocketException) { if (Resend) Send(packet, to); tries++; continue; }
                if (got[1] == 5) { ErrorCode = got[2] << 8 | got[3]; return null; }
                if (got[1] == opcode && (got[2] << 8 | got[3]) == (block & 0xffff)) return got;
            }
            throw new TimeoutException("no answer to block " + block);
        }

        /// <summary>Downloads a file; null after an ERROR packet, whose code is in ErrorCode.</summary>
        public byte[] Get(int port, string name)
        {
            var file = new MemoryStream();
            byte[] packet = Request(1, name);
            var to = new IPEndPoint(IPAddress.Loopback, port);
            for (int block = 1; ; block++)
            {
                byte[] got = Exchange(packet, to, 3, block);
                if (got == null) return null;
                file.Write(got, 4, got.Length - 4);
                BlockSizes.Add(got.Length - 4);
                packet = Packet(4, block, got, 0, 0);
                to = Peer;
                if (block == 1 && OnPeer != null) OnPeer(Peer);
                if (got.Length - 4 < 512) { Send(packet, to); return file.ToArray(); }
            }
        }

        /// <summary>Uploads a file; false after an ERROR packet, whose code is in ErrorCode.</summary>
        public bool Put(int port, string name, byte[] data)
        {
            if (Exchange(Request(2, name), new IPEndPoint(IPAddress.Loopback, port), 4, 0) == null) return false;
            if (OnPeer != null) OnPeer(Peer);
            for (int block = 1; ; block++)
            {
                int offset = (block - 1) * 512, count = Math.Min(512, data.Length - offset);
                if (Exchange(Packet(3, block, data, offset, count), Peer, 4, block) == null) return false;
                if (count < 512) return true;
            }
        }

        public void Dispose() { Udp.Close(); }
    }
}
