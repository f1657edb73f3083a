/*
 * Reports the device's first IPv4 address and the MAC address of its first active network
 * interface, using the standard System.Net APIs.
 */
using System.Linq;

namespace com.jallarel.dotnet.stockrf.webservices {
    public class UniqueId {
            public static string GetIPAdress() {
            var host = System.Net.Dns.GetHostName();

            var hostAddresses = System.Net.Dns.GetHostAddresses(host);

            // First throws InvalidOperationException when the host has no IPv4 address.
            return hostAddresses
                .Where(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .First()
                .ToString();
        }

        public static string GetMacAdress() {
            var allNetworkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            // First throws when no interface is up; PhysicalAddress.ToString renders the MAC as
            // hex digits without separators.
            return allNetworkInterfaces
                .Where(nic => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                .First()
                .GetPhysicalAddress()
                .ToString();
        }
    }
}
