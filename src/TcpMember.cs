/*
 * Connects to a host's TCP port as a client and exchanges newline-terminated JSON lines with it.
 * Init connects synchronously and starts a background thread that reads lines into a locked queue;
 * Update hands one line per frame to MultiplayerController, refreshes the receive deadline, pings
 * after the ping interval without sends, and reports a lost connection once the deadline passes.
 * SendString stamps each message with PacketID, and HandleAckMessage advances it and, on a
 * mismatch, clears the queues and sends a synchronize-info message itself. Stop joins or aborts
 * the reader and closes the client, both at quit and from the reader thread after an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using SimpleJSON;

using UnityEngine;

public class TcpMember : MonoBehaviour
{
    private MultiplayerController _multiplayerController;
    private Thread _thread;
    private TcpClient _client;
    private StreamReader _reader;
    private StreamWriter _writer;

    /// <summary>
    /// ID last passed to IsNextReceivePacketID; 0 after Init, so 1 is expected first.
    /// </summary>
    private int _lastPacketID;

    private int _retryCount;

    /// <summary>
    /// Time.time deadline for the next received line; set at Init because the connection is already
    /// open by then.
    /// </summary>
    private float _nextTimeoutCheck;

    private float _nextSendPingMessage;

    /// <summary>
    /// Filled by the reader thread and drained by Update, so enqueue and dequeue lock the queue
    /// itself.
    /// </summary>
    private readonly Queue<string> _responseMesssage = new Queue<string>();
    private readonly Queue<JSONClass> _sentMessage = new Queue<JSONClass>();

    #region Interface

    public int PacketID = 1;

    private bool _canSendMessage = true;

    /// <summary>
    /// Setting true also drops the oldest _sentMessage entry, if any.
    /// </summary>
    public bool CanSendMessage
    {
        get
        {
            return _canSendMessage;
        }

        set
        {
            _canSendMessage = value;
            if (_canSendMessage && _sentMessage.Any())
            {
                _sentMessage.Dequeue();
            }
        }
    }

    public bool IsRunning
    {
        get;
        set;
    }

    #endregion

    #region Monobehaviour methods

    private void Update()
    {
        if (_responseMesssage.Count > 0)
        {
            string resultResponse;
            lock (_responseMesssage)
            {
                resultResponse = _responseMesssage.Dequeue();
            }

            _multiplayerController.HandleMessage(resultResponse);

            PrintOut("TCP member message: " + resultResponse);

            _nextTimeoutCheck = Time.time + MultiplayerController.TimeOutCheckInterval;
        }

        // No _writer check is needed here: Init sets the writer before IsRunning, and SendString
        // checks it again.
        if (IsRunning && Time.time > _nextSendPingMessage)
        {
            SendString(MessageBuilder.BuildPingMessage());
            print("send ping message prevent disconnecting");
        }

        // Repeats every frame while the deadline is past, until a line arrives or IsRunning turns
        // false.
        if (IsRunning && Time.time > _nextTimeoutCheck)
        {
            _multiplayerController.LostConnection("Client");
        }
    }

    /// <summary>
    /// Stores packetID even when out of sequence: last 3, then 5 returns false, and a following 6
    /// returns true.
    /// </summary>
    public bool IsNextReceivePacketID(int packetID)
    {
        bool result = packetID == _lastPacketID + 1;
        _lastPacketID = packetID;
        return result;
    }

    /// <summary>
    /// Connect blocks the calling thread and throws on failure before IsRunning is set; a call
    /// while running returns without reconnecting.
    /// </summary>
    public void Init(string ipAd, MultiplayerController controller)
    {
        if (_multiplayerController == null)
        {
            _multiplayerController = controller;
        }
        if (IsRunning)
        {
            return;
        }

        _client = new TcpClient();
        _client.Connect(ipAd, NetworkUtility.TCPPort);
        // Reader and writer share the one network stream; AutoFlush sends each line at once.
        _reader = new StreamReader(_client.GetStream());
        _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };

        _nextSendPingMessage = Time.time + MultiplayerController.PingMesssageInterval;
        _nextTimeoutCheck = MultiplayerController.TimeOutCheckInterval + Time.time;
        IsRunning = true;
        PacketID = 1;
        _lastPacketID = 0;
        // Only the incoming queue is cleared here; _sentMessage keeps its entries across Init.
        _responseMesssage.Clear();

        _thread = new Thread(DoWork) { IsBackground = true };
        _thread.Start();

        print("Init tcp client");
    }

    private void OnApplicationQuit()
    {
        Stop();
    }

    private void DoWork()
    {
        try
        {
            while (IsRunning)
            {
                if (_reader != null)
                {
                    // Blocks until a full line arrives; null means the host closed the stream and
                    // is turned into an exception.
                    string data = _reader.ReadLine();
                    if (data == null)
                    {
                        throw new EndOfStreamException();
                    }

                    if (!string.IsNullOrEmpty(data))
                    {
                        lock (_responseMesssage)
                        {
                            _responseMesssage.Enqueue(data);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("TcpClient read error: " + ex.Message);
            // If Stop already cleared IsRunning, the error came from shutting down and no loss is
            // reported.
            if (IsRunning)
            {
                Loom.QueueOnMainThread(() =>
                {
                    _multiplayerController.LostConnection("Client");
                });
            }
        }
        finally
        {
            // Runs on the reader thread, so Stop skips joining and aborting it.
            Stop();
        }
    }

    /// <summary>
    /// With PacketID 4, the line carries 4 and PacketID becomes 5 only after the write succeeds; a
    /// write error reports a lost connection while running.
    /// </summary>
    public void SendString(JSONClass message)
    {
        try
        {
            if (IsRunning && _writer != null)
            {
                message[NetworkMessageJsonPropertyName.PacketID].AsInt = PacketID;
                _writer.WriteLine(message.ToString());
                PacketID++;
                print("TCP client send: " + message);

                _nextSendPingMessage = Time.time + MultiplayerController.PingMesssageInterval;
            }
        }
        catch (Exception ex)
        {
            Debug.Log("TcpClient write error: " + ex.Message);
            if (IsRunning)
            {
                Loom.QueueOnMainThread(() =>
                {
                    _multiplayerController.LostConnection("Client");
                });
            }
        }
    }

    /// <summary>
    /// Only sets CanSendMessage, dropping the oldest _sentMessage entry; nothing is written.
    /// </summary>
    public void Resend()
    {
        CanSendMessage = true;
    }

    public void Stop()
    {
        if (!IsRunning)
        {
            return;
        }

        IsRunning = false;

        // Skipped on the reader thread, which would wait on itself; elsewhere waits at most 500
        // ms.
        if (_thread != Thread.CurrentThread)
        {
            _thread.Join(500);
        }

        if (_thread != null && _thread.IsAlive && _thread != Thread.CurrentThread)
        {
            _thread.Abort();
        }

        // Close errors on the reader or writer are swallowed so _client.Close still runs.
        if (_client != null)
        {
            try
            {
                if (_reader != null)
                {
                    _reader.Close();
                }

                if (_writer != null)
                {
                    _writer.Close();
                }
            }
            catch (Exception)
            {
            }

            _client.Close();
        }

        _reader = null;
        _writer = null;
        _client = null;
        _thread = null;
    }

    /// <summary>
    /// Increments PacketID in both branches. On a mismatch the queues are cleared and a
    /// synchronize-info message is sent through SendString, which takes the new ID: PacketID 5, ack
    /// 2 gives 6, the sync message carries 6 and PacketID ends at 7.
    /// </summary>
    public void HandleAckMessage(JSONNode jsonObject)
    {
        int id = jsonObject[NetworkMessageJsonPropertyName.PacketID].AsInt;
        _retryCount = 0;
        if (id != PacketID)
        {
            CanSendMessage = true;

            PacketID++;

            if (_multiplayerController != null)
            {
                lock (_responseMesssage)
                {
                    _responseMesssage.Clear();
                }
                _sentMessage.Clear();

                SendString(MessageBuilder.BuildSynchronizeInfoMessage());
            }
        }
        else
        {
            CanSendMessage = true;
            PacketID++;
        }
    }

    /// <summary>
    /// Needs a TextMesh on this GameObject; text is wrapped at 60 characters.
    /// </summary>
    private void PrintOut(string message)
    {
        GetComponent<TextMesh>().text = Utility.SplitLineToFitWidth(message, 60);
        print(message);
    }

    #endregion
}
