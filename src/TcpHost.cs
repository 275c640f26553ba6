/*
 * Runs the host side of a line-based TCP link for MultiplayerController. Init starts a listener
 * and a background thread; that thread accepts a socket while none is held, then reads
 * newline-terminated lines into a locked queue. Update on Unity's main thread hands one queued
 * line per frame to the controller, sends a ping when nothing has gone out for the ping interval,
 * and reports a lost connection once the receive deadline passes. SendString stamps each outgoing
 * JSON message with PacketID, HandleAckMessage advances it and triggers a resync on mismatch, and
 * Stop tears everything down, both at quit and from the reader thread after an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using SimpleJSON;

using UnityEngine;

public class TcpHost : MonoBehaviour
{
    private MultiplayerController _multiplayerController;
    private Thread _thread;

    private TcpListener _listener;
    private Socket _socket;
    private NetworkStream _networkStream;
    private StreamReader _reader;
    private StreamWriter _writer;

    /// <summary>
    /// ID last passed to IsNextReceivePacketID; Init resets it to 0, so the first expected ID is 1.
    /// </summary>
    private int _lastPacketID;
    /// <summary>
    /// Time.time deadline for the next received line; Init sets float.MaxValue so no timeout fires
    /// before a client is accepted.
    /// </summary>
    private float _nextTimeoutCheck;
    /// <summary>
    /// Time.time after which Update sends a ping; every successful SendString pushes it forward.
    /// </summary>
    private float _nextSendPingMessage;

    private int _retryCount;

    /// <summary>
    /// Filled by the reader thread and drained by Update, so enqueue and dequeue run under a lock
    /// on the queue itself.
    /// </summary>
    private readonly Queue<string> _responseMesssage = new Queue<string>();
    private readonly Queue<JSONClass> _sentMessage = new Queue<JSONClass>();

    #region Interface

    public int PacketID = 1;
    private bool _canSendMessage = true;

    /// <summary>
    /// Setting true also drops the oldest _sentMessage entry, if any; setting false only records
    /// the flag.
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
        // Only one line is handled per frame, so a burst of lines is spread over several frames.
        if (_responseMesssage.Count > 0)
        {
            string resultResponse;
            lock (_responseMesssage)
            {
                resultResponse = _responseMesssage.Dequeue();
            }

            PrintOut("TCP host: " + resultResponse);

            _multiplayerController.HandleMessage(resultResponse);

            // Any received line counts as a sign of life and moves the timeout deadline forward.
            _nextTimeoutCheck = Time.time + MultiplayerController.TimeOutCheckInterval;
        }

        // _writer exists only after a client is accepted, so no ping goes out before then;
        // SendString then resets the ping deadline so it is not resent every frame.
        if (IsRunning && _writer != null && Time.time > _nextSendPingMessage)
        {
            SendString(MessageBuilder.BuildPingMessage());
            print("send ping message prevent disconnecting");
        }

        // Nothing here moves the deadline, so this repeats every frame until a line arrives or
        // IsRunning turns false.
        if (IsRunning && Time.time > _nextTimeoutCheck)
        {
            _multiplayerController.LostConnection("Server");
        }
    }

    /// <summary>
    /// Records packetID whether or not it is in sequence. Example: last 3, then 5 returns false and
    /// stores 5, so a following 6 returns true.
    /// </summary>
    public bool IsNextReceivePacketID(int packetID)
    {
        bool result = packetID == _lastPacketID + 1;
        _lastPacketID = packetID;
        return result;
    }

    /// <summary>
    /// The controller is stored only on the first call; a call while running returns before
    /// touching the listener or counters.
    /// </summary>
    public void Init(string ipAddress, MultiplayerController controller)
    {
        if (_multiplayerController == null)
        {
            _multiplayerController = controller;
        }

        if (IsRunning)
        {
            return;
        }

        // A malformed address throws here, leaving IsRunning false.
        IPAddress ipAddr = IPAddress.Parse(ipAddress);
        _listener = new TcpListener(ipAddr, NetworkUtility.TCPPort) { ExclusiveAddressUse = false };
        _listener.Start();

        CanSendMessage = true;

        PacketID = 1;
        _lastPacketID = 0;

        _nextTimeoutCheck = float.MaxValue;

        // Must be true before the thread starts, or DoWork's loop exits at once.
        IsRunning = true;
        _responseMesssage.Clear();
        _sentMessage.Clear();
        // Background thread, so it does not keep the process alive at exit.
        _thread = new Thread(DoWork) { IsBackground = true };
        _thread.Start();

        PrintOut("Init tcp host at: " + ipAddress);
    }

    private void DoWork()
    {
        try
        {
            while (IsRunning)
            {
                // AcceptSocket blocks until a client connects; stopping the listener makes it
                // throw, which ends the loop through the catch.
                if (_socket == null)
                {
                    // Client accepted
                    _socket = _listener.AcceptSocket();
                    _networkStream = new NetworkStream(_socket);
                    _reader = new StreamReader(_networkStream);
                    // AutoFlush sends each WriteLine at once without an explicit Flush.
                    _writer = new StreamWriter(_networkStream) { AutoFlush = true };

                    // Time.time is read on the main thread, so both deadlines are set through
                    // Loom's main-thread queue.
                    Loom.QueueOnMainThread(() =>
                    {
                        _nextTimeoutCheck = MultiplayerController.TimeOutCheckInterval + Time.time;
                        GetNextTimeSendPingMessage();
                    });
                }

                if (_reader != null)
                {
                    // Blocks until a full line arrives; null means the peer closed the stream,
                    // turned into an exception so the catch reports the loss.
                    string data = _reader.ReadLine();
                    if (data == null)
                    {
                        throw new EndOfStreamException();
                    }

                    // Empty lines are dropped and do not reset the timeout.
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
            Debug.Log("Tcp host read error:" + ex.Message);
            // If Stop already cleared IsRunning, the error came from shutting down and no loss is
            // reported.
            if (IsRunning)
            {
                Loom.QueueOnMainThread(() =>
                {
                    _multiplayerController.LostConnection("Server");
                });
            }
        }
        finally
        {
            // Runs on the reader thread itself, which is why Stop skips joining and aborting the
            // current thread.
            Stop();
        }
    }

    /// <summary>
    /// Does nothing before a client is accepted or after Stop. The current PacketID is written into
    /// the message and raised only after the write succeeds: with PacketID 4 the line carries 4 and
    /// PacketID becomes 5.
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
                print("TCP host send: " + message.ToString());

                GetNextTimeSendPingMessage();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Tcp host write error:" + ex.Message);
            if (IsRunning)
            {
                Loom.QueueOnMainThread(() =>
                {
                    _multiplayerController.LostConnection("Server");
                });
            }
        }
    }

    /// <summary>
    /// Writes nothing; it only sets CanSendMessage, which drops the oldest _sentMessage entry.
    /// </summary>
    public void Resend()
    {
        print("Tcp host resend");
        CanSendMessage = true;
    }

    private void GetNextTimeSendPingMessage()
    {
        _nextSendPingMessage = Time.time + MultiplayerController.PingMesssageInterval;
    }

    private void OnApplicationQuit()
    {
        Stop();
    }

    public void Stop()
    {
        if (!IsRunning)
        {
            return;
        }

        IsRunning = false;

        if (_listener != null)
        {
            _listener.Stop();
        }

        // Stop may run on the reader thread, where joining would wait on itself; elsewhere it
        // waits at most 500 ms.
        if (_thread != Thread.CurrentThread)
        {
            _thread.Join(500);
        }

        // Close errors are swallowed so the socket close and field resets below still run.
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

            if (_networkStream != null)
            {
                _networkStream.Close();
            }
        }
        catch (Exception)
        {
        }

        if (_socket != null)
        {
            _socket.Close();
        }

        _reader = null;
        _writer = null;
        _networkStream = null;
        _socket = null;

        // A reader still blocked after the join is aborted.
        if (_thread != null && _thread.IsAlive && _thread != Thread.CurrentThread)
        {
            _thread.Abort();
        }

        _thread = null;
        _listener = null;
    }

    /// <summary>
    /// Resets _retryCount and increments PacketID in both branches. If the acknowledged ID differs
    /// from PacketID, both queues are cleared and the controller sends a synchronize message.
    /// Example: PacketID 5 and ack 5 just moves to 6; ack 3 also moves to 6 but triggers the
    /// resync.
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
                _sentMessage.Clear();
                // Locked because the reader thread may be enqueuing at the same time.
                lock (_responseMesssage)
                {
                    _responseMesssage.Clear();
                }

                _multiplayerController.SendSynchronizeMessage();
            }
        }
        else
        {
            CanSendMessage = true;
            PacketID++;
        }
    }

    private void PrintOut(string message)
    {
        // Needs a TextMesh on this GameObject; the text is wrapped at 60 characters per line.
        GetComponent<TextMesh>().text = Utility.SplitLineToFitWidth(message, 60);
        print(message);
    }

    #endregion
}
