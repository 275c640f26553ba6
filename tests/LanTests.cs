/*
 * Plays the other device's side itself, with raw UdpClient, TcpClient and TcpListener sockets on
 * the ports NetworkUtility names, carrying MessageBuilder messages. Host tests let the game invite
 * and accept a peer; client tests have the nested Host send a UDP invitation, accept the game's
 * TCP connection and deal it a board. Replies are read with Peer.Receive and screen changes are
 * waited for with WaitFor, whose result is asserted, so a message that never comes fails the test.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Mode = PlaySceneController.GameModeEnum;

// Runs in a network namespace with only loopback, as .ci/run does: hosting goes through NetworkUtility.GetIPAddress.
public class LanTests
{
    [Fact]
    public void HostInvitesSharesItsBoardAndPlaysTheOtherPlayersTouches()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            // The other player's device listens on the scan port, so this one's listener steps aside first.
            session.Step(0.2f);
            session.Find("Multiplayer").GetComponent<UdpReceiver>().Stop();
            using (var udp = new UdpClient(NetworkUtility.UDPPort))
            {
                // Receive throws after 5 s instead of hanging when no scan arrives.
                udp.Client.ReceiveTimeout = 5000;
                session.Click("HostButton");
                session.Click("HostButton");
                Assert.NotNull(session.Find("WaitingPopup(Clone)"));
                var sender = new IPEndPoint(IPAddress.Any, 0);
                var scan = JSON.Parse(Encoding.UTF8.GetString(udp.Receive(ref sender)));
                // The scan carries its command number and the host's own address, which a client
                // would connect to.
                Assert.Equal((int)ProtocolCommand.Scan, scan["Type"].AsInt);
                Assert.Equal(NetworkUtility.GetIPAddress(), (string)scan["IPAddress"]);
            }

            using (var peer = new Peer(new TcpClient(NetworkUtility.GetIPAddress(), NetworkUtility.TCPPort)))
            {
                // The peer asks for the game state; the ConnectResponse's Info.Map is the host's
                // map flattened to one array, compared element by element.
                peer.Send(MessageBuilder.BuildSynchronizeInfoMessage());
                var map = peer.Receive(session, ProtocolCommand.ConnectResponse)["Info"]["Map"];
                Assert.Equal(Utility.Convert2DTo1DArray(session.Map), Enumerable.Range(0, map.Count).Select(i => map[i].AsInt));
                session.Step();
                Assert.Null(session.Find("WaitingPopup(Clone)"));

                var pair = session.FindPair(true);
                // A touch from the other player marks the tile in grey on the host.
                peer.Send(MessageBuilder.BuildTouchMessage(pair[0].X, pair[0].Y, true));
                Assert.True(session.WaitFor(() => Session.Sprite(session.Block(pair[0])) == "Grey/normal"));
                peer.Send(MessageBuilder.BuildTouchMessage(pair[1].X, pair[1].Y, true));
                // The second touch makes the host report the match; index 1 of MatchedPokemon is
                // the tile touched second.
                var matched = peer.Receive(session, ProtocolCommand.DestroyMatchedPokemon)["MatchedPokemon"];
                Assert.Equal(new[] { pair[1].X, pair[1].Y }, new[] { matched[1]["Row"].AsInt, matched[1]["Col"].AsInt });
                session.Step(0.3f);
                Assert.All(pair, p => Assert.Equal(0, session.Map[p.X, p.Y]));

                // A pair that cannot connect still gets a DestroyMatchedPokemon answer, and
                // afterwards no part of either tile's background, Bottom and Right edges included,
                // stays grey.
                pair = session.FindPair(false);
                peer.Send(MessageBuilder.BuildTouchMessage(pair[0].X, pair[0].Y, true));
                Assert.True(session.WaitFor(() => Session.Sprite(session.Block(pair[0])) == "Grey/normal"));
                peer.Send(MessageBuilder.BuildTouchMessage(pair[1].X, pair[1].Y, true));
                Assert.NotNull(peer.Receive(session, ProtocolCommand.DestroyMatchedPokemon));
                var sprites = pair.Select(p => session.Block(p).transform.Find("Background"))
                    .SelectMany(b => new[] { b, b.Find("Bottom"), b.Find("Right") })
                    .Select(t => t.GetComponent<SpriteRenderer>().sprite.name);
                Assert.DoesNotContain(sprites, s => s.StartsWith("Grey"));

                // When the other player leaves, the host drops the board and returns to the start
                // layer with Continue.
                peer.Send(MessageBuilder.BuildLeaveGameMessage());
                Assert.True(session.WaitFor(() => session.Find("StartLayerWithContinue(Clone)") != null));
                Assert.Empty(session.Blocks());
            }
        }
    }

    [Fact]
    public void HostPausedReturnsToItsMenuAtOnceWhenTheOtherPlayerHangsUp()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Step(0.2f);
            session.Click("HostButton");
            using (var peer = new Peer(new TcpClient(NetworkUtility.GetIPAddress(), NetworkUtility.TCPPort)))
            {
                peer.Send(MessageBuilder.BuildSynchronizeInfoMessage());
                Assert.NotNull(peer.Receive(session, ProtocolCommand.ConnectResponse));
                session.Step();
                session.Click("PauseButton");
                // Leaving the using block closes the peer's socket; the paused host then goes back
                // to the plain start layer.
                Assert.NotNull(session.Find("PauseMultiplayer(Clone)"));
            }
            Assert.True(session.WaitFor(() => session.Find("StartLayer(Clone)") != null));
        }
    }

    [Fact]
    public void ClientJoinsFollowsTheHostAndIsKickedBySilence()
    {
        using (var session = Session.Play())
        using (var host = new Host())
        using (var peer = host.Join(session))
        {
            // Host.Join dealt 1 at both (1, 1) and (1, 16), so this listed pair is removed on the
            // client.
            peer.Send(MessageBuilder.BuildListTouchedPokemonMessage(1, 1, 1, 16, true));
            Assert.True(session.WaitFor(() => session.Map[1, 1] == 0 && session.Map[1, 16] == 0));

            peer.Send(MessageBuilder.BuildPauseMessage());
            Assert.True(session.WaitFor(() => session.Find("PauseMultiplayer(Clone)") != null));
            // The host's pause shows the multiplayer pause without a Continue button, and resume
            // removes it.
            Assert.Null(session.Find("ContinueButton"));
            peer.Send(MessageBuilder.BuildResumeMessage());
            Assert.True(session.WaitFor(() => session.Find("PauseMultiplayer(Clone)") == null));

            // The host ending the level shows the complete layer on the client, with no Next Level
            // button.
            peer.Send(MessageBuilder.BuildEndLevelMessage(1, 20, 100, true));
            Assert.True(session.WaitFor(() => session.Find("CompleteLayer(Clone)") != null));
            Assert.Null(session.Find("NextLevelButton"));

            // 5.5 s with no message from the host is long enough for the client to show it was
            // kicked.
            session.Step(5.5f);
            Assert.NotNull(session.Find("KickedPopup(Clone)"));
        }
    }

    [Fact]
    public void ClientIsKickedAtOnceAndHangsUpTooWhenTheHostHangsUp()
    {
        using (var session = Session.Play())
        using (var host = new Host())
        using (var peer = host.Join(session))
        {
            // The client notices the hang-up, shows the kicked popup and closes its own end, seen
            // as peer.Closed.
            peer.Hangup();
            Assert.True(session.WaitFor(() => session.Find("KickedPopup(Clone)") != null));
            Assert.True(session.WaitFor(() => peer.Closed));
        }
    }

    [Fact]
    public void AcceptingTheInviteOfAHostThatHasGoneLeavesASinglePlayerGame()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Match(session.FindPair(true));
            Invite(session);
            // No Host listens here, yet after accepting, Continue and Pause lead to the
            // single-player pause layer.
            session.Click("AcceptButton");
            session.Click("ContinueButton");
            session.Click("PauseButton");
            Assert.NotNull(session.Find("PauseLayer(Clone)"));
        }
    }

    // Sends the host's UDP invitation from this machine until the invite popup shows, and lets the last copy arrive.
    private static void Invite(Session session)
    {
        var scan = MessageBuilder.BuildScanMessage();
        // The address is set to loopback, where Host listens.
        scan["IPAddress"] = "127.0.0.1";
        var data = Encoding.UTF8.GetBytes(scan.ToString());
        using (var udp = new UdpClient())
        {
            Assert.True(session.WaitFor(() =>
            {
                // The datagram is sent again on every check, as an early copy can arrive before
                // the game's UDP listener is up.
                udp.Send(data, data.Length, "127.0.0.1", NetworkUtility.UDPPort);
                return session.Find("InvitePopup(Clone)") != null;
            }));
        }
        session.Step();
    }

    [Fact]
    public void QuitFromPauseTellsTheOtherPlayerAndDisconnects()
    {
        using (var session = Session.Play())
        using (var host = new Host())
        using (var peer = host.Join(session))
        {
            peer.Send(MessageBuilder.BuildPauseMessage());
            Assert.True(session.WaitFor(() => session.Find("PauseMultiplayer(Clone)") != null));
            session.Click("QuitButton");
            Assert.NotNull(peer.Receive(session, ProtocolCommand.Leave));
            Assert.True(session.WaitFor(() => peer.Closed));
            // Quitting stops the TCP member too.
            Assert.False(session.Find("Multiplayer").GetComponent<TcpMember>().IsRunning);
        }
    }

    // The host's side, for a client test: invites by UDP, accepts the client, who has not pressed Join, and deals it a Normal board.
    private sealed class Host : System.IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, NetworkUtility.TCPPort);

        public Host()
        {
            // ReuseAddress, set before Start, lets each test bind the port again while sockets
            // closed by the last test still hold it.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
        }

        public Peer Join(Session session)
        {
            Invite(session);
            session.Click("AcceptButton");
            // AcceptTcpClient blocks until the game connects, which needs Accept clicked first.
            var peer = new Peer(_listener.AcceptTcpClient());
            Assert.NotNull(peer.Receive(session, ProtocolCommand.Connect));

            // Same dealing as DealOnlyOnePair in GameFlowTests: species 1 to 28, four times each,
            // over rows 1 to 7 and columns 1 to 16.
            var map = new int[9, 18];
            for (var k = 0; k < 7 * 16; k++)
            {
                map[k / 16 + 1, k % 16 + 1] = k % 28 + 1;
            }
            // (1, 1) holds 0 % 28 + 1 = 1, and (1, 16), which held 16, gets 1 too, giving the
            // client tests a known pair on the top row.
            map[1, 16] = 1;
            peer.Send(MessageBuilder.BuildSynchronizeInfoResponse(Mode.Normal, "Blue", 1, 0, 300, 10, map));
            Assert.True(session.WaitFor(() => session.Blocks().Count == 7 * 16));
            Assert.Equal(map, session.Map);
            return peer;
        }

        public void Dispose()
        {
            // In the tests the peer, listed after the host, is disposed first; then the listener
            // stops.
            _listener.Stop();
        }
    }
}
