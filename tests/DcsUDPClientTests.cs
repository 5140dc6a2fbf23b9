using AaoDcsBridge.DcsDefs;
using AaoDcsBridge.Network;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace AaoDcsBridge.Tests
{
    /// <summary>
    /// Plays DCS-BIOS's part on this machine. Run through tests/run.sh, whose private network
    /// namespace keeps the multicast feed on loopback.
    /// </summary>
    public class DcsUDPClientTests
    {
        [Fact]
        public void ExportPacketsLandInTheStateAndCommandsGoOutAsLines()
        {
            int receivePort;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                receivePort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient dcsBios = new UdpClient())
            {
                Definitions.Instance.DcsReceiveIp = "239.255.50.10";
                Definitions.Instance.DcsReceivePort = receivePort;
                Definitions.Instance.DcsSendIp = "127.0.0.1";
                Definitions.Instance.DcsSendPort = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                Array.Clear(SimVarCache.DcsState, 0x3000, 0x20);
                DcsUDPClient client = new DcsUDPClient();
                client.ConnectToServer();
                IPEndPoint group = new IPEndPoint(IPAddress.Parse("239.255.50.10"), receivePort);

                // Sync bytes, a record of two bytes at 0x3000, then one that claims ten bytes but
                // holds two. A second packet shows that the first was parsed to its end.
                byte[] packet = { 0x55, 0x55, 0x55, 0x55, 0x00, 0x30, 0x02, 0x00, 0x12, 0x03, 0x10, 0x30, 0x0A, 0x00, 0xAA, 0xBB };
                dcsBios.Send(packet, packet.Length, group);
                byte[] next = { 0x55, 0x55, 0x55, 0x55, 0x18, 0x30, 0x01, 0x00, 0x7F };
                dcsBios.Send(next, next.Length, group);
                for (int i = 0; i < 100 && SimVarCache.DcsState[0x3018] == 0; i++)
                {
                    Thread.Sleep(50);
                }

                Assert.Equal(new byte[] { 0x12, 0x03 }, new[] { SimVarCache.DcsState[0x3000], SimVarCache.DcsState[0x3001] });
                Assert.Equal(0x7F, SimVarCache.DcsState[0x3018]);
                Assert.Equal(0, SimVarCache.DcsState[0x3010]);

                client.SendData("NAME 1");
                listener.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                Assert.Equal("NAME 1\n", Encoding.ASCII.GetString(listener.Receive(ref from)));
                client.Close();
            }
        }
    }
}
