using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SyvoRio.lib
{
    /// <summary>
    /// Over-the-air firmware sender for devices that take the ESP32 OTA exchange: an invitation
    /// "command hostPort size md5" goes by UDP to the device port; the device answers OK (or AUTH
    /// nonce, answered with the password digest), connects back by TCP to hostPort on this PC and
    /// receives the image in 1024-byte blocks, and ends with OK.
    /// </summary>
    public class updater
    {
        public delegate void StatusData(string Detail, byte StatePass, double complete);
        /// <summary>
        /// Progress text, the Status value as a byte and the percentage sent so far.
        /// </summary>
        public static event StatusData evnStatusData;

        public enum Status : byte
        {
            START = 0,
            SENDING,
            SUCCESS,
            FORMAT_ERROR,
            ERROR,
        }

        /// <summary>
        /// Invitation command numbers: FLASH writes the program, SPIFFS the file system.
        /// </summary>
        public enum FLASH_Options : int
        {
            FLASH = 0,
            SPIFFS = 100,
        }

        private const int AUTH = 200;
        private const int BlockSize = 1024;
        private const int TimeoutMs = 10000;

        /// <summary>
        /// Sends data to ip:devicePort. Returns true when the device confirmed the whole image.
        /// </summary>
        public bool update(string ip, int devicePort, int hostPort, string password, byte[] data, FLASH_Options option)
        {
            if (data == null || data.Length == 0)
            {
                Report("Firmware file is empty", Status.FORMAT_ERROR, 0);
                return false;
            }

            string fileMD5 = Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
            TcpListener listener = null;
            UdpClient udp = null;
            try
            {
                listener = new TcpListener(IPAddress.Any, hostPort);
                listener.Start();

                udp = new UdpClient();
                udp.Client.ReceiveTimeout = TimeoutMs;
                IPEndPoint devEP = new IPEndPoint(IPAddress.Parse(ip), devicePort);

                Report("Sending invitation to " + ip, Status.START, 0);
                string invitation = string.Format("{0} {1} {2} {3}\n", (int)option, hostPort, data.Length, fileMD5);
                string reply = SendAndReceive(udp, devEP, invitation);
                if (reply.StartsWith("AUTH"))
                {
                    string nonce = reply.Substring(4).Trim();
                    string cnonce = MD5hex(option.ToString() + data.Length + fileMD5 + ip);
                    string result = MD5hex(MD5hex(password) + ":" + nonce + ":" + cnonce);
                    reply = SendAndReceive(udp, devEP, string.Format("{0} {1} {2}\n", AUTH, cnonce, result));
                }
                if (!reply.StartsWith("OK"))
                {
                    Report("Device refused the update: " + reply, Status.ERROR, 0);
                    return false;
                }

                Report("Waiting for device", Status.SENDING, 0);
                IAsyncResult acc = listener.BeginAcceptTcpClient(null, null);
                if (!acc.AsyncWaitHandle.WaitOne(TimeoutMs))
                {
                    Report("No response from device", Status.ERROR, 0);
                    return false;
                }

                using (TcpClient client = listener.EndAcceptTcpClient(acc))
                using (NetworkStream stream = client.GetStream())
                {
                    client.ReceiveTimeout = TimeoutMs;
                    client.SendTimeout = TimeoutMs;
                    byte[] rx = new byte[64];
                    int offset = 0;
                    while (offset < data.Length)
                    {
                        int len = Math.Min(BlockSize, data.Length - offset);
                        stream.Write(data, offset, len);
                        offset += len;
                        // The device answers every block with the number of bytes it took.
                        stream.Read(rx, 0, rx.Length);
                        Report("Uploading", Status.SENDING, offset * 100.0 / data.Length);
                    }

                    // The device ends with OK once the image is written and checked.
                    StringBuilder end = new StringBuilder();
                    DateTime until = DateTime.Now.AddMilliseconds(TimeoutMs);
                    while (DateTime.Now < until && !end.ToString().Contains("OK"))
                    {
                        int n = stream.Read(rx, 0, rx.Length);
                        if (n <= 0) break;
                        end.Append(Encoding.ASCII.GetString(rx, 0, n));
                    }
                    if (!end.ToString().Contains("OK"))
                    {
                        Report("Device did not confirm the update", Status.ERROR, 100);
                        return false;
                    }
                }

                Report("Update complete", Status.SUCCESS, 100);
                return true;
            }
            catch (Exception ex)
            {
                Report(ex.Message, Status.ERROR, 0);
                return false;
            }
            finally
            {
                udp?.Close();
                listener?.Stop();
            }
        }

        private static string SendAndReceive(UdpClient udp, IPEndPoint devEP, string msg)
        {
            byte[] buf = Encoding.ASCII.GetBytes(msg);
            udp.Send(buf, buf.Length, devEP);
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] res = udp.Receive(ref from);
            return Encoding.ASCII.GetString(res).Trim();
        }

        private static string MD5hex(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
        }

        private static void Report(string detail, Status stat, double complete)
        {
            evnStatusData?.Invoke(detail, (byte)stat, complete);
        }
    }
}
