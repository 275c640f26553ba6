/// <summary>
/// Message types of the network protocol, sent as integers starting at Scan = 0.
/// </summary>
public enum ProtocolCommand
{
    Scan,
    Connect,
    ConnectResponse,
    Touching,
    TouchResponse,
    DestroyMatchedPokemon,
    Paused,
    Resume,
    Continue,
    EndLevel,
    Ping,
    Leave,
    Ack
}
