// Stand-in for rekordbox: launches Lyric speaker (the Player, its OSC port as the first argument), writes the lyric
// file, sends /rb/start when the program says /ls/ready, then /rb/current-time from its own clock and /rb/heartbeat
// every second, and /rb/stop at the end of the track. It prints what it receives, and passes the lines typed on its
// standard input (key names) to the program.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using UnityOSC;

namespace LyricSpeaker.Rekordbox {
    public static class Program {
        const string USAGE = "options: [--type NAME] [--lyric FILE.json | --no-file] [--limited] [--duration MS] [--port PORT] [--listen PORT] [--no-launch]";

        public static int Main(string[] args) {
            string type = "shout", lyric = Path.Combine(AppContext.BaseDirectory, "sample.json");
            int port = 9001, listen = 9000, durationMs = -1;
            bool limited = false, launch = true;
            try {
                for (int i = 0; i < args.Length; i++) {
                    switch (args[i]) {
                        case "--type": type = args[++i]; break;
                        case "--lyric": lyric = args[++i]; break;
                        case "--no-file": lyric = null; break;
                        case "--limited": limited = true; break;
                        case "--duration": durationMs = int.Parse(args[++i]); break;
                        case "--port": port = int.Parse(args[++i]); break;
                        case "--listen": listen = int.Parse(args[++i]); break;
                        case "--no-launch": launch = false; break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            } catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(USAGE);
                return 2;
            }

            string lyricPath = "";
            if (lyric != null) {
                var json = File.ReadAllText(lyric);
                if (durationMs < 0) {
                    using (var doc = JsonDocument.Parse(json)) {
                        durationMs = doc.RootElement.GetProperty("result").GetProperty("duration").GetInt32();
                    }
                }
                lyricPath = Path.Combine(Path.GetTempPath(), "rekordbox-" + Path.GetFileNameWithoutExtension(lyric) + ".lyric");
                File.WriteAllBytes(lyricPath, LyricFile.Encrypt(json));
            }
            if (durationMs < 0) {
                durationMs = 30000;
            }

            var ready = new ManualResetEventSlim();
            var server = new OSCServer(listen);
            server.PacketReceivedEvent += (s, packet) => {
                Console.WriteLine("rekordbox < {0} {1}", packet.Address, string.Join(" ", packet.Data));
                if (packet.Address == "/ls/ready") {
                    ready.Set();
                }
            };
            var client = new OSCClient(IPAddress.Loopback, port);

            Process program = null;
            if (launch) {
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, UseShellExecute = false };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
                start.ArgumentList.Add(port.ToString());
                program = Process.Start(start);
                var keys = new Thread(() => {
                    string line;
                    while ((line = Console.ReadLine()) != null && !program.HasExited) {
                        program.StandardInput.WriteLine(line);
                        program.StandardInput.Flush();
                    }
                }) { IsBackground = true };
                keys.Start();
            }

            Console.WriteLine("rekordbox: waiting for /ls/ready on port {0}", listen);
            while (!ready.Wait(500)) {
                if (program != null && program.HasExited) {
                    Console.WriteLine("rekordbox: the program exited ({0})", program.ExitCode);
                    return 1;
                }
            }

            var startMessage = new OSCMessage("/rb/start", type);
            startMessage.Append(lyricPath);
            startMessage.Append(durationMs);
            startMessage.Append(limited ? 1 : 0);
            client.Send(startMessage);
            Console.WriteLine("rekordbox > /rb/start {0} {1} {2} {3}", type, lyricPath, durationMs, limited ? 1 : 0);

            var clock = Stopwatch.StartNew();
            long lastHeartbeat = -1000;
            while (clock.ElapsedMilliseconds < durationMs && (program == null || !program.HasExited)) {
                client.Send(new OSCMessage("/rb/current-time", (int)clock.ElapsedMilliseconds));
                if (clock.ElapsedMilliseconds - lastHeartbeat >= 1000) {
                    client.Send(new OSCMessage("/rb/heartbeat"));
                    lastHeartbeat = clock.ElapsedMilliseconds;
                }
                Thread.Sleep(100);
            }
            if (program == null || !program.HasExited) {
                client.Send(new OSCMessage("/rb/stop"));
                Console.WriteLine("rekordbox > /rb/stop; no more heartbeats: the program quits after its HeartbeatTimeout");
            }

            if (program != null) {
                program.WaitForExit();
                Console.WriteLine("rekordbox: the program exited ({0})", program.ExitCode);
            }
            server.Close();
            return 0;
        }
    }
}
