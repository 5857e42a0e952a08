using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

namespace RBackup.Classes.Net
{
	public class Network
	{
		/// <summary>
		/// Flag values as reported by wininet; several can be set at once, so a state is a bitwise
		/// combination rather than a single value.
		/// </summary>
		[Flags()]
		private enum InternetConnectionState  
		{
			INTERNET_CONNECTION_MODEM			= 0x01,
			INTERNET_CONNECTION_LAN				= 0x02,
			INTERNET_CONNECTION_PROXY			= 0x04,
			INTERNET_CONNECTION_MODEM_BUSY		= 0x08,
			INTERNET_CONNECTION_OFFLINE			= 0x20,
			INTERNET_CONNECTION_CONFIGURED		= 0x40,
			INTERNET_RAS_INSTALLED				= 0x10
		}

		
		[DllImport("wininet.dll" )]
		private extern static int InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);


		/// <summary>
		/// Returns true unless the reported flags equal exactly INTERNET_CONNECTION_OFFLINE. A
		/// combined state such as 0x22 (LAN with OFFLINE) still gives true, and so does 0 when no
		/// flag is set.
		/// </summary>
		public static bool CheckInternetConnection()
		{
			bool internetFlag = false;
			InternetConnectionState stateFlags = 0;
			int returnValue = InternetGetConnectedState(ref stateFlags, 0);

			if(stateFlags != InternetConnectionState.INTERNET_CONNECTION_OFFLINE)
			{
				internetFlag = true;
			}
			
			return internetFlag;
		}
	}



	////////////////////////////////////////////////////////////////////////////////////////////////
	// Start of Class ServerDiscovery
	////////////////////////////////////////////////////////////////////////////////////////////////

	public class ServerDiscovery
	{
		/// <summary>
		/// Returns true only when the name resolves through DNS. Any exception during lookup, such
		/// as an unknown host, is swallowed and gives false.
		/// </summary>
		public static bool FindServer(string serverName)
		{
			IPHostEntry hostEntry = new IPHostEntry();
			bool discovered = false;
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 500);
				
			try
			{
				hostEntry = Dns.GetHostByName(serverName);
				
				if(hostEntry != null)
				{
					discovered = true;
				}
			}
			catch
			{
				discovered = false;
			}
			return discovered;
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////
	// End of Class ServerDiscovery
	////////////////////////////////////////////////////////////////////////////////////////////////

}
