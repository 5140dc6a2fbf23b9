using AaoDcsBridge.DcsDefs;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AaoDcsBridge.Network
{
	/// <summary>
	/// UDP Client for DCS-BIOS that receives exported cockpit data over multicast
	/// and sends input commands as text lines.
	/// </summary>
	public class DcsUDPClient
	{
		private readonly Definitions profile = Definitions.Instance;

		private UdpClient sendClient;
		private UdpClient rcvClient;
		private bool StopListening = false;

		/// <summary>
		/// Closes the current connection
		/// </summary>
		public void Close()
		{
			// Set before closing the sockets so the next receive callback returns at once. It then
			// does not re-arm, which ends the receive loop.
			StopListening = true;

			try
			{
				sendClient.Close();
			}
			catch { }
			try
			{
				rcvClient.Close();
			}
			catch { }
		}

		/// <summary>
		/// Connects to the data Server
		/// </summary>
		public void ConnectToServer()
		{
			// Address reuse must be set before Bind so that other listeners can share the same
			// port. The multicast group can only be joined after the socket is bound.
			rcvClient = new UdpClient();
			rcvClient.ExclusiveAddressUse = false;
			IPEndPoint localEp = new IPEndPoint(IPAddress.Any, profile.DcsReceivePort);
			rcvClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			rcvClient.ExclusiveAddressUse = false;
			rcvClient.Client.Bind(localEp);

			IPAddress iPAddress = IPAddress.Parse(profile.DcsReceiveIp);
			rcvClient.JoinMulticastGroup(iPAddress);

			UdpState s = new UdpState();
			s.e = localEp;
			s.u = rcvClient;
			rcvClient.BeginReceive(new AsyncCallback(ReceiveData), s);

			// The sender exists only after this call. SendData before it fails inside its catch
			// and sends nothing.
			sendClient = new UdpClient(profile.DcsSendIp, profile.DcsSendPort);
		}

		private void ReceiveData(IAsyncResult ar)
		{
			if (StopListening)
				return;

			try
			{
				UdpClient c = ((UdpState)ar.AsyncState).u;
				IPEndPoint e = ((UdpState)ar.AsyncState).e;
				try
				{
					Byte[] data = c.EndReceive(ar, ref e);
					int k = 0;
					// An optional four-byte 0x55 header is skipped. Records follow: a 2-byte
					// address, a 2-byte length, then that many bytes.
					if (data.Length >= 4 && data[0] == 0x55 && data[1] == 0x55 && data[2] == 0x55 && data[3] == 0x55)
					{
						k = 4;
					}

					// Example: 10 00 02 00 AA BB writes AA and BB to DcsState[16] and [17]
					// (BitConverter uses machine byte order). A record that overruns the packet or
					// the state buffer stops parsing.
					for (int j = k; j + 4 <= data.Length; )
					{
						UInt16 adr = BitConverter.ToUInt16(data, j);
						UInt16 dataLen = BitConverter.ToUInt16(data, j + 2);
						if (j + 4 + dataLen > data.Length || adr + dataLen > SimVarCache.DcsState.Length)
						{
							break;
						}
						for (UInt16 i = 0; i < dataLen; i++)
						{
							SimVarCache.DcsState[i + adr] = data[j + 4 + i];
						}
						j = j + 4 + dataLen;
					}

					// Re-arms only after a packet was read. Any exception above skips this, and
					// nothing more is received.
					c.BeginReceive(new AsyncCallback(ReceiveData), ar.AsyncState);
				}
				catch
				{

				}
			}
			catch { }
		}

		private UInt16 GetLittleEndianFromByteArray(byte[] data, int startIndex)
		{
			return Convert.ToUInt16((data[startIndex + 1] << 8) |
									data[startIndex + 0]);
		}

		/// <summary>
		/// Sends a data string to the server
		/// </summary>
		/// <param name="data">The string to send</param>
		public void SendData(string data)
		{
			// Each command is one ASCII line ending in '\n'. Characters outside ASCII become '?'.
			Byte[] sendBytes = Encoding.ASCII.GetBytes(data + '\n');
			try
			{
				sendClient.SendAsync(sendBytes, sendBytes.Length);
			}
			catch { }
		}

	}
}
