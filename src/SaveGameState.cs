/*
 * A serializable snapshot of a game in progress: the map grid with its size, block scale,
 * counters, level, score and remaining time. Only the Map setter does any work; every other
 * property reads and writes its field directly.
 */
using System;
using Eppy;

[Serializable]
public class SaveGameState
{
    /// <summary>
    /// Map cells; the width and height are kept in their own fields.
    /// </summary>
    private int[,] _map;

    private int _mapWidth;

    private int _mapHeight;

    private float _blockScale;

    private int _zeroCount;

    private int _numberOfPokemonSpecies;

    private int _rebornCount;

    private int _level;

    private int _score;

    private int _time;

    public int[,] Map
    {
        get { return _map; }
        // Stores a shallow clone, so later edits to the caller's array do not reach the snapshot.
        // The getter returns the stored array itself, and assigning null throws on Clone.
        set { _map = (int[,]) value.Clone(); }
    }

    public int MapWidth
    {
        get { return _mapWidth; }
        set { _mapWidth = value; }
    }

    public int MapHeight
    {
        get { return _mapHeight; }
        set { _mapHeight = value; }
    }

    public float BlockScale
    {
        get { return _blockScale; }
        set { _blockScale = value; }
    }

    public int ZeroCount
    {
        get { return _zeroCount; }
        set { _zeroCount = value; }
    }

    public int NumberOfPokemonSpecies
    {
        get { return _numberOfPokemonSpecies; }
        set { _numberOfPokemonSpecies = value; }
    }

    public int RebornCount
    {
        get { return _rebornCount; }
        set { _rebornCount = value; }
    }

    public int Level
    {
        get { return _level; }
        set { _level = value; }
    }

    public int Score
    {
        get { return _score; }
        set { _score = value; }
    }

    public int Time
    {
        get { return _time; }
        set { _time = value; }
    }
}
