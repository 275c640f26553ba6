/*
 * Holds the JSON key names for the network messages, so the message builder and the handlers in
 * MultiplayerController read the same fields. Both devices must use identical strings for their
 * messages to be read correctly.
 */
using System;

public class NetworkMessageJsonPropertyName
{
    public const string MessageType = "Type";
    public const string Name = "Name";
    public const string IPAddress = "IPAddress";
    public const string IsHost = "IsHost";
    public const string PacketID = "PacketID";
    public const string Info = "Info";
    public const string Mode = "Mode";
    public const string Level = "Level";
    public const string Score = "Score";
    public const string Time = "Time";
    public const string BonusTime = "BonusTime";
    public const string Map = "Map";
    /// <summary>
    /// Some sent keys differ from the constant names: Reborn goes out as "RebornCount" and Column
    /// as "Col".
    /// </summary>
    public const string Reborn = "RebornCount";
    public const string Row = "Row";
    public const string Column = "Col";
    public const string FromHost = "FromHost";
    public const string MatchedPokemon = "MatchedPokemon";
    public const string BlockBackground = "BlockBackground";
    public const string Win = "Win";
    public const string TouchState = "TouchState";
    public const string TouchSuccessfully = "TouchSuccessfully";
}
