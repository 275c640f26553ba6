/*
 * Sends a one-off UDP broadcast of the scan message and switches the UdpReceiver on the same
 * object on or off. _isListening keeps StartListen from initialising the receiver twice in a row.
 */
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class UdpSender : MonoBehaviour
{
    public string BroadcastAddress = "255.255.255.255";

    private bool _isListening;

    public void Init(MultiplayerController controller)
    {
        StartListen();
    }

    public void StartListen()
    {
        if (_isListening)
        {
            return;
        }
        GetComponent<UdpReceiver>().Init();
        _isListening = true;
    }

    public void BeginSendScanMessage()
    {
        // Listening stops before sending and the flag is cleared, so a later StartListen
        // initialises the receiver again.
        GetComponent<UdpReceiver>().Stop();
        _isListening = false;

        var data = Encoding.UTF8.GetBytes(MessageBuilder.BuildScanMessage().ToString());
        // A fresh client is made for each send and disposed at once; EnableBroadcast is needed to
        // send to a broadcast address.
        using (var client = new UdpClient { EnableBroadcast = true })
        {
            client.Send(data, data.Length, BroadcastAddress, NetworkUtility.UDPPort);
        }
    }
}
