/*
 * Runs a two-player LAN session using UDP discovery and a TCP link, and relays game events between
 * the local PlaySceneController and the other device. The host calls InitUdpReceiver, which
 * freezes its board, opens a TcpHost and broadcasts scan messages. A non-host device that handles
 * a scan shows an invite and, through ConnectToServer, joins as a TcpMember. HandleMessage checks
 * packet order and sends each message to a handler that drives the play scene. A 30-second wait
 * deadline, checked in Update, gives up on a handshake that never finishes, and StopAllConnections
 * puts everything back to UDP listening.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using SimpleJSON;



public class MultiplayerController : MonoBehaviour
{
    /// <summary>
    /// True on the device that runs TcpHost. It decides which TCP object every Send method, the Ack
    /// handler and the Leave handler use.
    /// </summary>
    public bool IsHost { get; set; }
    public GameObject InvitePopup;
    public GameObject KickedPopup;
    
    private PlaySceneController _playSceneController;
    private SceneManager _sceneManager;
    private UdpSender _udpSender;
    private TcpHost _tcpHost;
    private TcpMember _tcpMember;
    /// <summary>
    /// Guards every Send method and the timeout in Update. It is set true only by InitUdpReceiver
    /// or a successful ConnectToServer, and cleared by StopAllConnections.
    /// </summary>
    public bool EnableMultiplayerMode { get; set; }
    /// <summary>
    /// Host address from the last handled scan message. ConnectToServer does nothing while this is
    /// null or empty, and clears it after a successful connect.
    /// </summary>
    private string _remoteIpAddress;

    //Send async message
    public const int MaxRetryCount = 3;
    public const float SendTimeOut = 5;

    //TimeOut after a wait
    private float _nextWaitingTimeOut;
    private const float WaitingTimeOutInterval = 30;
    
    public const float TimeOutCheckInterval = 5;
    public const float PingMesssageInterval = 2;

// Use this for initialization
	void Start () 
    {
        // Scene-wide lookups for the play scene controller and the scene manager. The three
        // network components are taken from this same GameObject.
        _playSceneController = FindObjectOfType<PlaySceneController>();
        _sceneManager = FindObjectOfType<SceneManager>();
        _udpSender = GetComponent<UdpSender>();
        _tcpHost = GetComponent<TcpHost>();
        _tcpMember = GetComponent<TcpMember>();
	    
        Loom loom = Loom.Current;
        // Gives the UDP sender a reference back to this controller before any listen or scan call.
        _udpSender.Init(this);
	}

	// Update is called once per frame
	void Update () 
    {
	    // Runs once per expired wait, because StopAllConnections clears EnableMultiplayerMode.
	    // Example: InitUdpReceiver at Time.time 12 sets the deadline to 42. If no Connect message
	    // has arrived by 42, the session is torn down here.
	    if (EnableMultiplayerMode && Time.time > _nextWaitingTimeOut)
	    {
            StopAllConnections();
            _sceneManager.DestroyCurrentPopup();

	        // A host goes back to its frozen board. A member goes back to the menu.
	        if (IsHost)
	        {
                _playSceneController.ShowAndWarmUp();
	        }
            else
            {
                _playSceneController.ReturnToMenu();
            }
        }
	}

    /// <summary>
    /// Makes this device the host. It resets any earlier session, sets the 30-second deadline,
    /// freezes the local board behind a waiting popup, opens the TCP server and starts UDP scan
    /// broadcasts. The flags are set after StopAllConnections because that call clears them.
    /// </summary>
    public void InitUdpReceiver()
    {
        StopAllConnections();
        _sceneManager.DestroyCurrentPopup();
        _nextWaitingTimeOut = Time.time + WaitingTimeOutInterval;

        EnableMultiplayerMode = true;
        IsHost = true;

        _playSceneController.HideAndFreeze();
        _sceneManager.ShowWaitingPopup("Waiting for another player...", true);
        StartServer();
        _udpSender.BeginSendScanMessage();
    }

    /// <summary>
    /// Prepares the joining side. StopAllConnections leaves the UDP sender listening for scans, and
    /// a new deadline is stored. EnableMultiplayerMode stays false, so Update does not act on that
    /// deadline yet.
    /// </summary>
    public void InitUdpSender()
    {
        StopAllConnections();
        _nextWaitingTimeOut = Time.time + WaitingTimeOutInterval;
    }

    /// <summary>
    /// Joins the host found by the last scan. It opens the TcpMember link and asks for the host's
    /// game state with a synchronize-info message. A SocketException from connecting or sending
    /// closes the popup, returns to the menu and resets all connections.
    /// </summary>
    public void ConnectToServer()
    {
        if (string.IsNullOrEmpty(_remoteIpAddress))
        {
            return;
        }

        
        _nextWaitingTimeOut = Time.time + WaitingTimeOutInterval;
        try
        {
            _tcpMember.Init(_remoteIpAddress, this);
            _tcpMember.SendString(MessageBuilder.BuildSynchronizeInfoMessage());
            _playSceneController.IsRemoteGame = true;
        }
        catch (SocketException)
        {
            _sceneManager.DestroyCurrentPopup();
            _playSceneController.ReturnToMenu();
            StopAllConnections();
            return;
        }
       
        // Reached only when no SocketException was thrown. Clearing the address makes a second
        // call return early until another scan arrives.
        EnableMultiplayerMode = true;
        IsHost = false;
        _remoteIpAddress = string.Empty;
        
    }

    /// <summary>
    /// The host keeps IsRemoteGame false, while ConnectToServer sets it true on the member. The
    /// server is given the first IPv4 address from NetworkUtility, which is an empty string if the
    /// machine has none.
    /// </summary>
    private void StartServer()
    {
        _playSceneController.IsRemoteGame = false;
        _tcpHost.Init(NetworkUtility.GetIPAddress(), this);
    }


    /// <summary>
    /// Returns to the idle state from any point. It turns off multiplayer mode and the wait
    /// deadline, puts UDP back into listening, and stops both TCP roles. Every new session and
    /// every teardown path calls it.
    /// </summary>
    public void StopAllConnections()
    {
        EnableMultiplayerMode = false;
        _nextWaitingTimeOut = float.MaxValue;

        if (_udpSender != null)
        {
            _udpSender.StartListen();
        }
        else
        {
            // If the cached sender is null, a scene-wide search replaces it and Init runs again
            // before it is used.
            _udpSender = FindObjectOfType<UdpSender>();
            _udpSender.Init(this);
        }

        if (_tcpHost != null)
        {
            _tcpHost.Stop();
        }
        
        if (_tcpMember != null)
        {
            _tcpMember.Stop();
        }

    }


    /// <summary>
    /// Sends a local touch on cell (row, col) to the other device through whichever TCP role is
    /// active. Outside multiplayer mode the call does nothing.
    /// </summary>
    public void SendRemoteTouchMessage(int row, int col, bool touchState)
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildTouchMessage(row, col, touchState);
            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
            else
            {
                _tcpMember.SendString(jsonObject);
            }
        }
        
    }

    /// <summary>
    /// Only the host sends touch responses; on a member this call has no effect.
    /// </summary>
    public void SendRemoteTouchReponse(int row, int col, bool touchSuccesfully)
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildTouchResponse(row, col, touchSuccesfully);
            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
        }
    }

    /// <summary>
    /// Sends the two matched cells as X/Y pairs and passes fromHost into the message unchanged.
    /// Only the host sends it.
    /// </summary>
    public void SendListTouchedPokemonMessage(Point pokemonPos1, Point pokemonPos2, bool fromHost)
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildListTouchedPokemonMessage(pokemonPos1.X, pokemonPos1.Y, pokemonPos2.X, pokemonPos2.Y, fromHost);

            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
           
        }
    }

    public void SendPauseMessage()
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildPauseMessage();
            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
            else
            {
                _tcpMember.SendString(jsonObject);
            }
        }
        
    }

    public void SendResumeMessage()
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildResumeMessage();
            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
            else
            {
                _tcpMember.SendString(jsonObject);
            }
        }
        
    }

    /// <summary>
    /// Pushes the host's full state as a Continue message: mode, background, level, score,
    /// remaining time, reborn count and map. HandleMessage also calls it to resync after an
    /// out-of-order packet. ScoreAreaController, TimeBarController and RebornController must exist
    /// in the scene.
    /// </summary>
    public void SendSynchronizeMessage()
    {
        if (EnableMultiplayerMode && IsHost)
        {
        _tcpHost.SendString(MessageBuilder.BuildContinueMessage(_playSceneController.CurrentGameMode,
                                                            _playSceneController.BackgroundFolder,
                                                            _playSceneController.Level,
                                                            FindObjectOfType<ScoreAreaController>().Score,
                                                            FindObjectOfType<TimeBarController>().GetRemainingTime(),
                                                            FindObjectOfType<RebornController>().RebornCount,
                                                            _playSceneController.GetMap()));
        }
    }

    /// <summary>
    /// Host-only report of a level result; on the other device HandleEndLevelMessage reads it.
    /// </summary>
    public void SendEndLevelMessage(int level, int score, int bonusTime, bool isWin)
    {
        if (EnableMultiplayerMode && IsHost)
        {
            _tcpHost.SendString(MessageBuilder.BuildEndLevelMessage(level, score, bonusTime, isWin));
        }
    }

    public void SendLeaveMessage()
    {
        if (EnableMultiplayerMode)
        {
            JSONClass jsonObject = MessageBuilder.BuildLeaveGameMessage();

            if (IsHost)
            {
                _tcpHost.SendString(jsonObject);
            }
            else
            {
                _tcpMember.SendString(jsonObject);
            }
        }
        
    }

    /// <summary>
    /// Parses one JSON message and drops it if its PacketID is not the next expected one. The
    /// dropped packet triggers a resync instead: the host pushes its full state and the member asks
    /// for it. Other messages are dispatched by the integer Type field, and unknown types are
    /// ignored. Any exception is printed and not passed to the caller.
    /// </summary>
    public void HandleMessage(string message)
    {
        try
        {
            JSONNode jsonObject = JSON.Parse(message);

            int messageType = jsonObject[NetworkMessageJsonPropertyName.MessageType].AsInt;
            
            // Messages with no PacketID skip the order check.
            if (jsonObject[NetworkMessageJsonPropertyName.PacketID] != null)
            {
                if (IsHost && _tcpHost.IsRunning)
                {
                    if (!_tcpHost.IsNextReceivePacketID(jsonObject[NetworkMessageJsonPropertyName.PacketID].AsInt))
                    {
                        SendSynchronizeMessage();
                        return;
                    }
                }
                else if (!IsHost && _tcpMember.IsRunning)
                {
                    if (!_tcpMember.IsNextReceivePacketID(jsonObject[NetworkMessageJsonPropertyName.PacketID].AsInt))
                    {
                        _tcpMember.SendString(MessageBuilder.BuildSynchronizeInfoMessage());
                        return;
                    }
                }
            }

            switch (messageType)
            {
                case (int)ProtocolCommand.Scan:
                    HandleScanMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Connect:
                    HandleConnectMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.ConnectResponse:
                    HandleConnectResponse(jsonObject);
                    break;
                case (int)ProtocolCommand.Touching:
                    HandleTouchMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.DestroyMatchedPokemon:
                    HandleDestroyMatchedPokemonMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Paused:
                    HandlePauseMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Resume:
                    HandleResumeMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Continue:
                    HandleContinueMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.EndLevel:
                    HandleEndLevelMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Ping:
                    HandlePingMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Leave:
                    HandleLeaveGameMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.Ack:
                    HandleAckMessage(jsonObject);
                    break;
                case (int)ProtocolCommand.TouchResponse:
                    HandleTouchResponse(jsonObject);
                    break;
            }
        }
        catch (Exception ex)
        {
            print("Handle message error: " + ex.Message);
        }
        
    }

    /// <summary>
    /// Only a non-host reacts to a scan. It shows the invite popup and keeps the sender's IPAddress
    /// field for ConnectToServer. A later scan overwrites the address and calls InstantiatePopup
    /// again.
    /// </summary>
    private void HandleScanMessage(JSONNode jsonObject)
    {
        if (!IsHost)
        {
            _sceneManager.InstantiatePopup(InvitePopup, -6.0f);
            _remoteIpAddress = jsonObject[NetworkMessageJsonPropertyName.IPAddress];
        }
    }

    /// <summary>
    /// Host side of the handshake. It replies with its full game state, closes the waiting popup,
    /// unfreezes the board and turns off the deadline so Update will not end the session.
    /// </summary>
    private void HandleConnectMessage(JSONNode jsonObject)
    {
        _tcpHost.SendString(MessageBuilder.BuildSynchronizeInfoResponse(_playSceneController.CurrentGameMode,
                                                            _playSceneController.BackgroundFolder,
                                                            _playSceneController.Level,
                                                            FindObjectOfType<ScoreAreaController>().Score,
                                                            FindObjectOfType<TimeBarController>().GetRemainingTime(),
                                                            FindObjectOfType<RebornController>().RebornCount,
                                                            _playSceneController.GetMap()));
        
        _sceneManager.DestroyCurrentPopup();
        _playSceneController.ShowAndWarmUp();
        _nextWaitingTimeOut = float.MaxValue;
    }

    /// <summary>
    /// Member side of the handshake. It copies the Map array into a List&lt;int&gt; in order and
    /// starts a client game with the host's values. It then closes the popup and turns off the wait
    /// deadline.
    /// </summary>
    private void HandleConnectResponse(JSONNode jsonObject)
    {
        JSONNode info = jsonObject[NetworkMessageJsonPropertyName.Info];

        JSONArray mapArray = info[NetworkMessageJsonPropertyName.Map].AsArray;
        List<int> intMap = new List<int>();

        for (int i = 0; i < mapArray.Count; i++)
        {
            intMap.Add(mapArray[i].AsInt);
        }

       // SimpleJSON's ToString keeps the quotes around a string value, which is why the comparison
       // includes them. Any other mode value gives Normal.
       _playSceneController.InitGameAtClient(info[NetworkMessageJsonPropertyName.Mode].ToString() == "\"Hard\"" ? PlaySceneController.GameModeEnum.Hard : PlaySceneController.GameModeEnum.Normal,
                                                         info[NetworkMessageJsonPropertyName.BlockBackground],
                                                         info[NetworkMessageJsonPropertyName.Level].AsInt,
                                                         info[NetworkMessageJsonPropertyName.Score].AsInt,
                                                         info[NetworkMessageJsonPropertyName.Time].AsInt,
                                                         info[NetworkMessageJsonPropertyName.Reborn].AsInt,
                                                         intMap);
       _sceneManager.DestroyCurrentPopup();
       _nextWaitingTimeOut = float.MaxValue;
    }

    private void HandleTouchMessage(JSONNode jsonObject)
    {
        int row = jsonObject[NetworkMessageJsonPropertyName.Row].AsInt;
        int col = jsonObject[NetworkMessageJsonPropertyName.Column].AsInt;
        bool touchState = jsonObject[NetworkMessageJsonPropertyName.TouchState].AsBool;

        _playSceneController.RemoteTouch(row, col, touchState);
    }

    private void HandleTouchResponse(JSONNode jsonObject)
    {
        int row = jsonObject[NetworkMessageJsonPropertyName.Row].AsInt;
        int col = jsonObject[NetworkMessageJsonPropertyName.Column].AsInt;
        bool touchSucessfully = jsonObject[NetworkMessageJsonPropertyName.TouchSuccessfully].AsBool;
    }
    /// <summary>
    /// Reads the first two entries of the matched array, each an object with Row and Col. It passes
    /// both points and the FromHost flag to the play scene for checking.
    /// </summary>
    private void HandleDestroyMatchedPokemonMessage(JSONNode jsonObject)
    {
        bool fromHost = jsonObject[NetworkMessageJsonPropertyName.FromHost].AsBool;

        Point pokemonPpos1 = new Point(jsonObject[NetworkMessageJsonPropertyName.MatchedPokemon][0].AsObject[NetworkMessageJsonPropertyName.Row].AsInt,
                    jsonObject[NetworkMessageJsonPropertyName.MatchedPokemon][0].AsObject[NetworkMessageJsonPropertyName.Column].AsInt);
        Point pokemonPpos2 = new Point(jsonObject[NetworkMessageJsonPropertyName.MatchedPokemon][1].AsObject[NetworkMessageJsonPropertyName.Row].AsInt,
                    jsonObject[NetworkMessageJsonPropertyName.MatchedPokemon][1].AsObject[NetworkMessageJsonPropertyName.Column].AsInt);


        _playSceneController.CheckTouchedPokemonFromHost(pokemonPpos1, pokemonPpos2, fromHost);
    }

    private void HandlePauseMessage(JSONNode jsonObject)
    {
        _playSceneController.PauseGame();
    }

    private void HandleResumeMessage(JSONNode jsonObject)
    {
        _playSceneController.ResumeGame(true);
    }

    /// <summary>
    /// Rebuilds the game from the host state the same way HandleConnectResponse does, for resyncs.
    /// It leaves popups and the wait deadline unchanged.
    /// </summary>
    private void HandleContinueMessage(JSONNode jsonObject)
    {
        JSONNode info = jsonObject[NetworkMessageJsonPropertyName.Info];

        JSONArray mapArray = info[NetworkMessageJsonPropertyName.Map].AsArray;
        List<int> intMap = new List<int>();

        for (int i = 0; i < mapArray.Count; i++)
        {
            intMap.Add(mapArray[i].AsInt);
        }

        _playSceneController.InitGameAtClient(info[NetworkMessageJsonPropertyName.Mode].ToString() == "\"Hard\"" ? PlaySceneController.GameModeEnum.Hard : PlaySceneController.GameModeEnum.Normal,
                                                        info[NetworkMessageJsonPropertyName.BlockBackground],
                                                        info[NetworkMessageJsonPropertyName.Level].AsInt,
                                                        info[NetworkMessageJsonPropertyName.Score].AsInt,
                                                        info[NetworkMessageJsonPropertyName.Time].AsInt,
                                                        info[NetworkMessageJsonPropertyName.Reborn].AsInt,
                                                        intMap);
    }

    /// <summary>
    /// When Win is true, the level ends as cleared with level, score and bonus time. Otherwise
    /// GameOver gets score before level, the reverse of MapCleared's order.
    /// </summary>
    private void HandleEndLevelMessage(JSONNode jsonObject)
    {
        if (jsonObject[NetworkMessageJsonPropertyName.Win].AsBool)
        {
            _playSceneController.MapCleared(jsonObject[NetworkMessageJsonPropertyName.Level].AsInt,
                                            jsonObject[NetworkMessageJsonPropertyName.Score].AsInt,
                                            jsonObject[NetworkMessageJsonPropertyName.BonusTime].AsInt,
                                            true);
        }
        else
        {
            _playSceneController.GameOver(jsonObject[NetworkMessageJsonPropertyName.Score].AsInt,
                                            jsonObject[NetworkMessageJsonPropertyName.Level].AsInt);
        }
    }


    private void HandlePingMessage(JSONNode jsonObject)
    {
    }

    /// <summary>
    /// The other device left. A host returns to the menu, and a member replaces the current popup
    /// with the kicked popup. Both then reset all connections.
    /// </summary>
    private void HandleLeaveGameMessage(JSONNode jsonObject)
    {
        if (IsHost)
        {
            _playSceneController.ReturnToMenu();
        }
        else
        {
            _sceneManager.DestroyCurrentPopup();
            _sceneManager.InstantiatePopup(KickedPopup, -5.0f);
        }

        StopAllConnections();
    }

    //Xac nhan da nhan duoc message
    private void HandleAckMessage(JSONNode jsonObject)
    {
        // Passes the acknowledgement to TcpHost or TcpMember according to IsHost. This class keeps
        // no send state of its own.
        if (IsHost)
        {
            _tcpHost.HandleAckMessage(jsonObject);
        }
        else
        {
            _tcpMember.HandleAckMessage(jsonObject);
        }
    }

    /// <summary>
    /// Handles a dropped TCP link, reported by the string argument. A member told "Client" shows
    /// the kicked popup. In every other case it returns to the menu only while the multiplayer
    /// pause popup is open. Connections are reset in every case.
    /// </summary>
    public void LostConnection(string clientOrServer)
    {
        if (clientOrServer == "Client" && !IsHost)
        {
            _sceneManager.DestroyCurrentPopup();
            _sceneManager.InstantiatePopup(KickedPopup, -5.0f);
        }
        else if (_sceneManager.ExistPopup("PauseMultiplayer(Clone)"))
        {
            _playSceneController.ReturnToMenu();
        }

        StopAllConnections();
    }

    /// <summary>
    /// Shows the message on this object's TextMesh with a "Message: " prefix, wrapped at width 60,
    /// and also prints it to the console.
    /// </summary>
    private void PrintOut(string message)
    {
        GetComponent<TextMesh>().text = string.Format("Message: {0}", message).SplitLineToFitWidth(60);
        
        print(message);
    }
}
