using System;
using System.Net;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// A stand-in for one DSP device, for running the library and the program on this machine.
    /// It is not a device: it keeps the device's settings in memory and answers the library's
    /// requests on a loopback address, and processes no audio. It answers a search request after
    /// about 2 s, once the program's search progress bar has finished (the program drops search
    /// answers while the bar steps).
    ///
    /// Usage: DeviceStandIn [address] [--model N] [--name TEXT] [--serial TEXT]
    ///                      [--inputs N] [--outputs N] [--presets N] [--new-levels] [--no-push-levels]
    /// address defaults to 127.0.0.2 and must be in 127.0.0.0/8.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("DeviceStandIn: a stand-in for a DSP device, not a device.");
            Console.WriteLine("It answers the SyvoRio.lib protocol on a loopback address only; settings are kept in memory, no audio is processed.");

            string ip = "127.0.0.2", name = null, serial = null;
            byte model = 1;
            int inputs = 4, outputs = 4, presets = 7;
            bool newLevels = false, push = true;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next() { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; }
                try
                {
                    switch (a)
                    {
                        case "--model": model = byte.Parse(Next()); break;
                        case "--name": name = Next(); break;
                        case "--serial": serial = Next(); break;
                        case "--inputs": inputs = int.Parse(Next()); break;
                        case "--outputs": outputs = int.Parse(Next()); break;
                        case "--presets": presets = int.Parse(Next()); break;
                        case "--new-levels": newLevels = true; break;
                        case "--no-push-levels": push = false; break;
                        case "-h": case "--help": Usage(); return 0;
                        default:
                            if (a.StartsWith("-")) throw new ArgumentException("unknown option " + a);
                            ip = a; break;
                    }
                }
                catch (Exception e) { Console.Error.WriteLine(e.Message); Usage(); return 2; }
            }
            IPAddress addr;
            if (!IPAddress.TryParse(ip, out addr) || !IPAddress.IsLoopback(addr) || addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                Console.Error.WriteLine("address must be an IPv4 loopback address (127.0.0.0/8): " + ip);
                return 2;
            }
            if (inputs < 1 || inputs > 32 || outputs < 1 || outputs > 32 || presets < 1 || presets > 255)
            {
                Console.Error.WriteLine("inputs/outputs 1..32, presets 1..255");
                return 2;
            }

            var state = new DeviceState(ip, model, name, serial, inputs, outputs, presets) { UseNewLevel = newLevels };
            var dev = new UdpDevice(state) { PushLevels = push };
            var ota = new OtaListener(state, Console.WriteLine);
            dev.Start();
            ota.Start();
            Console.WriteLine("model " + model + ", \"" + state.Name + "\", serial " + state.Serial + ", MAC " + BitConverter.ToString(state.MAC).Replace('-', ':')
                + ", " + inputs + " in / " + outputs + " out, " + presets + " presets. Ctrl+C to stop.");

            var done = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            dev.Stop();
            ota.Stop();
            return 0;
        }

        static void Usage()
        {
            Console.WriteLine("usage: DeviceStandIn [127.x.y.z] [--model N] [--name TEXT] [--serial TEXT] [--inputs N] [--outputs N] [--presets N] [--new-levels] [--no-push-levels]");
        }
    }
}
