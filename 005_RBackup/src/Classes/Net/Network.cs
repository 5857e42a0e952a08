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
		/// Returns true when wininet reports a connection and the OFFLINE flag is not among the
		/// reported flags.
		/// </summary>
		public static bool CheckInternetConnection()
		{
			bool internetFlag = false;
			InternetConnectionState stateFlags = 0;
			int returnValue = InternetGetConnectedState(ref stateFlags, 0);

			if(returnValue != 0 && (stateFlags & InternetConnectionState.INTERNET_CONNECTION_OFFLINE) == 0)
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
		/// as an unknown host, is swallowed and gives false. The raw ICMP socket, which only an
		/// administrator may open, is closed again, and a refusal of it does not stop the lookup.
		/// </summary>
		public static bool FindServer(string serverName)
		{
			IPHostEntry hostEntry = new IPHostEntry();
			bool discovered = false;
			try
			{
				using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp))
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 500);
			}
			catch (SocketException) { }
				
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
