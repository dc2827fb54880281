// Stand-in for UnityOSC's OSCClient (UnityOSC is not part of this build): sends OSC packets over UDP to one address and port.
using System.Net;
using System.Net.Sockets;

namespace UnityOSC {
    public class OSCClient {
        private readonly UdpClient _udp = new UdpClient();
        private readonly IPEndPoint _target;

        public OSCClient(IPAddress address, int port) {
            _target = new IPEndPoint(address, port);
        }

        public void Send(OSCPacket packet) {
            var bytes = packet.Pack();
            _udp.Send(bytes, bytes.Length, _target);
        }

        public void Close() {
            _udp.Close();
        }
    }
}
