/*
 * Holds a UdpClient together with an IPEndPoint as one value.
 */
using System.Net;
using System.Net.Sockets;

namespace AaoDcsBridge.Network
{    
    public struct UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }
}
