using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SimpleJSON;

/// <summary>
/// The other player's end of the game's TCP connection, speaking MessageBuilder's messages with their PacketIDs.
/// </summary>
public sealed class Peer : IDisposable
{
    private readonly TcpClient _client;
    private readonly StreamWriter _writer;
    private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
    private int _packetID;

    public Peer(TcpClient client)
    {
        _client = client;
        _writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(client.GetStream());
        new Thread(() =>
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    _lines.Add(line);
                }
            }
            catch (IOException)
            {
            }
            _lines.CompleteAdding();
        }) { IsBackground = true }.Start();
    }

    public bool Closed
    {
        get { return _lines.IsCompleted; }
    }

    // Ends this side's sending, as a peer whose game has closed, and goes on reading until the game closes too.
    public void Hangup()
    {
        _client.Client.Shutdown(SocketShutdown.Send);
    }

    public void Send(JSONClass message)
    {
        message["PacketID"].AsInt = ++_packetID;
        _writer.WriteLine(message.ToString());
    }

    // Steps the game until a message of that type arrives, passing over the others; null when none does.
    public JSONNode Receive(Session session, ProtocolCommand type)
    {
        JSONNode found = null;
        session.WaitFor(() =>
        {
            string line;
            while (found == null && _lines.TryTake(out line))
            {
                var message = JSON.Parse(line);
                found = message["Type"].AsInt == (int)type ? message : null;
            }
            return found != null || _lines.IsCompleted;
        });
        return found;
    }

    public void Dispose()
    {
        _client.Close();
    }
}
