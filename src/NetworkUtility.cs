using System.Net.Sockets;
using UnityEngine;

public class NetworkUtility
{
    public const int UDPPort = 22985;
    public const int TCPPort = 22085;

    public static string GetIPAddress()
    {
        return string.Empty;
    }
}
