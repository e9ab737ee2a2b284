using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using OMS.Core;

namespace OBDALIO.Grpc.Utilities
{
    public static class NetworkUtils
    {
        /// <summary>
        /// The address this machine's services listen on: OmsSettings.LocalAddress.
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            return IPAddress.Parse(OmsSettings.LocalAddress);
        }

        /// <summary>
        /// A TCP port free at the moment of the call on the local address.
        /// </summary>
        public static int GetFreeTcpPort()
        {
            var listener = new TcpListener(GetLocalIPAddress(), 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The hardware address of the first working network interface other than loopback, as hex
        /// digits, e.g. "00155D0A1B2C"; empty when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Length > 0) ?? string.Empty;
        }
    }
}
