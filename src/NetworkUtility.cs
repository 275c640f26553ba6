/*
 * Shared port numbers, plus a lookup of this machine's IPv4 address for the network layer.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class NetworkUtility
{
    public const int UDPPort = 22985;
    public const int TCPPort = 22085;

    /// <summary>
    /// Resolves the local host name through DNS and returns the first IPv4 address, or an empty
    /// string if there is none.
    /// </summary>
    public static string GetIPAddress()
    {
        var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        return address == null ? string.Empty : address.ToString();
    }
}
