/*
 * Builds the JSON messages of the multiplayer protocol. Every message starts from Build, which
 * stores the ProtocolCommand's integer value as the message type. The public builders then add
 * fields keyed by NetworkMessageJsonPropertyName, use SetPosition for cell positions, and use
 * BuildGameInfo for the full game state that the connect response and continue messages share.
 * UdpSender turns the result into text with ToString.
 */
using SimpleJSON;

public class MessageBuilder
{
    public static JSONClass BuildScanMessage()
    {
        var message = Build(ProtocolCommand.Scan);
        // Adds the address returned by NetworkUtility.GetIPAddress to the scan broadcast.
        message[NetworkMessageJsonPropertyName.IPAddress] = NetworkUtility.GetIPAddress();
        return message;
    }

    public static JSONClass BuildSynchronizeInfoMessage()
    {
        // Only the type is sent, Connect, with no other fields.
        return Build(ProtocolCommand.Connect);
    }

    public static JSONClass BuildSynchronizeInfoResponse(PlaySceneController.GameModeEnum mode, string blockBackground,
        int level, int score, int time, int rebornCount, int[,] map)
    {
        // Carries the same Info payload as BuildContinueMessage; only the message type differs.
        return BuildGameInfo(ProtocolCommand.ConnectResponse, mode, blockBackground, level, score, time, rebornCount, map);
    }

    public static JSONClass BuildContinueMessage(PlaySceneController.GameModeEnum mode, string blockBackground,
        int level, int score, int time, int rebornCount, int[,] map)
    {
        return BuildGameInfo(ProtocolCommand.Continue, mode, blockBackground, level, score, time, rebornCount, map);
    }

    public static JSONClass BuildTouchMessage(int row, int col, bool touchState)
    {
        var message = SetPosition(Build(ProtocolCommand.Touching), row, col);
        // Writing AsBool through a key that is not there yet creates that key.
        message[NetworkMessageJsonPropertyName.TouchState].AsBool = touchState;
        return message;
    }

    public static JSONClass BuildTouchResponse(int row, int col, bool touchSuccessfully)
    {
        var message = SetPosition(Build(ProtocolCommand.TouchResponse), row, col);
        message[NetworkMessageJsonPropertyName.TouchSuccessfully].AsBool = touchSuccessfully;
        return message;
    }

    /// <summary>
    /// The two cells go into a MatchedPokemon array of row and column objects, first (row1, col1)
    /// and then (row2, col2).
    /// </summary>
    public static JSONClass BuildListTouchedPokemonMessage(int row1, int col1, int row2, int col2, bool fromHost)
    {
        var message = Build(ProtocolCommand.DestroyMatchedPokemon);
        var matchedPokemon = new JSONArray();
        matchedPokemon.Add(SetPosition(new JSONClass(), row1, col1));
        matchedPokemon.Add(SetPosition(new JSONClass(), row2, col2));
        message[NetworkMessageJsonPropertyName.MatchedPokemon] = matchedPokemon;
        message[NetworkMessageJsonPropertyName.FromHost].AsBool = fromHost;
        return message;
    }

    public static JSONClass BuildPauseMessage()
    {
        return Build(ProtocolCommand.Paused);
    }

    public static JSONClass BuildResumeMessage()
    {
        return Build(ProtocolCommand.Resume);
    }

    public static JSONClass BuildEndLevelMessage(int level, int score, int bonusTime, bool isWin)
    {
        var message = Build(ProtocolCommand.EndLevel);
        message[NetworkMessageJsonPropertyName.Level].AsInt = level;
        message[NetworkMessageJsonPropertyName.Score].AsInt = score;
        message[NetworkMessageJsonPropertyName.BonusTime].AsInt = bonusTime;
        message[NetworkMessageJsonPropertyName.Win].AsBool = isWin;
        return message;
    }

    public static JSONClass BuildPingMessage()
    {
        return Build(ProtocolCommand.Ping);
    }

    public static JSONClass BuildLeaveGameMessage()
    {
        return Build(ProtocolCommand.Leave);
    }

    private static JSONClass Build(ProtocolCommand command)
    {
        var message = new JSONClass();
        // The number comes from the enum's order, Scan being 0 and Ack 12, so reordering
        // ProtocolCommand changes what is sent.
        message[NetworkMessageJsonPropertyName.MessageType].AsInt = (int)command;
        return message;
    }

    private static JSONClass SetPosition(JSONClass message, int row, int col)
    {
        message[NetworkMessageJsonPropertyName.Row].AsInt = row;
        message[NetworkMessageJsonPropertyName.Column].AsInt = col;
        return message;
    }

    private static JSONClass BuildGameInfo(ProtocolCommand command, PlaySceneController.GameModeEnum mode,
        string blockBackground, int level, int score, int time, int rebornCount, int[,] map)
    {
        var info = new JSONClass();
        // Mode is written as the enum's name, such as "Hard", not as a number.
        info[NetworkMessageJsonPropertyName.Mode] = mode.ToString();
        info[NetworkMessageJsonPropertyName.BlockBackground] = blockBackground;
        info[NetworkMessageJsonPropertyName.Level].AsInt = level;
        info[NetworkMessageJsonPropertyName.Score].AsInt = score;
        info[NetworkMessageJsonPropertyName.Time].AsInt = time;
        info[NetworkMessageJsonPropertyName.Reborn].AsInt = rebornCount;
        var mapArray = new JSONArray();
        // Utility.Convert2DTo1DArray flattens the map, so a reader needs the same order and
        // dimensions to rebuild the grid.
        foreach (var value in Utility.Convert2DTo1DArray(map))
        {
            mapArray.Add(new JSONData(value));
        }
        info[NetworkMessageJsonPropertyName.Map] = mapArray;

        // The info object is filled first and then nested under the Info key, next to the message
        // type.
        var message = Build(command);
        message[NetworkMessageJsonPropertyName.Info] = info;
        return message;
    }
}
