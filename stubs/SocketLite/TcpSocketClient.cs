// Stand-in for SocketLite (SocketLite.Services): TcpSocketClient handing on to System.Net.Sockets.TcpClient.
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SocketLite.Services
{
    public class TcpSocketClient
    {
        private TcpClient client = new TcpClient();
        private NetworkStream stream;

        public bool IsConnected => client != null && client.Connected;

        // The app reads it "as NetworkStream": it is the socket's own stream.
        public Stream ReadStream => stream;

        public Stream WriteStream => stream;

        public async Task ConnectAsync(string address, string port, bool secure)
        {
            await client.ConnectAsync(address, int.Parse(port));
            stream = client.GetStream();
        }

        public void Disconnect()
        {
            stream?.Dispose();
            client.Close();
            stream = null;
        }
    }
}
