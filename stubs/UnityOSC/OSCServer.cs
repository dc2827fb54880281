// Stand-in for UnityOSC's OSCServer (UnityOSC is not part of this build): receives OSC messages over UDP on a background thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityOSC {
    public delegate void PacketReceivedEventHandler(OSCServer sender, OSCPacket packet);

    public class OSCServer {
        private readonly UdpClient _udp;
        private volatile bool _closed;

        // Raised on the receiving thread, once per message.
        public event PacketReceivedEventHandler PacketReceivedEvent;

        // Port 0 listens on a port the system picks: LocalPort tells which.
        public OSCServer(int port) {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            LocalPort = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
            new Thread(Receive) { IsBackground = true, Name = "OSCServer:" + LocalPort }.Start();
        }

        public int LocalPort { get; private set; }

        public void Close() {
            if (_closed) {
                return;
            }
            _closed = true;
            _udp.Close();
        }

        private void Receive() {
            while (!_closed) {
                byte[] bytes;
                var from = new IPEndPoint(IPAddress.Any, 0);
                try {
                    bytes = _udp.Receive(ref from);
                }
                catch (SocketException) {
                    if (_closed) {
                        return;
                    }
                    continue;
                }
                catch (ObjectDisposedException) {
                    return;
                }
                if (_closed) {
                    return;
                }

                OSCPacket packet;
                try {
                    packet = OSCPacket.Unpack(bytes);
                }
                catch (Exception e) {
                    Console.Error.WriteLine("OSCServer: dropped a packet from {0}: {1}", from, e.Message);
                    continue;
                }
                packet.From = from;
                try {
                    var handler = PacketReceivedEvent;
                    if (handler != null) {
                        handler(this, packet);
                    }
                }
                catch (Exception e) {
                    Console.Error.WriteLine("OSCServer: a PacketReceivedEvent handler failed: " + e);
                }
            }
        }
    }
}
