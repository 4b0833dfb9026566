// Part of DeviceStandIn: a stand-in for a DSP device (see Program.cs), not a device.
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    /// <summary>
    /// The over-the-air firmware side on port 3232 (ConnDSP.UpdateFirmwareOTA → updater.update
    /// (ip, 3232, 3232, "", image, FLASH)). Invitation-then-push, as an OTA bootloader does:
    ///  1. the PC sends a UDP text line to device port 3232: "&lt;command&gt; &lt;pcPort&gt; &lt;size&gt; &lt;md5hex&gt;\n"
    ///     (command 0 = flash, 100 = file system);
    ///  2. the device answers "OK" by UDP (no password is asked, the password argument is "");
    ///  3. the device opens TCP to the PC's address at pcPort and reads exactly size bytes; after
    ///     every chunk it writes the chunk's byte count as ASCII text;
    ///  4. when all bytes are in it compares the MD5 and writes "OK" (or "ERR md5"), then closes.
    /// </summary>
    public class OtaListener
    {
        public const int OtaPort = 3232;
        readonly DeviceState S;
        readonly Action<string> Log;
        UdpClient udp;
        readonly CancellationTokenSource cts = new CancellationTokenSource();

        public OtaListener(DeviceState s, Action<string> log) { S = s; Log = log; }

        public void Start()
        {
            udp = new UdpClient(AddressFamily.InterNetwork);
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Parse(S.IP), OtaPort));
            _ = Task.Run(Loop);
            Log("OTA invitations on " + S.IP + ":" + OtaPort);
        }

        public void Stop() { cts.Cancel(); udp?.Close(); }

        async Task Loop()
        {
            while (!cts.IsCancellationRequested)
            {
                UdpReceiveResult r;
                try { r = await udp.ReceiveAsync(cts.Token); }
                catch (Exception) { return; }
                string line = Encoding.ASCII.GetString(r.Buffer).Trim('\0', '\r', '\n', ' ');
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int cmd, port, size;
                if (f.Length < 4 || !int.TryParse(f[0], out cmd) || !int.TryParse(f[1], out port) || !int.TryParse(f[2], out size) || size < 0 || port <= 0 || port > 65535)
                {
                    Log("OTA: invitation not understood: \"" + line + "\"");
                    Reply("ERR", r.RemoteEndPoint);
                    continue;
                }
                if (!IPAddress.IsLoopback(r.RemoteEndPoint.Address)) { Reply("ERR", r.RemoteEndPoint); continue; }
                Reply("OK", r.RemoteEndPoint);
                string md5 = f[3].ToLowerInvariant();
                var back = new IPEndPoint(r.RemoteEndPoint.Address, port);
                _ = Task.Run(() => Receive(back, cmd, size, md5));
            }
        }

        void Reply(string s, IPEndPoint to)
        {
            byte[] b = Encoding.ASCII.GetBytes(s);
            try { udp.Send(b, b.Length, to); } catch (Exception e) { Log("OTA reply failed: " + e.Message); }
        }

        async Task Receive(IPEndPoint pc, int cmd, int size, string md5)
        {
            try
            {
                using var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(S.IP), 0));
                await tcp.ConnectAsync(pc.Address, pc.Port);
                var ns = tcp.GetStream();
                byte[] image = new byte[size];
                int got = 0;
                byte[] buf = new byte[1024];
                ns.ReadTimeout = 10000;
                while (got < size)
                {
                    int n = await ns.ReadAsync(buf, 0, Math.Min(buf.Length, size - got));
                    if (n <= 0) break;
                    Array.Copy(buf, 0, image, got, n);
                    got += n;
                    byte[] ack = Encoding.ASCII.GetBytes(n.ToString());
                    await ns.WriteAsync(ack, 0, ack.Length);
                }
                string sum = Convert.ToHexString(MD5.HashData(image)).ToLowerInvariant();
                bool ok = got == size && (md5 == "" || md5 == sum);
                byte[] fin = Encoding.ASCII.GetBytes(ok ? "OK" : "ERR md5");
                await ns.WriteAsync(fin, 0, fin.Length);
                await ns.FlushAsync();
                S.OtaBytes = got;
                if (ok) { S.OtaUpdates++; S.Connected = false; }
                Log("OTA " + (cmd == 0 ? "flash" : "command " + cmd) + ": " + got + "/" + size + " bytes, md5 " + (ok ? "matches" : "differs") + (ok ? "; rebooting" : ""));
            }
            catch (Exception e) { Log("OTA transfer failed: " + e.Message); }
        }
    }
}
