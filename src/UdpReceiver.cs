/*
 * Listens for UDP datagrams on a background thread, decodes each one as UTF-8, and keeps the
 * latest non-empty text; Update then forwards it on the main thread through Unity's SendMessage to
 * a HandleMessage method on this GameObject. Only one message is held, so a datagram arriving
 * before the next frame replaces the previous one, which is then never handled.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using UnityEngine;

public class UdpReceiver : MonoBehaviour
{
    private Thread _udpReceiverThread;
    private UdpClient _udpClient;
    /// <summary>
    /// Set by the receiver thread and cleared by Update once the message is forwarded.
    /// </summary>
    private bool _needHanldeMessage;
    private bool _isRunning;
    private string _lastMessage = string.Empty;

    private void Update()
    {
        if (_needHanldeMessage)
        {
            SendMessage("HandleMessage", _lastMessage);
            _needHanldeMessage = false;
        }
    }

    public void Init()
    {
        _isRunning = true;
        _udpReceiverThread = new Thread(ReceiveData) { IsBackground = true };
        _udpReceiverThread.Start();

        PrintOut("Init udp receiver");
    }

    private void ReceiveData()
    {
        _udpClient = new UdpClient(NetworkUtility.UDPPort);
        while (_isRunning)
        {
            try
            {
                IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // Blocks until a datagram arrives from any sender; closing the client or aborting
                // the thread ends the wait.
                byte[] data = _udpClient.Receive(ref remoteIPEndPoint);
                string text = Encoding.UTF8.GetString(data);
                
                if (!string.IsNullOrEmpty(text))
                {
                    _lastMessage = text;
                    _needHanldeMessage = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are printed and the loop keeps receiving while _isRunning stays true.
                print(ex);
            }
        }
    }

    public void Stop()
    {
        _isRunning = false;
        if (_udpReceiverThread != null)
        {
            // Abort ends the thread even while it is blocked in Receive.
            _udpReceiverThread.Abort();
        }

        if (_udpClient != null)
        {
            _udpClient.Close();
            _udpClient = null;
        }
    }

    void OnDisable()
    {
        // Disabling the component stops listening.
        Stop();
    }

    private void PrintOut(string message)
    {
        // Prefixes "Message: " and wraps at 60 characters on this GameObject's TextMesh.
        GetComponent<TextMesh>().text = Utility.SplitLineToFitWidth(string.Format("Message: {0}", message), 60);
        print(message);
    }
}
