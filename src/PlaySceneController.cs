/*
 * Runs one Unity scene of a tile-pairing board game. It builds a grid of species numbers inside an
 * empty border ring, turns each non-zero cell into a pooled block object, and removes a selected
 * pair when PathFinding.Find returns a path between the two cells. After each removal the
 * remaining blocks slide in a direction chosen by the level. The result is then saved to a binary
 * file, and the board is checked for being clear or for having no connectable pair, which leads to
 * a reshuffle, a reward-video offer or game over. _pokeMap, _zeroCount and _listPokemon must stay
 * in step: cells hold 0 or a species number starting at 1, _zeroCount counts the zeros, and each
 * block's Position names its cell. In multiplayer, touches, matches, pauses and board syncs are
 * mirrored through MultiplayerController; a board received from another device (IsRemoteGame) is
 * never saved and freezes instead of deciding the level's end.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Advertisements;
using Random = UnityEngine.Random;

/// <summary>
/// Must sit on the same GameObject as the SceneManager component and the AudioSource, since
/// GetControllers and CheckBackgroundMusic read them with GetComponent; the other controllers are
/// found anywhere in the scene.
/// </summary>
public class PlaySceneController : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned into _pokemonPool; each clone needs a PokemonBlockController and is scaled by
    /// _blockScale when created.
    /// </summary>
    public GameObject Pokemon;
    /// <summary>
    /// Prefab for connected-line segments; the BackgroundFolder setter replaces its sprite while
    /// the line pool is still empty, so later clones inherit the themed line.
    /// </summary>
    public GameObject ConnectedLine;
    public GameObject StartLayer, StartLayerWithContinue, GameOverLayer, CompleteLayer, VictoryLayer, PauseLayer, PauseMultiplayerLayer, BonusLayer, BonusLife;
    public AudioClip BlockPressedClip, SuccessfullMatchClip, FailMatchClip;
    /// <summary>
    /// Count of distinct species used by GenerateMap, capped at the ListBackgrounds length and
    /// stored in the save file.
    /// </summary>
    private int _numberOfPokemonSpecies;
    /// <summary>
    /// Sprite sets indexed by map value minus one; ArrangePokemonBlocks picks ListPokemons or
    /// ListBackgrounds depending on EcoTools.show_popup.
    /// </summary>
    public Sprite[] ListBackgrounds, ListPokemons;
    public Sprite GreyLine;
    public int LevelTest;
    
    /// <summary>
    /// Board grid indexed [row, column] and sized height by width; 0 marks an empty cell. Row 0,
    /// the last row, column 0 and the last column are never filled, and DrawConnectedLine treats
    /// points on that ring specially.
    /// </summary>
    private int[,] _pokeMap;

    /// <summary>
    /// Number of zero cells in _pokeMap, border ring included. A fresh 9x18 map starts at
    /// (9+18-2)*2 = 50, the count rises by 2 per matched pair, and it equals width*height (162)
    /// once the board is clear.
    /// </summary>
    private int _zeroCount;

    public const string SaveFileName = "SaveGame.txt";
    public GameModeEnum CurrentGameMode { get; set; }

    private int _pokeMapWidth, _pokeMapHeight;
    /// <summary>
    /// Blocks the local player has selected; CheckListTouchedPokemon consumes the first two, and
    /// AddTouchedPokemon ignores duplicates.
    /// </summary>
    [HideInInspector]
    private readonly List<PokemonBlockController> _touchedPokemon = new List<PokemonBlockController>();
    /// <summary>
    /// Same role as _touchedPokemon for selections made on the other device; matches taken from it
    /// are drawn with the grey line.
    /// </summary>
    private readonly List<PokemonBlockController> _remoteTouchedPokemon = new List<PokemonBlockController>();
    /// <summary>
    /// Active blocks currently on the board. FindPokemonController searches this list by Position,
    /// so every removal or move must keep it in step with _pokeMap.
    /// </summary>
    private readonly List<PokemonBlockController> _listPokemon = new List<PokemonBlockController>();
    /// <summary>
    /// The first connectable pair found by the last CheckAvailableMap() call, used by Suggest and
    /// FlashPKM; it holds either zero or two entries.
    /// </summary>
    private readonly List<PokemonBlockController> _suggestPokemon = new List<PokemonBlockController>();
    /// <summary>
    /// Indices of the two middle rows and columns; for a 9x18 map they are bottom 4, top 5, left 8
    /// and right 9. Center-moving logic stops at them, and border-moving logic uses them as the
    /// split between the two halves.
    /// </summary>
    private int
        _mapCenterLeft, _mapCenterRight, _mapCenterTop, _mapCenterBottom; //container point on By-pass region in the map

    /// <summary>
    /// World-space size multiplier of one block, set by InitMapParameters or loaded from a save;
    /// pooled blocks carry it in their localScale.
    /// </summary>
    private float _blockScale;
    private const float BlockHeigth = 1f;
    /// <summary>
    /// Horizontal spacing of a block relative to its height of BlockHeigth; all x positions and
    /// horizontal line lengths are multiplied by it.
    /// </summary>
    private const float BlockWidth = 0.795082f;
    /// <summary>
    /// Delay before a matched pair is removed and before a drawn line is hidden, and the wait
    /// before StopAllConnections when a new game starts.
    /// </summary>
    private const float MatchedPokemonTimeDelay = .1f;
    private const float PokemonMoveTime = .05f;
    private const float ShowPopupDelayTime = 2f;

    /// <summary>
    /// Direction for CountSpace. Left and Right step along the column index Y, and Up and Down step
    /// along the row index X, which grows upward on screen. The center values head toward the
    /// middle rows or columns.
    /// </summary>
    private enum Direction
    {
        Left,
        Up,
        Right,
        Down,
        HorizontalCenter,
        VerticalCenter
    }

    public enum GameModeEnum
    {
        Hard,
        Normal
    }

    /// <summary>
    /// Both modes have 18 columns including the empty border, so the playable area is 16 columns by
    /// 7 rows (Normal) or by 9 rows (Hard); LoadGame tells the modes apart by height alone.
    /// </summary>
    private const int NormalMapWidth = 18, NormalMapHeight = 9;
    private const int HardMapWidth = 18, HardMapHeight = 11;

    /// <summary>
    /// Selects the slide rule that DestroyMachtedPokemons applies after each match; 0 leaves blocks
    /// where they are.
    /// </summary>
    private int _logicType;
    /// <summary>
    /// Levels cycle through this many rules: level 1 gives type 0, level 2 gives type 1, and level
    /// 11 gives type 10.
    /// </summary>
    private const int TotalLogicType = 11;

    private int _level;

    public int Level
    {
        get { return _level; }

        // Setting Level also recomputes _logicType, so level changes go through the property
        // rather than writing _level.
        set
        {
            _level = value;
            _logicType = (Level - 1)%TotalLogicType;
        }
    }

    /// <summary>
    /// Filled only by InitListPokemonIndex, with distinct random sprite indices.
    /// </summary>
    private List<int> _listPokemonIndex;

    /// <summary>
    /// Name of a Resources folder holding the theme's line sprite. Setting it loads
    /// &lt;folder&gt;/line and applies it to every pooled normal line, or to the ConnectedLine
    /// prefab when the pool is still empty.
    /// </summary>
    public string BackgroundFolder
    {
        get { return _backgroundFolder; }

        set
        {
            _backgroundFolder = value;
            var lineSprite = Resources.Load<Sprite>(_backgroundFolder + "/line");
            if (_connectedLinePool.Any())
                foreach (var connectedLine in _connectedLinePool)
                    connectedLine.GetComponent<SpriteRenderer>().sprite = lineSprite;
            else
                ConnectedLine.GetComponent<SpriteRenderer>().sprite = lineSprite;
        }
    }

    /// <summary>
    /// True while a hint is flashing. It blocks further Suggest calls, keeps FlashPKM looping, and
    /// stops OnApplicationPause from pausing and saving.
    /// </summary>
    private bool _isSuggestion;

    #region Controller

    private TimeBarController _timeBarController;
    private ScoreAreaController _scoreAreaController;
    private RebornController _rebornController;
    private MultiplayerController _multiplayerController;
    private SceneManager _sceneManager;

    #endregion

    #region Game Background

    /// <summary>
    /// Theme folders; Start picks one at random, and the BackgroundFolder setter loads
    /// &lt;name&gt;/line from it.
    /// </summary>
    private static readonly List<string> BackgroundFolders = new List<string>
    {
        "Pink",
        "Green",
        "Blue",
        "Yellow"
    };

    private string _backgroundFolder;

    #endregion

    /// <summary>
    /// Object pools in which an inactive object counts as free. The Get methods reactivate the
    /// first free object or instantiate a new one, and HideObject releases objects by deactivating
    /// them.
    /// </summary>
    private List<GameObject> _connectedLinePool = new List<GameObject>();
    private List<GameObject> _greyConnectedLinePool = new List<GameObject>();
    private List<GameObject> _pokemonPool = new List<GameObject>();
    /// <summary>
    /// True when the board came from another device through InitGameAtClient. It disables saving
    /// and reshuffling, and turns the level-end and game-over decisions into freezing the blocks.
    /// </summary>
    public bool IsRemoteGame { get; set; }

    /// <summary>
    /// Counts the calls to PauseGame that got past its guard; a video ad is shown on every second
    /// one.
    /// </summary>
    int countPause = 0;
    /// <summary>
    /// One-shot reward flags for each game, reset in InitGameWithMode; GameOver offers each reward
    /// popup only while its flag is false.
    /// </summary>
    bool isBonusLife, isBonusTime = false;
    private void Awake()
    {
        // Caps the frame rate at 30 and loads the stored settings before Start reads them in
        // CheckBackgroundMusic.
        Application.targetFrameRate = 30;
        SettingsManager.LoadSetting();
    }

    private void Start()
    {
        // The order in Start matters. The theme is set while the line pool is empty so the prefab
        // gets the sprite. Controllers are found before ShowMenu uses them. ShowMenu sets the map
        // size and _blockScale before InitPool sizes and scales the block pool, which gives 7*16 =
        // 112 blocks for a 9x18 map.
        Level = 1;
        _touchedPokemon.Clear();
        _remoteTouchedPokemon.Clear();

        BackgroundFolder = BackgroundFolders[Random.Range(0, BackgroundFolders.Count)];

        GetControllers();
        CheckBackgroundMusic();
        ShowMenu();
        InitPool((_pokeMapHeight - 2) * (_pokeMapWidth - 2));
        ConfigCameraAndBackground();

        FindObjectOfType<EcoTools>().CloseBannerAds();
	}

    private void Update()
    {
        // Escape pauses only when no popup is up, so it does not stack a pause popup over another
        // one.
        if (Input.GetKeyUp(KeyCode.Escape))
            if (IsPopupShow() == false)
                PauseGame();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // When the app goes to the background, the game is paused and saved, except while a hint
        // is flashing.
        if (pauseStatus && !_isSuggestion)
        {
            PauseGame();
            SaveGame();
        }
    }

    private void GetControllers()
    {
        // SceneManager here is a component on this GameObject; it is used to instantiate popups.
        _sceneManager = GetComponent<SceneManager>();
        _multiplayerController = FindObjectOfType<MultiplayerController>();

        _timeBarController = FindObjectOfType<TimeBarController>();
        _scoreAreaController = FindObjectOfType<ScoreAreaController>();
        _rebornController = FindObjectOfType<RebornController>();
    }

    private void ShowMenu()
    {
        // LoadGame is tried only when a save file exists. If it fails or the saved time has run
        // out, a blank map of the current mode is prepared and the plain start popup is shown;
        // otherwise the popup offering Continue is shown.
        if (!HasSaveGame() || !LoadGame())
        {
            InitMapParameters();
            _sceneManager.InstantiatePopup(StartLayer);
        }
        else
        {
            _sceneManager.InstantiatePopup(StartLayerWithContinue);
        }
    }

    /// <summary>
    /// Starts a fresh local game. The old scale is captured before InitMapParameters changes
    /// _blockScale, so UpdatePokemonBlockScale can rescale pooled blocks from the old size to the
    /// new one. The map is cleared before GenerateMap fills it, and the save file is deleted so
    /// Continue no longer offers the old game.
    /// </summary>
    public void InitGameWithMode(GameModeEnum gamemode)
    {
        _isSuggestion = false;
        isBonusLife = false;
        isBonusTime = false;
        CurrentGameMode = gamemode;
        var oldScale = _blockScale;
        InitMapParameters();
        UpdatePokemonBlockScale(_blockScale, oldScale);
        ClearMap();
        ClearPokemon();
        GenerateMap();
        ArrangePokemonBlocks();

        InitMaxTime();
        ResetLevel();
        _timeBarController.ResetTime();
        _timeBarController.StartTimer();
        DeleteSavedGame();
        // Multiplayer connections are dropped after a short delay, and the game is marked local.
        StartCoroutine(StopAllConnectionsRoutine());
        IsRemoteGame = false;

        FindObjectOfType<EcoTools>().AnalyticsNewGame(gamemode == GameModeEnum.Normal ? "Normal" : "Hard");
    }

    IEnumerator StopAllConnectionsRoutine()
    {
        yield return new WaitForSeconds(MatchedPokemonTimeDelay);
        _multiplayerController.StopAllConnections();
    }

    /// <summary>
    /// Entry point for a board sent from another device; the work runs in a coroutine with zero
    /// delay.
    /// </summary>
    public void InitGameAtClient(GameModeEnum gamemode, string blockBackground, int level, int score, int time,
        int rebornCount, List<int> map)
    {
        StartCoroutine(InitGameAtClientRoutine(0, gamemode, blockBackground, level, score, time, rebornCount, map));
    }

    IEnumerator InitGameAtClientRoutine(float delayTime, GameModeEnum gamemode, string blockBackground, int level,
        int score, int time, int rebornCount, List<int> map)
    {
        yield return new WaitForSeconds(delayTime);
        CurrentGameMode = gamemode;
        BackgroundFolder = blockBackground;
        IsRemoteGame = true;
        var oldScale = _blockScale;
        InitMapParameters();
        UpdatePokemonBlockScale(_blockScale, oldScale);
        ClearMap();
        // The received list is reshaped to height by width, and _zeroCount is recounted from it
        // because no local removal history exists for this board.
        ClearPokemon();
        //Set map with server's data
        _pokeMap = map.Convert1DTo2DArray(_pokeMapHeight, _pokeMapWidth);

        //Count zero point in map
        _zeroCount = CountZeroPointInMap(_pokeMap, _pokeMapHeight, _pokeMapWidth);

        ArrangePokemonBlocks();
        InitMaxTime();
        // Level, score, remaining time and reborn count come from the sender. The popup is then
        // destroyed so play can start on the built board.
        Level = level;
        GameObject.Find("Level").GetComponent<TextMesh>().text = "Level " + Level;
        _scoreAreaController.Score = score;
        _timeBarController.SetRemainingTime(time);
        _rebornController.RebornCount = rebornCount;
        _timeBarController.StartTimer();

        DestroyCurrentPopup();

        FindObjectOfType<EcoTools>().CloseBannerAds();
    }

    /// <summary>
    /// Counts zeros over the whole grid, border included, matching how _zeroCount is kept
    /// elsewhere.
    /// </summary>
    private int CountZeroPointInMap(int[,] map, int height, int width)
    {
        var count = 0;
        for (var i = 0; i < height; i++)
        for (var j = 0; j < width; j++)
            if (map[i, j] == 0)
                count++;
        return count;
    }

    /// <summary>
    /// Scaling is multiplicative. Dividing by the old scale and then multiplying by the new one
    /// takes a block at 1.2 times the prefab size back to 1.0 and then, for a new scale of 1.5, to
    /// 1.5. Passing the wrong old scale leaves every block at the wrong size.
    /// </summary>
    private void UpdatePokemonBlockScale(float newBlockScale, float oldBlockScale = 1)
    {
        foreach (var go in _pokemonPool)
            go.transform.localScale = new Vector3(go.transform.localScale.x/oldBlockScale,
                go.transform.localScale.y/oldBlockScale, 1);
        foreach (var go in _pokemonPool)
            go.transform.localScale = new Vector3(go.transform.localScale.x*newBlockScale,
                go.transform.localScale.y*newBlockScale, 1);
    }

    /// <summary>
    /// Applies a touch made on the other device to the block at that row and column, and returns
    /// that block's result.
    /// </summary>
    public bool RemoteTouch(int row, int col, bool touchState)
    {
        var pokemonController = FindPokemonController(row, col);
        return pokemonController.RemoteTouch(touchState);
    }

    public void SendTouch(int row, int col, bool touchState)
    {
        _multiplayerController.SendRemoteTouchMessage(row, col, touchState);
    }

    /// <summary>
    /// Replays a match check decided on the other device. Both positions are looked up locally and
    /// checked in a fresh list, so the local selection lists stay untouched.
    /// </summary>
    public void CheckTouchedPokemonFromHost(Point pos1, Point pos2, bool fromHost)
    {
        var pokemonController1 = FindPokemonController(pos1.X, pos1.Y);
        var pokemonController2 = FindPokemonController(pos2.X, pos2.Y);
        var list = new List<PokemonBlockController>();
        list.Add(pokemonController1);
        list.Add(pokemonController2);
        CheckListTouchedPokemon(list);
    }

    /// <summary>
    /// Duplicate adds are ignored, so touching the same block twice does not fill both slots.
    /// </summary>
    public void AddTouchedPokemon(PokemonBlockController pokemon)
    {
        if (!_touchedPokemon.Contains(pokemon))
            _touchedPokemon.Add(pokemon);
    }

    public void AddRemoteTouchedPokemon(PokemonBlockController pokemon)
    {
        if (!_remoteTouchedPokemon.Contains(pokemon))
            _remoteTouchedPokemon.Add(pokemon);
    }

    public void RemoveTouchedPokemon(PokemonBlockController pokemon)
    {
        _touchedPokemon.Remove(pokemon);
    }

    public void RemoveRemoteTouchedPokemon(PokemonBlockController pokemon)
    {
        _remoteTouchedPokemon.Remove(pokemon);
    }

    /// <summary>
    /// Sends the first two selected positions to the other device before checking, so both sides
    /// run the same check; the check then consumes those two entries.
    /// </summary>
    public void CheckTouchedPokemon()
    {
        //If remotecontroller exsist, syn the check process
        if (_touchedPokemon.Count > 1 && _multiplayerController != null)
            _multiplayerController.SendListTouchedPokemonMessage(_touchedPokemon[0].Position, _touchedPokemon[1].Position, true);
        
        CheckListTouchedPokemon(_touchedPokemon);
    }

    /// <summary>
    /// Same as CheckTouchedPokemon for the remote list; the message is sent with the flag false,
    /// and the match is drawn with the grey line.
    /// </summary>
    public void CheckRemoteTouchedPokemon()
    {
        //If remotecontroller exsist, syn the check process
        if (_remoteTouchedPokemon.Count >1 && _multiplayerController != null)
            _multiplayerController.SendListTouchedPokemonMessage(_remoteTouchedPokemon[0].Position, _remoteTouchedPokemon[1].Position, false);

        CheckListTouchedPokemon(_remoteTouchedPokemon, true);
    }

    /// <summary>
    /// Takes and removes the first two entries of the given list, so the caller's list shrinks by
    /// two on each call. A non-empty path from CheckPossibleMove counts as a match: the time bar
    /// animation is triggered, the line is drawn, 20 points are added and removal is scheduled
    /// after MatchedPokemonTimeDelay. With no path, both blocks are reset. With fewer than two
    /// entries, only the press sound plays.
    /// </summary>
    private void CheckListTouchedPokemon(List<PokemonBlockController> list, bool useGreyLine = false)
    {
        if (list.Count > 1)
        {
            var pokemon1 = list[0];
            list.RemoveAt(0);
            var pokemon2 = list[0];
            list.RemoveAt(0);

            var connectedLinePoints = CheckPossibleMove(pokemon1.Position, pokemon2.Position);
            if (connectedLinePoints.Count > 0) //Return possible way of connection
            {
                _timeBarController.setAnimTime();
                DrawConnectedLine(connectedLinePoints, useGreyLine);
                _scoreAreaController.ScoreUp(20);
                StartCoroutine(DestroyMachtedPokemons(pokemon1, pokemon2, MatchedPokemonTimeDelay));
                if (SettingsManager.SoundEffectSetting)
                    AudioSource.PlayClipAtPoint(SuccessfullMatchClip, Vector3.zero, 0.4f);
            }
            else
            {
                if (SettingsManager.SoundEffectSetting)
                    AudioSource.PlayClipAtPoint(FailMatchClip, Vector3.zero, 1f);
                pokemon1.ResetPokemonState();
                pokemon2.ResetPokemonState();
            }
        }
        else
        {
            Debug.Log("BLOCK");
            if (SettingsManager.SoundEffectSetting)
                AudioSource.PlayClipAtPoint(BlockPressedClip, Vector3.zero, 1f);
        }
    }

    /// <summary>
    /// Runs after the line delay. Both cells are zeroed before the slide rule runs, so CountSpace
    /// sees them as empty, and _listPokemon drops them, so FindPokemonController cannot move a
    /// removed block. The board is saved after sliding and checked 0.15 s later.
    /// </summary>
    private IEnumerator DestroyMachtedPokemons(PokemonBlockController first, PokemonBlockController second,
        float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        ClearSuggestions(first, second);
        RemovePokemonFromMap(first);
        RemovePokemonFromMap(second);
        _zeroCount += 2;

        #region Fix Map

        // Type 0 (level 1) has no case here and leaves the board as it is.
        switch (_logicType)
        {
            // Type 1 drops every block to the lowest free row of its column; type 2 pushes every
            // row against column 1.
            case 1:
                MoveDown(1, _pokeMapWidth - 2);
                break;
            case 2:
                MoveLeft(1, _pokeMapHeight - 2);
                break;
            case 3:
                MoveToBorderVertically();
                break;
            case 4:
                MoveToBorderHorizontally();
                break;
            case 5:
                MoveToCenterVertically();
                break;
            case 6:
                MoveToCenterHorizontally();
                break;
            case 7:
                LeftGoDownRightGoUp();
                break;
            case 8:
                BottomMoveRightTopGoLeft();
                break;
            // Types 9 and 10 choose the order of their two passes from whether the removed pair
            // shared a row.
            case 9:
                MoveToBorderWithAllDirection(first.Position, second.Position);
                break;
            case 10:
                MoveToCenterFromAllDirection(first.Position, second.Position);
                break;
        }

        #endregion

        SaveGame();

        StartCoroutine(CheckMapClearedOrCantMove(.15f));
    }

    /// <summary>
    /// Frees one block: it is removed from _listPokemon, its cell is zeroed and its state is reset.
    /// Deactivation goes through HideObject, which returns the block to the pool after the
    /// coroutine's wait. The caller updates _zeroCount.
    /// </summary>
    private void RemovePokemonFromMap(PokemonBlockController pokemon)
    {
        _listPokemon.Remove(pokemon);
        StartCoroutine(HideObject(pokemon.gameObject));
        _pokeMap[pokemon.Position.X, pokemon.Position.Y] = 0;
        pokemon.ResetPokemonState();
    }

    /// <summary>
    /// A fully zero board ends the level, or freezes a remote board. Otherwise, when no pair can
    /// connect, a local game spends one reborn to reshuffle, rebuild the blocks, save and sync.
    /// With no reborns left it goes to GameOver, or freezes a remote board. A remote board with
    /// reborns left is not changed here.
    /// </summary>
    IEnumerator CheckMapClearedOrCantMove(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        if (_zeroCount == _pokeMapWidth * _pokeMapHeight)
        {
            if (IsRemoteGame)
                PokemonBlockController.Freeze = true;
            else
                MapCleared(Level, _scoreAreaController.Score, _timeBarController.GetRemainingTime());
        }
           
        else
        {
            if (!CheckAvailableMap()) // Map can't move and pokemon can't pair to each other
            {
                if (_rebornController.RebornCount > 0) // Re-born
                {
                    if (!IsRemoteGame)
                    {
                        _rebornController.RebornCount--;

                        // RearrangeMap only shuffles values among occupied cells, so
                        // RearrangePokemon has to rebuild the block objects to match.
                        RearrangeMap(); // Re-born by re-arrange map's content
                        RearrangePokemon();
                        SaveGame();

                        //If remotecontroller exsist, syn the reborn process
                        if(_multiplayerController != null)
                            _multiplayerController.SendSynchronizeMessage();
                    }
                }
                else
                {
                    if (IsRemoteGame)
                        PokemonBlockController.Freeze = true;
                    else
                        GameOver();
                }
                    
            }
        }
    }

    /// <summary>
    /// Guarded by IsPopupShow, so a call while a popup is up does nothing. The level argument is
    /// sent to the other device, but the victory check uses the local Level. Level 11 shows the
    /// victory popup. Any other level shows the completion popup and saves, and that saved all-zero
    /// board makes LoadGame advance the level.
    /// </summary>
    public void MapCleared(int level, int score, int bonusTime, bool hideContinue=false)
    {
        if (!IsPopupShow())
        {
            _timeBarController.StopTimer();
            if (_multiplayerController != null)
                _multiplayerController.SendEndLevelMessage(level, score, bonusTime, true);
            if (Level == 11)
            {
                ShowVictoryLayer(score, bonusTime);
            }
            else
            {
                ShowWinLayer(level, score, bonusTime, hideContinue);
                SaveGame();
            }

            TrackingService.AnalyticLogEvents("GameData", "PassLevel", string.Format("Level {0}", _level), 1);
            TrackingService.AnalyticLogEvents("GameData", "PassLevelTime", string.Format("Level {0}", _level), _timeBarController.GetPlayTime());

            StartCoroutine(ShowPopupAdsWithDelay(ShowPopupDelayTime));
        }
    }

    private void ShowWinLayer(int level, int score, int bonusTime, bool hideContinue)
    {
        var winLayer = _sceneManager.InstantiatePopup(CompleteLayer);
        if (winLayer != null)
        {
            var completedLevelLayerController = winLayer.GetComponent<CompletedLevelLayerController>();
            completedLevelLayerController.SetInfo(level, score, bonusTime, hideContinue);
        }
    }

    private void ShowVictoryLayer(int score, int bonusTime)
    {
        var victroyLayer = _sceneManager.InstantiatePopup(VictoryLayer);
        if (victroyLayer != null)
        {
            var victoryLayerController = victroyLayer.GetComponent<VictoryLayerController>();
            victoryLayerController.SetInfo(score, bonusTime);
        }
    }

    /// <summary>
    /// Draws distinct random indices below the ListBackgrounds length by redrawing on repeats;
    /// asking for 3 from 5 sprites keeps drawing until three different values appear.
    /// </summary>
    private void InitListPokemonIndex(int numberOfPokemonSpecies)
    {
        print("InitListPokemonIndex: " + numberOfPokemonSpecies);
        _listPokemonIndex = new List<int>();
        for (var i = 0; i < numberOfPokemonSpecies; i++)
        {
            var index = Random.Range(0, ListBackgrounds.Count());
            if (_listPokemonIndex.Contains(index))
            {
                i--;
                continue;
            }
            _listPokemonIndex.Add(index);
        }
    }

    /// <summary>
    /// Turns every non-zero interior cell into a pooled block with the sprite at map value minus
    /// one. CheckAvailableMap runs at the end so _suggestPokemon matches the new board, and then
    /// blocks are unfrozen. _listPokemon should be emptied first with ClearPokemon, or the old
    /// blocks stay listed.
    /// </summary>
    public void ArrangePokemonBlocks()
    {
        #region Optimize

        for (var i = 1; i < _pokeMapHeight - 1; i++) //Y
        {
            for (var j = 1; j < _pokeMapWidth - 1; j++) //X
            {
                if (_pokeMap[i, j] == 0) continue;

                var go = GetPokemon();

                go.GetComponent<PokemonBlockController>().SetBackgroundSprite(BackgroundFolder);
                go.transform.position = new Vector3(ConvertMapToScreenX(j), ConvertMapToScreenY(i), -2);
                var pController = go.GetComponent<PokemonBlockController>();
                var backgroundIndex = _pokeMap[i, j] - 1;

				// ListPokemons needs at least as many entries as the species in use, since the
				// species count is capped only by ListBackgrounds.
				if (EcoTools.show_popup)
					pController.SetPokemon(backgroundIndex, ListPokemons[backgroundIndex]);
				else
					pController.SetPokemon(backgroundIndex, ListBackgrounds[backgroundIndex]);

                pController.Position = new Point(i, j);
                // The value passed rises toward lower rows: on a 9x18 map, cell (1,1) gets
                // (9-1)*18+0 = 144 and cell (7,16) gets 2*18+15 = 51.
                var posinLayer = (_pokeMapHeight - i)*_pokeMapWidth + j - 1;
                pController.SetOrderInLayer(posinLayer);
                _listPokemon.Add(pController);
            }
        }

        #endregion

        CheckAvailableMap();
        PokemonBlockController.Freeze = false;
    }

    /// <summary>
    /// Sets the grid size by mode and takes the larger block scale that still fits both the screen
    /// width and a share of the screen height. For Normal, widthScale = width/(BlockWidth*17) and
    /// heightScale = 0.8*height/7, and the smaller of the two wins. A new grid is allocated, so any
    /// map already held is discarded.
    /// </summary>
    private void InitMapParameters()
    {
        var height = ScreenUtility.GetHeight();
        var width = ScreenUtility.GetWidth();
        const float pokemonBlockSideLength = 1;
        var deviceHeight = Screen.height;

        if (CurrentGameMode == GameModeEnum.Normal)
        {
            _pokeMapHeight = NormalMapHeight;
            _pokeMapWidth = NormalMapWidth;
            var widthScale = width/(BlockWidth*(NormalMapWidth - 1));
            var heightScale = height*(0.8f)/((_pokeMapHeight - 2)*pokemonBlockSideLength);
            _blockScale = Math.Min(widthScale, heightScale);
        }
        else
        {
            _pokeMapHeight = HardMapHeight;
            _pokeMapWidth = HardMapWidth;
            var widthScale = width/(BlockWidth*(HardMapWidth - 2));
            var heightScale = height*(0.85f)/((_pokeMapHeight - 2)*pokemonBlockSideLength);
            _blockScale = Math.Min(widthScale, heightScale);
        }

        _pokeMap = new int[_pokeMapHeight, _pokeMapWidth];
        CalculateMapCenterParams();
        ClearMap();
        Debug.Log(string.Format("Map size: {0} - {1}", _pokeMapHeight, _pokeMapWidth));
    }

    /// <summary>
    /// Odd height 9 gives bottom (9-1)/2 = 4 and top 5; even width 18 gives left 18/2-1 = 8 and
    /// right 9. Top and right are always one past bottom and left.
    /// </summary>
    private void CalculateMapCenterParams()
    {
        if (_pokeMapHeight%2 == 0)
            _mapCenterBottom = _pokeMapHeight/2 - 1;
        else
            _mapCenterBottom = (_pokeMapHeight - 1)/2;
        _mapCenterTop = _mapCenterBottom + 1;

        if (_pokeMapWidth%2 == 0)
            _mapCenterLeft = _pokeMapWidth/2 - 1;
        else
            _mapCenterLeft = (_pokeMapWidth - 1)/2;
        _mapCenterRight = _mapCenterLeft + 1;
    }

    private void ClearMap()
    {
        for (var i = 0; i < _pokeMapHeight; i++)
            for (var j = 0; j < _pokeMapWidth; j++)
                _pokeMap[i, j] = 0;
    }

    private string GetSaveGamePath()
    {
        return PathUtility.Combine(Application.persistentDataPath, SaveFileName);
    }

    /// <summary>
    /// Skips saving for a remote board, for a negative reborn count or time, and for a level-1
    /// board with no pair removed yet, whose zero count equals the border size. Because &amp;&amp;
    /// binds tighter than ||, that border test applies only on level 1.
    /// </summary>
    public void SaveGame()
    {
        if (IsRemoteGame) return;
        if (_rebornController.RebornCount < 0 || _timeBarController.GetRemainingTime() < 0 || _zeroCount ==( _pokeMapHeight+_pokeMapWidth-2)*2 && Level == 1)
            return;
        var savePath = GetSaveGamePath();

        var data = new SaveGameState
        {
            Level = Level,
            Map = _pokeMap,
            MapHeight = _pokeMapHeight,
            MapWidth = _pokeMapWidth,
            BlockScale = _blockScale,
            NumberOfPokemonSpecies = _numberOfPokemonSpecies,
            RebornCount = _rebornController.RebornCount,
            Score = _scoreAreaController.Score,
            Time = _timeBarController.GetRemainingTime(),
            ZeroCount = _zeroCount
        };

        // FileMode.Create replaces any earlier save.
        using (var file = new FileStream(savePath, FileMode.Create))
        using (var writer = new BinaryWriter(file))
        {
            WriteSaveGameState(writer, data);
        }
        print("Save game");
    }

    /// <summary>
    /// Binary layout: Level, height, width, then height*width map cells row by row, the block scale
    /// as a float, species count, reborn count, score, remaining time and zero count.
    /// ReadSaveGameState reads the same order, so any change must be made in both methods.
    /// </summary>
    private static void WriteSaveGameState(BinaryWriter writer, SaveGameState data)
    {
        writer.Write(data.Level);
        writer.Write(data.MapHeight);
        writer.Write(data.MapWidth);
        for (var i = 0; i < data.MapHeight; i++)
            for (var j = 0; j < data.MapWidth; j++)
                writer.Write(data.Map[i, j]);
        writer.Write(data.BlockScale);
        writer.Write(data.NumberOfPokemonSpecies);
        writer.Write(data.RebornCount);
        writer.Write(data.Score);
        writer.Write(data.Time);
        writer.Write(data.ZeroCount);
    }

    /// <summary>
    /// A short or corrupt file throws while reading here, and LoadGame catches the exception and
    /// reports failure.
    /// </summary>
    private static SaveGameState ReadSaveGameState(BinaryReader reader)
    {
        var data = new SaveGameState
        {
            Level = reader.ReadInt32(),
            MapHeight = reader.ReadInt32(),
            MapWidth = reader.ReadInt32()
        };
        data.Map = new int[data.MapHeight, data.MapWidth];
        for (var i = 0; i < data.MapHeight; i++)
            for (var j = 0; j < data.MapWidth; j++)
                data.Map[i, j] = reader.ReadInt32();
        data.BlockScale = reader.ReadSingle();
        data.NumberOfPokemonSpecies = reader.ReadInt32();
        data.RebornCount = reader.ReadInt32();
        data.Score = reader.ReadInt32();
        data.Time = reader.ReadInt32();
        data.ZeroCount = reader.ReadInt32();
        return data;
    }

    /// <summary>
    /// Restores the map, size, mode, scale and counters from the save, inferring the mode from the
    /// height (11 means Hard). A saved time of zero or less counts as no save, and any exception
    /// returns false. Block objects are not built here; ResumeGame does that later when
    /// _listPokemon is empty.
    /// </summary>
    public bool LoadGame()
    {
        var fullPath = GetSaveGamePath();
        if (File.Exists(fullPath))
        {
            try
            {
                using (var file = File.Open(fullPath, FileMode.Open))
                using (var reader = new BinaryReader(file))
                {
                    var data = ReadSaveGameState(reader);
                    if (data == null)
                        return false;
                    if (data.Time <= 0)
                        return false;

                    // The map is cloned, so _pokeMap does not share the array produced by the
                    // reader.
                    _pokeMap = (int[,]) data.Map.Clone();
                    _pokeMapHeight = data.MapHeight;
                    _pokeMapWidth = data.MapWidth;
                    CalculateMapCenterParams();
                    CurrentGameMode = _pokeMapHeight == HardMapHeight ? GameModeEnum.Hard : GameModeEnum.Normal;
                    _blockScale = data.BlockScale;
                    _numberOfPokemonSpecies = data.NumberOfPokemonSpecies;
                    _zeroCount = data.ZeroCount;

                    Level = data.Level;
                    GameObject.Find("Level").GetComponent<TextMesh>().text = "Level " + Level;
                    InitMaxTime();
                    _timeBarController.SetRemainingTime(data.Time);
                    _rebornController.RebornCount = data.RebornCount;
                    _scoreAreaController.Score = data.Score;
                    // A save written right after clearing a level holds an all-zero board, and
                    // loading it moves on. Level 11 wraps to 1 with the default reborns, any other
                    // level gains one level and one reborn, and a fresh map and full time are set.
                    if (_zeroCount == _pokeMapHeight*_pokeMapWidth)
                    {
                        Level = Level == 11 ? 1 : Level + 1;
                        GameObject.Find("Level").GetComponent<TextMesh>().text = "Level " + Level;
                        _rebornController.RebornCount = Level == 1 ? RebornController.DefaultRebornCount : _rebornController.RebornCount + 1;
                        GenerateMap();
                        _timeBarController.ResetTime();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        return false;
    }

    public bool HasSaveGame()
    {
        var savePath = GetSaveGamePath();
        return File.Exists(savePath);
    }

    private void DeleteSavedGame()
    {
        var saveFilePath = PathUtility.Combine(Application.persistentDataPath, SaveFileName);
        if (File.Exists(saveFilePath))
            File.Delete(saveFilePath);
    }

    /// <summary>
    /// Fills the interior with an even count of each species. Normal has 112 cells, giving 28
    /// species, 56 pairs and 56/28*2 = 4 copies of each with no remainder. Hard with 30 species has
    /// 144 cells: 4 copies each plus 72 % 30 * 2 = 24 extra values (two each of species 1 to 12),
    /// 144 in all. The border ring is counted as zeros up front.
    /// </summary>
    public void GenerateMap()
    {
        var totalMapPosition = (_pokeMapHeight - 2)*(_pokeMapWidth - 2);
        _zeroCount = (_pokeMapHeight + _pokeMapWidth - 2)*2;
        _numberOfPokemonSpecies = totalMapPosition/4;

        if (_numberOfPokemonSpecies > ListBackgrounds.Count())
            _numberOfPokemonSpecies = ListBackgrounds.Count();

        print(string.Format("number of Pokemon species: {0}", _numberOfPokemonSpecies));

        var remainingPokemon = (totalMapPosition/2)%_numberOfPokemonSpecies*2;
        var multiplierAmount = (totalMapPosition/2)/_numberOfPokemonSpecies*2;

        var pokemonSpeciesList = new List<int>();
        for (var i = 0; i < multiplierAmount; i++)
        {
            for (var j = 1; j <= _numberOfPokemonSpecies; j++)
            {
                pokemonSpeciesList.Add(j);
            }
        }

        for (var i = 0; i < remainingPokemon; i += 2)
        {
            pokemonSpeciesList.Add(i/2 + 1);
            pokemonSpeciesList.Add(i/2 + 1);
        }

        var listChecker = new List<Point>();

        #region Fill pokemon species into map

        // Values are drawn at random without replacement, so each interior cell gets exactly one
        // value and the list ends empty.
        for (var i = 1; i < _pokeMapHeight - 1; i++)
        for (var j = 1; j < _pokeMapWidth - 1; j++)
        {
            var randIndex = Random.Range(0, pokemonSpeciesList.Count);
            _pokeMap[i, j] = pokemonSpeciesList[randIndex];
            pokemonSpeciesList.RemoveAt(randIndex);
            listChecker.Add(new Point(i, j));
        }

        #endregion

        // A board with no connectable pair is reshuffled. Adjacent equal pairs are then limited to
        // 4 percent of the cells, for example ceil(112*0.04) = 5 pairs on Normal.
        if (!CheckAvailableMap(listChecker))
            RearrangeMap();

        LimitNeighborPaired(Mathf.CeilToInt((_pokeMapHeight - 2) * (_pokeMapWidth - 2) * 4f / 100)); //  4 percent
    }

    /// <summary>
    /// Keeps at most limit adjacent equal pairs. Each pair past the limit has its first cell
    /// swapped with a random interior cell, then the count is redone by recursion until it fits.
    /// Integer Random.Range excludes its upper bound, so swap targets lie in rows 1 to height-3 and
    /// columns 1 to width-3.
    /// </summary>
    private void LimitNeighborPaired(int limit)
    {
        print("LimitNeighborPaired " + limit);
        var neighborPairedList = CountNeighborPaired();
        print("CountNeighborPaired " + neighborPairedList.Count/2);
        if (neighborPairedList.Count > limit*2)
        {
            for (var i = limit*2; i < neighborPairedList.Count; i += 2)
            {
                var randomX = Random.Range(1, _pokeMapHeight - 2);
                var randomY = Random.Range(1, _pokeMapWidth - 2);
                SwapValue(neighborPairedList[i], new Point(randomX, randomY));
            }
            LimitNeighborPaired(limit);
        }
    }

    /// <summary>
    /// Returns points two at a time, each pair being a cell and an equal neighbour in the next row
    /// or the next column. A cell already listed as a partner is skipped as a starting cell, and a
    /// cell equal to both neighbours adds two pairs.
    /// </summary>
    private List<Point> CountNeighborPaired()
    {
        var listValues = new List<Point>();
        for (var i = 1; i < _pokeMapHeight - 1; i++)
        {
            for (var j = 1; j < _pokeMapWidth - 1; j++)
            {
                var point = new Point(i, j);
                if (listValues.Contains(point) == false)
                {
                    if (_pokeMap[i, j] == _pokeMap[i + 1, j])
                    {
                        listValues.Add(point);
                        listValues.Add(new Point(i + 1, j));
                    }
                    if (_pokeMap[i, j] == _pokeMap[i, j + 1])
                    {
                        listValues.Add(point);
                        listValues.Add(new Point(i, j + 1));
                    }
                }
            }
        }
        return listValues;
    }

    private void SwapValue(Point p1, Point p2)
    {
        var goc = _pokeMap[p1.X, p1.Y];
        _pokeMap[p1.X, p1.Y] = _pokeMap[p2.X, p2.Y];
        _pokeMap[p2.X, p2.Y] = goc;
    }

    /// <summary>
    /// Shuffles values among the occupied interior cells only, leaving the empty cells where they
    /// are, and repeats by recursion until CheckAvailableMap finds a connectable pair. It changes
    /// only _pokeMap, so the block objects must be rebuilt afterwards.
    /// </summary>
    public void RearrangeMap()
    {
        var pokemonSpeciesList = new List<int>();
        var listChecker = new List<Point>();
        for (var i = 1; i < _pokeMapHeight - 1; i++)
        for (var j = 1; j < _pokeMapWidth - 1; j++)
            if (_pokeMap[i, j] != 0)
            {
                pokemonSpeciesList.Add(_pokeMap[i, j]);
                listChecker.Add(new Point(i, j));
            }

        print("Rearrange map: " + pokemonSpeciesList.Count);

        foreach (var point in listChecker)
        {
            var randIndex = Random.Range(0, pokemonSpeciesList.Count);
            _pokeMap[point.X, point.Y] = pokemonSpeciesList[randIndex];
            pokemonSpeciesList.RemoveAt(randIndex);
        }

        if (!CheckAvailableMap(listChecker))
            RearrangeMap();
    }

    public void RearrangePokemon()
    {
        ClearPokemon();
        ArrangePokemonBlocks();
    }

    /// <summary>
    /// Deactivates every listed block, which returns it to the pool, and empties the list.
    /// </summary>
    public void ClearPokemon()
    {
        foreach (var pokemon in _listPokemon)
        {
            pokemon.gameObject.SetActive(false);
        }
        _listPokemon.Clear();
    }

    /// <summary>
    /// Max time equals the number of interior cells: 112 on Normal and 144 on Hard.
    /// </summary>
    private void InitMaxTime()
    {
        var totalMapPosition = (_pokeMapHeight - 2)*(_pokeMapWidth - 2);
        _timeBarController.SetMaxTime(totalMapPosition);
    }

    public void CheckBackgroundMusic()
    {
        var audioScource = transform.GetComponent<AudioSource>();
        if (SettingsManager.BackgroundMusicSetting && SettingsManager.EnableGameMusic)
            audioScource.Play();
        else
            audioScource.Stop();
    }

    public void ResetTimer()
    {
        _timeBarController.ResetTime();
        _timeBarController.StartTimer();
    }

    /// <summary>
    /// Level 11 wraps to 1 and resets reborns to the default; other levels add one reborn. A new
    /// map is then generated at the current size and built into blocks, the timer is reset and the
    /// board is synced.
    /// </summary>
    public void NextLevel()
    {
        if (Level == 11)
        {
            Level = 1;
            _rebornController.RebornCount = RebornController.DefaultRebornCount;
        }
        else
        {
            Level++;
            _rebornController.RebornCount++;
        }
        GameObject.Find("Level").GetComponent<TextMesh>().text = "Level " + Level;

        GenerateMap();
        ArrangePokemonBlocks();
        ResetTimer();

        //If remotecontroller exsist, syn the reborn process
        if (_multiplayerController != null)
            _multiplayerController.SendSynchronizeMessage();
    }

    public void ResetLevel()
    {
        Level = 1;
        GameObject.Find("Level").GetComponent<TextMesh>().text = "Level " + Level;
        _rebornController.RebornCount = RebornController.DefaultRebornCount;
        _scoreAreaController.ResetScore();
    }

    /// <summary>
    /// Nothing happens while blocks are frozen or a popup is up. Blocks are hidden and the timer
    /// stopped before the popup appears, and in multiplayer only the host keeps a Continue button.
    /// </summary>
    public void PauseGame()
    {
        //if popup already show
        if (PokemonBlockController.Freeze || IsPopupShow())
            return;

        //If remotecontroller exsist, syn the pause process
        if (_multiplayerController != null)
            _multiplayerController.SendPauseMessage();

        HideAndFreeze();

        if (_multiplayerController.EnableMultiplayerMode)
        {
            var pauseMultiplayerLayer = _sceneManager.InstantiatePopup(PauseMultiplayerLayer);
            if (pauseMultiplayerLayer != null)
            {
                if (!_multiplayerController.IsHost)
                    pauseMultiplayerLayer.GetComponent<PauseMultiplayerLayerController>().HideContinueButton();
                pauseMultiplayerLayer.GetComponentInChildren<QuitMultiplayerModeButtonController>()
                    .NeedSendLeaveMessage = true;
            }
        }
        else
        {
            _sceneManager.InstantiatePopup(PauseLayer);
        }
        // countPause starts at 0 and is checked before it is incremented, so the video plays on
        // the second, fourth and later even-numbered pauses.
        SaveGame();

        //Show every 2 count
        if (countPause % 2 != 0)
            FindObjectOfType<EcoTools>().ShowVideo();
        countPause++;
    }

    /// <summary>
    /// Freezes input, hides every block and stops the timer; ShowAndWarmUp undoes all three.
    /// </summary>
    public void HideAndFreeze()
    {
        PokemonBlockController.Freeze = true;
        foreach (var pokemon in _listPokemon)
            pokemon.gameObject.SetActive(false);
        _timeBarController.StopTimer();
    }

    public void ShowAndWarmUp()
    {
        PokemonBlockController.Freeze = false;
        foreach (var pokemon in _listPokemon)
            pokemon.gameObject.SetActive(true);
        _timeBarController.ResumeTimer();
    }

    /// <summary>
    /// Unfreezes and shows the blocks again, or builds them when the list is empty, as after
    /// LoadGame. A board with no connectable pair is reshuffled here without spending a reborn.
    /// With needDestroyPopup the popup is removed locally; otherwise the other device is told to
    /// resume.
    /// </summary>
    public void ResumeGame(bool needDestroyPopup = false)
    {
        PokemonBlockController.Freeze = false;

        if (_listPokemon.Count > 0)
            foreach (var pokemonBlockController in _listPokemon)
                pokemonBlockController.gameObject.SetActive(true);
        else
            ArrangePokemonBlocks();

        if (!CheckAvailableMap())
        {
            RearrangeMap();
            RearrangePokemon();
            SaveGame();

            //If remotecontroller exsist, syn the reborn process
            if (_multiplayerController != null)
                _multiplayerController.SendSynchronizeMessage();
        }

        if (needDestroyPopup)
            DestroyCurrentPopup();
        //If remotecontroller exsist, syn resume message
        else if (_multiplayerController != null)
            _multiplayerController.SendResumeMessage();

        _timeBarController.ResumeTimer();
    }

    /// <summary>
    /// A fully zero board means the level was cleared before the popup, so Continue starts the next
    /// level instead of resuming.
    /// </summary>
    public void ContinueGame()
    {
        if (_zeroCount == _pokeMapWidth*_pokeMapHeight)
            NextLevel();
        else
            ResumeGame();
    }

    /// <summary>
    /// Returns the path points that PathFinding.Find gives for the two cells; an empty list means
    /// they cannot be matched.
    /// </summary>
    private List<Point> CheckPossibleMove(Point poke1, Point poke2)
    {
        return PathFinding.Find(_pokeMap, _pokeMapHeight, _pokeMapWidth, poke1, poke2);
    }

    /// <summary>
    /// Tries every pair of active blocks in list order, stops at the first pair with a path and
    /// stores it in _suggestPokemon. With n blocks this makes up to n*(n-1)/2 searches, for example
    /// 6216 for 112 blocks.
    /// </summary>
    private bool CheckAvailableMap()
    {
        _suggestPokemon.Clear();
        for (var x = 0; x < _listPokemon.Count; x++)
        for (var y = x + 1; y < _listPokemon.Count; y++)
        {
            var ways = CheckPossibleMove(_listPokemon[x].Position, _listPokemon[y].Position);
            if (ways.Count > 0)
            {
                _suggestPokemon.Add(_listPokemon[x]);
                _suggestPokemon.Add(_listPokemon[y]);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same pair search over map points instead of blocks. It serves map generation and
    /// shuffling, before any blocks exist, and leaves _suggestPokemon alone.
    /// </summary>
    private bool CheckAvailableMap(List<Point> list)
    {
        for (var x = 0; x < list.Count; x++)
        for (var y = x + 1; y < list.Count; y++)
        {
            var ways = CheckPossibleMove(list[x], list[y]);
            if (ways.Any())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// First reduces the path to its corners by dropping a point when the next one keeps the same
    /// direction. For (1,1),(1,2),(1,3),(2,3), the flag starts true because the first two points
    /// share row 1, (1,2) is dropped, and the turn at (2,3) flips the flag, leaving
    /// (1,1),(1,3),(2,3). Each pair of corners then gets one pooled line segment.
    /// </summary>
    private void DrawConnectedLine(List<Point> linePoints, bool useGreyLine=false)
    {
        //Del corner points to draw straight line
        var connectedLinePoints = new List<Point> {linePoints[0], linePoints[1]};
        var isVertical = linePoints[0].X == linePoints[1].X;
        for (var i = 2; i < linePoints.Count; i++)
        {
            if (isVertical && linePoints[i].X == linePoints[i - 1].X ||
                 !isVertical && linePoints[i].Y == linePoints[i - 1].Y)
                connectedLinePoints.RemoveAt(connectedLinePoints.Count - 1);
            else
                isVertical = !isVertical;
            connectedLinePoints.Add(linePoints[i]);
        }
        //Draw connected line
        for (var i = 0; i < connectedLinePoints.Count - 1; i++)
        {
            var cLine = useGreyLine ? GetGreyConnectedLine() : GetConnectedLine();
            // Each segment is anchored at its start point, stretched through localScale.x and
            // turned to point at the next corner.
            cLine.transform.position = new Vector3(
                ConvertMapToScreenX(connectedLinePoints[i].Y),
                ConvertMapToScreenY(connectedLinePoints[i].X), -5);

            #region Adjust blank row pos (x,y)

            // Points on the empty outer ring are pulled toward the board by a quarter block
            // vertically or an eighth of a block horizontally, and segments touching the ring are
            // shortened by the matching 0.25 or 0.125.
            if (connectedLinePoints[i].X == 0) //top
                cLine.transform.position = new Vector3(cLine.transform.position.x,
                    cLine.transform.position.y + _blockScale/4,
                    cLine.transform.position.z);

            if (connectedLinePoints[i].X == _pokeMapHeight - 1) //bot
                cLine.transform.position = new Vector3(cLine.transform.position.x,
                    cLine.transform.position.y - _blockScale/4,
                    cLine.transform.position.z);

            if (connectedLinePoints[i].Y == 0) //left
                cLine.transform.position = new Vector3(cLine.transform.position.x + _blockScale/2/4,
                    cLine.transform.position.y,
                    cLine.transform.position.z);

            if (connectedLinePoints[i].Y == _pokeMapWidth - 1) //right
                cLine.transform.position = new Vector3(cLine.transform.position.x - _blockScale/2/4,
                    cLine.transform.position.y,
                    cLine.transform.position.z);

            #endregion

            #region Adjust line scale (x,y)

            // When the row changes, the length is the row distance, and a rotation of +90 or -90
            // degrees points the segment toward higher or lower rows.
            if (connectedLinePoints[i].X != connectedLinePoints[i + 1].X) //Vertical line
            {
                float lengthY = Mathf.Abs(connectedLinePoints[i].X - connectedLinePoints[i + 1].X);
                if (connectedLinePoints[i].X == 0 || connectedLinePoints[i].X == _pokeMapHeight - 1 ||
                    connectedLinePoints[i + 1].X == 0 || connectedLinePoints[i + 1].X == _pokeMapHeight - 1) //top | bot
                    lengthY -= 0.25f;
                cLine.transform.localScale = new Vector3(_blockScale*lengthY, cLine.transform.localScale.y,
                    cLine.transform.localScale.z);
                cLine.transform.eulerAngles = connectedLinePoints[i].X < connectedLinePoints[i + 1].X
                    ? new Vector3(0, 0, 90)
                    : new Vector3(0, 0, -90);
            }
            else //Horizontal line
            {
                // When the column changes, the length is the column distance times BlockWidth, and
                // a 180 degree turn about Y flips leftward runs. Going from column 5 to column 2
                // gives 3*0.795 = about 2.39 before scaling.
                var lengthX = Mathf.Abs(connectedLinePoints[i].Y - connectedLinePoints[i + 1].Y)*BlockWidth;
                if (connectedLinePoints[i].Y == 0 || connectedLinePoints[i].Y == _pokeMapWidth - 1 ||
                    connectedLinePoints[i + 1].Y == 0 ||
                    connectedLinePoints[i + 1].Y == _pokeMapWidth - 1) //left |right
                    lengthX -= 0.125f;
                cLine.transform.eulerAngles = connectedLinePoints[i].Y > connectedLinePoints[i + 1].Y
                    ? new Vector3(0, 180, 0)
                    : new Vector3(0, 0, 0);
                cLine.transform.localScale = new Vector3(_blockScale*lengthX,
                    cLine.transform.localScale.y,
                    cLine.transform.localScale.z);
            }

            #endregion

            // Segments return to the pool after MatchedPokemonTimeDelay.
            StartCoroutine(HideObject(cLine, MatchedPokemonTimeDelay));
        }
    }

    /// <summary>
    /// Deactivation is how pooled objects are released, so the next Get call can reuse them.
    /// </summary>
    private IEnumerator HideObject(GameObject go, float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        go.SetActive(false);
    }

    /// <summary>
    /// Counts empty cells from p in one direction, stopping at the first occupied cell or at the
    /// border ring. Left and Down return negative counts and Right and Up positive ones, so the
    /// result can be added to the index directly. For example, a block at row 3, column 5 with
    /// columns 4 and 3 empty and column 2 occupied gives -2 for Left. The center directions move
    /// cells below _mapCenterLeft or _mapCenterBottom up to it, and cells above _mapCenterRight or
    /// _mapCenterTop down to it, never across the middle.
    /// </summary>
    private int CountSpace(Point p, Direction direction)
    {
        var space = 0;
        var loop = true;

        do
        {
            switch (direction)
            {
                case Direction.Left:
                    if (p.Y - Mathf.Abs(space) - 1 > 0 && _pokeMap[p.X, p.Y - Mathf.Abs(space) - 1] == 0)
                    {
                        space--;
                    }
                    else
                        loop = false;
                    break;
                case Direction.Up:
                    if (p.X + Mathf.Abs(space) + 1 < _pokeMapHeight - 1 &&
                        _pokeMap[p.X + Mathf.Abs(space) + 1, p.Y] == 0)
                    {
                        space++;
                    }
                    else
                        loop = false;
                    break;
                case Direction.Right:
                    if (p.Y + Mathf.Abs(space) + 1 < _pokeMapWidth - 1 && _pokeMap[p.X, p.Y + Mathf.Abs(space) + 1] == 0)
                    {
                        space++;
                    }
                    else
                        loop = false;
                    break;
                case Direction.Down:
                    if (p.X - Mathf.Abs(space) - 1 > 0 && _pokeMap[p.X - Mathf.Abs(space) - 1, p.Y] == 0)
                    {
                        space--;
                    }
                    else
                        loop = false;
                    break;
                case Direction.HorizontalCenter:
                    if (p.Y + Mathf.Abs(space) + 1 <= _mapCenterLeft &&
                        _pokeMap[p.X, p.Y + Mathf.Abs(space) + 1] == 0)
                    {
                        space++;
                    }
                    else if (p.Y - Mathf.Abs(space) - 1 >= _mapCenterRight &&
                             _pokeMap[p.X, p.Y - Mathf.Abs(space) - 1] == 0)
                    {
                        space--;
                    }
                    else
                        loop = false;
                    break;
                case Direction.VerticalCenter:
                    if (p.X + Mathf.Abs(space) + 1 <= _mapCenterBottom &&
                        _pokeMap[p.X + Mathf.Abs(space) + 1, p.Y] == 0)
                    {
                        space++;
                    }
                    else if (p.X - Mathf.Abs(space) - 1 >= _mapCenterTop &&
                             _pokeMap[p.X - Mathf.Abs(space) - 1, p.Y] == 0)
                    {
                        space--;
                    }
                    else
                        loop = false;
                    break;
            }
        } while (loop);
        return space;
    }

    #region Helper

    /// <summary>
    ///     Slide to Left
    /// </summary>
    /// <param name="bot"></param>
    /// <param name="top"></param>
    private void MoveLeft(int bot, int top)
    {
        // Clamps the row range to the interior. Columns are scanned left to right from column 2,
        // since column 1 cannot move left, so each block slides after the blocks to its left have
        // settled and every gap in the row closes.
        bot = Mathf.Max(bot, 1);
        top = Mathf.Min(top, _pokeMapHeight - 2);
        for (var i = bot; i <= top; i++)
        {
            for (var j = 2; j < _pokeMapWidth - 1; j++)
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Left);
                if (space == 0) continue;

                // The map is updated before FindPokemonController runs, and the lookup still finds
                // the block at its old position until p.Move shifts it by the same delta; the
                // tween adds the matching world offset.
                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    //Animate
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }
        }
    }

    /// <summary>
    ///     //Slide to Right
    /// </summary>
    /// <param name="bot"></param>
    /// <param name="top"></param>
    private void MoveRight(int bot, int top)
    {
        // Mirror of MoveLeft: columns are scanned right to left, so blocks nearest the right
        // border settle first.
        bot = Mathf.Max(bot, 1);
        top = Mathf.Min(top, _pokeMapHeight - 2);
        for (var i = bot; i <= top; i++)
        {
            for (var j = _pokeMapWidth - 3; j > 0; j--)
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Right);
                if (space == 0) continue;

                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    //Animate
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }
        }
    }

    /// <summary>
    ///     Slide to Top
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    private void MoveUp(int left, int right)
    {
        // Clamps the column range to the interior. Rows are scanned from the top interior row
        // downward, so blocks slide up in order (the row index grows upward on screen).
        left = Mathf.Max(1, left);
        right = Mathf.Min(right, _pokeMapWidth - 2);
        for (var i = left; i <= right; i++)
        {
            for (var j = _pokeMapHeight - 2; j > 0; j--)
            {
                if (_pokeMap[j, i] == 0) continue;
                var space = CountSpace(new Point(j, i), Direction.Up);
                if (space == 0) continue;

                _pokeMap[j + space, i] = _pokeMap[j, i];
                _pokeMap[j, i] = 0;
                var p = FindPokemonController(j, i);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }
        }
    }

    /// <summary>
    ///     //Slide to Down
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    private void MoveDown(int left, int right)
    {
        // Rows are scanned from row 1 upward and CountSpace returns a negative count, so each
        // block moves to a lower row index after the blocks below it have settled.
        left = Mathf.Max(1, left);
        right = Mathf.Min(right, _pokeMapWidth - 2);
        for (var i = left; i <= right; i++)
        {
            for (var j = 1; j < _pokeMapHeight - 1; j++)
            {
                if (_pokeMap[j, i] == 0) continue;
                var space = CountSpace(new Point(j, i), Direction.Down);
                if (space == 0) continue;

                _pokeMap[j + space, i] = _pokeMap[j, i];
                _pokeMap[j, i] = 0;
                var p = FindPokemonController(j, i);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }
        }
    }

    #endregion

    #region Helper Type

    /// <summary>
    /// Packs each half of every row against the middle. The left half is scanned from the column
    /// next to _mapCenterLeft outward, and the right half from the column next to _mapCenterRight
    /// outward, while blocks in the two center columns stay put. On an 18-wide map, a lone block at
    /// column 5 with columns 6 to 8 empty moves by +3 to column 8.
    /// </summary>
    private void MoveToCenterHorizontally()
    {
        for (var i = 1; i < _pokeMapHeight - 1; i++) //Y
        {
            for (var j = _mapCenterLeft - 1; j > 0; j--) //Left
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.HorizontalCenter);
                if (space == 0) continue;

                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time", 
                    PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }

            for (var j = _mapCenterRight + 1; j < _pokeMapWidth - 1; j++) //Right
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.HorizontalCenter);
                if (space == 0) continue;

                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }
        }
    }

    /// <summary>
    /// Same as MoveToCenterHorizontally along columns: the lower half packs up to _mapCenterBottom
    /// and the upper half packs down to _mapCenterTop.
    /// </summary>
    private void MoveToCenterVertically()
    {
        for (var j = 1; j < _pokeMapWidth - 1; j++) //X
        {
            for (var i = _mapCenterBottom - 1; i > 0; i--) //Bot
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.VerticalCenter);
                if (space == 0) continue;

                _pokeMap[i + space, j] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                         PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }

            for (var i = _mapCenterTop + 1; i < _pokeMapHeight - 1; i++) //Top
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.VerticalCenter);
                if (space == 0) continue;

                _pokeMap[i + space, j] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                         PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }
        }
    }

    /// <summary>
    /// Packs the left half (columns 2 to _mapCenterLeft) toward column 1 and the right half (from
    /// the last interior column down to _mapCenterRight) toward the right border, scanning each
    /// half from its border inward.
    /// </summary>
    private void MoveToBorderHorizontally()
    {
        for (var i = 1; i < _pokeMapHeight - 1; i++) //Y
        {
            for (var j = 2; j <= _mapCenterLeft; j++) //Left
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Left);
                if (space == 0) continue;

                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }

            for (var j = _pokeMapWidth - 2; j >= _mapCenterRight; j--) //Right
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Right);
                if (space == 0) continue;

                _pokeMap[i, j + space] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("x", space*BlockWidth*_blockScale, "time",
                       PokemonMoveTime, "easetype", "linear"));
                    p.Move(0, space);
                }
            }
        }
    }

    /// <summary>
    /// Vertical form of the border packing: rows 2 to _mapCenterBottom slide to lower rows, and
    /// rows height-3 down to _mapCenterTop slide to higher rows.
    /// </summary>
    private void MoveToBorderVertically()
    {
        for (var j = 1; j < _pokeMapWidth - 1; j++) //X
        {
            for (var i = 2; i <= _mapCenterBottom; i++) //Bot
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Down);
                if (space == 0) continue;

                _pokeMap[i + space, j] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }

            for (var i = _pokeMapHeight - 3; i >= _mapCenterTop; i--) //Top
            {
                if (_pokeMap[i, j] == 0) continue;
                var space = CountSpace(new Point(i, j), Direction.Up);
                if (space == 0) continue;

                _pokeMap[i + space, j] = _pokeMap[i, j];
                _pokeMap[i, j] = 0;
                var p = FindPokemonController(i, j);
                if (p != null)
                {
                    iTween.MoveAdd(p.gameObject, iTween.Hash("y", space*BlockHeigth*_blockScale, "time",
                        PokemonMoveTime, "easetype", "linear"));
                    p.Move(space, 0);
                }
            }
        }
    }

    /// <summary>
    /// If the removed pair shared a row, the horizontal pass runs first. The second pass works on
    /// the result of the first, so swapping the order can give a different board.
    /// </summary>
    private void MoveToCenterFromAllDirection(Point poke1, Point poke2)
    {
        if (poke1.X == poke2.X)
        {
            MoveToCenterHorizontally();
            MoveToCenterVertically();
        }
        else
        {
            MoveToCenterVertically();
            MoveToCenterHorizontally();
        }
    }

    /// <summary>
    /// Uses the same ordering rule as MoveToCenterFromAllDirection, applied to the border-packing
    /// passes.
    /// </summary>
    private void MoveToBorderWithAllDirection(Point poke1, Point poke2)
    {
        if (poke1.X == poke2.X)
        {
            MoveToBorderHorizontally();
            MoveToBorderVertically();
        }
        else
        {
            MoveToBorderVertically();
            MoveToBorderHorizontally();
        }
    }

    /// <summary>
    /// Columns 1 to _mapCenterLeft drop to lower rows, while columns _mapCenterRight to the last
    /// interior column rise.
    /// </summary>
    private void LeftGoDownRightGoUp()
    {
        MoveDown(1, _mapCenterLeft);
        MoveUp(_mapCenterRight, _pokeMapWidth - 2);
    }

    /// <summary>
    /// Rows _mapCenterTop and above slide left and rows 1 to _mapCenterBottom slide right; here
    /// MoveLeft and MoveRight take row bounds.
    /// </summary>
    private void BottomMoveRightTopGoLeft()
    {
        MoveLeft(_mapCenterTop, _pokeMapHeight - 2);
        MoveRight(1, _mapCenterBottom);
    }

    #endregion

    /// <summary>
    /// Linear search of _listPokemon by row and column. It returns null when no active block is
    /// there, which the move helpers check before animating.
    /// </summary>
    private PokemonBlockController FindPokemonController(int x, int y)
    {
        return
            _listPokemon.Where(pokemonController =>
                pokemonController.Position.X == x && pokemonController.Position.Y == y).FirstOrDefault();
    }

    /// <summary>
    /// Centers the columns: with 18 columns the center is 8.5, so column 1 maps to
    /// -7.5*BlockWidth*_blockScale.
    /// </summary>
    private float ConvertMapToScreenX(float x)
    {
        return (x - (_pokeMapWidth - 1)/2f)*(_blockScale*BlockWidth);
    }

    /// <summary>
    /// Centers the rows with a small offset: for height 9 the center is (9-0.4)/2 = 4.3, so row 1
    /// maps to -3.3*_blockScale and higher rows appear higher on screen.
    /// </summary>
    private float ConvertMapToScreenY(float y)
    {
        return (y - (_pokeMapHeight - 0.4f)/2)*_blockScale;
    }

    /// <summary>
    /// Freezes the board. If the rewarded video is ready, it offers an extra life when no reborns
    /// remain and that reward is unused, and otherwise extra time if that is still unused. When
    /// both have been used or no video is ready, it goes straight to the game-over popup.
    /// </summary>
    public void GameOver(int score = 0, int level = 0)
    {
        if (IsPopupShow())
            return;

        PokemonBlockController.Freeze = true;

        if (EcoTools.isUnityAds && Advertisement.IsReady("rewardedVideo"))
        {
            if (_rebornController.RebornCount <= 0 && !isBonusLife)
            {
                _sceneManager.InstantiatePopup(BonusLife);
            }
            else if (!isBonusTime)
            {
                _sceneManager.InstantiatePopup(BonusLayer);
            }
            else
            {
                CancelRewardedAd();
            }
        }
        else
            CancelRewardedAd();
    }

    /// <summary>
    /// Grants 120 on the time bar once per game and unfreezes the blocks.
    /// </summary>
    public void VideoBonusTime()
    {
        isBonusTime = true;
        PokemonBlockController.Freeze = false;
        _timeBarController.SetRemainingTime(120);
    }

    /// <summary>
    /// Adds two reborns and spends one on an immediate reshuffle, leaving the count one higher than
    /// before; the board is then rebuilt and saved.
    /// </summary>
    public void VideoBonusLife()
    {
        isBonusLife = true;
        PokemonBlockController.Freeze = false;
        _rebornController.RebornCount+=2;
        _rebornController.RebornCount--;
        RearrangeMap();
        RearrangePokemon();
        SaveGame();
    }

    /// <summary>
    /// Ends the game: it shows the game-over popup with score and level, records the score, deletes
    /// the save so Continue cannot resume a lost game, and schedules an ad two seconds later.
    /// </summary>
    public void CancelRewardedAd()
    {
        var gameOverLayer = _sceneManager.InstantiatePopup(GameOverLayer);
        if (gameOverLayer != null)
            gameOverLayer.GetComponent<GameOverLayerController>()
                .SetInfo(_scoreAreaController.Score, Level);

        SaveScore();

        DeleteSavedGame();

        StartCoroutine(ShowPopupAdsWithDelay(ShowPopupDelayTime));
    }

    public void SaveScore()
    {
        //If player doesn't have any score, don't save
        var currentScore = _scoreAreaController.Score;
        if (currentScore > 0)
            ScoreManager.SaveScore(currentScore);
    }

    /// <summary>
    /// Starts a flashing hint only when CheckAvailableMap has stored a pair and no hint is running;
    /// an ad is shown each time a hint starts.
    /// </summary>
    public void Suggest()
    {
        if (_isSuggestion) return;
        if (_suggestPokemon.Count == 2)
        {
            _isSuggestion = true;
            StartCoroutine(FlashPKM());
            FindObjectOfType<EcoTools>().ShowAds();

        }
    }

    /// <summary>
    /// Toggles the highlight every half second while _isSuggestion stays true. The count checks
    /// cover ClearSuggestions emptying the list between waits.
    /// </summary>
    IEnumerator FlashPKM()
    {
        while (_isSuggestion)
        {
            if(_suggestPokemon.Count > 0)
            {
                _suggestPokemon[0].HighlightPokemon();
                _suggestPokemon[1].HighlightPokemon();
            }
            yield return new WaitForSeconds(.5f);
            if(_suggestPokemon.Count > 0)
            {
                _suggestPokemon[0].UnhighlightPokemon();
                _suggestPokemon[1].UnhighlightPokemon();
            }
            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Stops a running hint when a pair is matched. Hint blocks that are not part of the matched
    /// pair are unhighlighted, and matched ones are skipped because they are being removed. Setting
    /// _isSuggestion to false ends FlashPKM at its next loop check.
    /// </summary>
    public void ClearSuggestions(PokemonBlockController first, PokemonBlockController second)
    {
        if (!_isSuggestion) return;

        if (_suggestPokemon[0] != first && _suggestPokemon[0] != second)
            _suggestPokemon[0].UnhighlightPokemon();
        if (_suggestPokemon[1] != first && _suggestPokemon[1] != second)
            _suggestPokemon[1].UnhighlightPokemon();
        _suggestPokemon.Clear();

        _isSuggestion = false;
    }

    /// <summary>
    /// Writes the grid to the debug log, one line per row.
    /// </summary>
    private void PrintMap()
    {
        for (var i = 0; i < _pokeMapHeight; i++)
        {
            var k = string.Empty;
            for (var j = 0; j < _pokeMapWidth; j++)
            {
                k += _pokeMap[i, j] + " ";
            }
            Debug.Log(k);
        }
    }

    /// <summary>
    /// Adjusts the camera size and this object's vertical scale for screens whose height-to-width
    /// ratio is within 0.1 of 3:2 or 4:3; other ratios keep the scene's defaults. A resolution 1024
    /// high and 768 wide gives 1.33 and takes the 4:3 branch.
    /// </summary>
    private void ConfigCameraAndBackground()
    {
        var currentAspectRatio = Screen.currentResolution.height*1.0f/Screen.currentResolution.width;
        //2:3
        if (Mathf.Abs(currentAspectRatio - 3.0f/2) < .1f)
        {
            Camera.main.orthographicSize = 5;
            transform.localScale = new Vector3(1, 1.15f, 1);
        }
        //3:4
        if (Mathf.Abs(currentAspectRatio - 4.0f/3) < .1f)
        {
            Camera.main.orthographicSize = 6;
            transform.localScale = new Vector3(1, 1.5f, 1);
        }
    }

    /// <summary>
    /// A popup counts as shown when any object tagged PopupLayer exists; several methods use this
    /// to avoid stacking popups.
    /// </summary>
    private bool IsPopupShow()
    {
        var popupLayer = GameObject.FindGameObjectWithTag("PopupLayer");
        return popupLayer != null;
    }

    /// <summary>
    /// Destroys the object that FindGameObjectWithTag returns for the PopupLayer tag.
    /// </summary>
    private void DestroyCurrentPopup()
    {
        var popupLayer = GameObject.FindGameObjectWithTag("PopupLayer");
        if (popupLayer != null)
            Destroy(popupLayer);
    }

    /// <summary>
    /// Saves before quitting; SaveGame can still skip under its own conditions.
    /// </summary>
    public void ExitGame()
    {
        SaveGame();
        Application.Quit();
    }

    IEnumerator ShowPopupAdsWithDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        FindObjectOfType<EcoTools>().ShowAds();
    }

    /// <summary>
    /// Returns the live grid rather than a copy, so writes through it change the board without
    /// updating the blocks or _zeroCount.
    /// </summary>
    public int[,] GetMap()
    {
        return _pokeMap;
    }

    /// <summary>
    /// Clears the blocks and any popup, then ShowMenu reloads the save if one exists; the game is
    /// marked local afterwards.
    /// </summary>
    public void ReturnToMenu()
    {
        ClearPokemon();
        DestroyCurrentPopup();
        ShowMenu();
        IsRemoteGame = false;
    }

    /// <summary>
    /// Pre-creates one block per interior cell and three line segments; the Get methods grow the
    /// pools when they run out.
    /// </summary>
    private void InitPool(int pokemonNumber)
    {
        for (var count = 0; count < pokemonNumber; count++)
            InitPokemon();
        for (var count = 0; count < 3; count++)
            InitConnectedLine();
    }

    #region Init Pool

    /// <summary>
    /// New blocks take the current _blockScale, and UpdatePokemonBlockScale corrects existing
    /// blocks when the scale changes.
    /// </summary>
    private GameObject InitPokemon()
    {
        var go = Instantiate(Pokemon, new Vector3(0, 0, -2), Quaternion.identity);
        go.transform.localScale = new Vector3(go.transform.localScale.x*_blockScale,
            go.transform.localScale.y*_blockScale, 1);
        go.SetActive(false);
        _pokemonPool.Add(go);
        return go;
    }

    private GameObject InitConnectedLine()
    {
        var go = Instantiate(ConnectedLine, new Vector3(0, 0, -5), Quaternion.identity);
        go.SetActive(false);
        _connectedLinePool.Add(go);
        return go;
    }

    /// <summary>
    /// Grey lines are separate clones carrying the GreyLine sprite and are used for matches made on
    /// the other device.
    /// </summary>
    private GameObject InitGreyConnectedLine()
    {
        var go = Instantiate(ConnectedLine, new Vector3(0, 0, -5), Quaternion.identity);
        go.GetComponent<SpriteRenderer>().sprite = GreyLine;
        go.SetActive(false);
        _greyConnectedLinePool.Add(go);
        return go;
    }

    /// <summary>
    /// The first inactive line is reused; a new one is instantiated and added to the pool only when
    /// all are in use.
    /// </summary>
    private GameObject GetConnectedLine()
    {
        foreach (var go in _connectedLinePool)
            if (!go.activeInHierarchy)
            {
                go.SetActive(true);
                return go;
            }
        var gameObject = InitConnectedLine();
        gameObject.SetActive(true);
        return gameObject;
    }

    private GameObject GetGreyConnectedLine()
    {
        foreach (var go in _greyConnectedLinePool)
            if (!go.activeInHierarchy)
            {
                go.SetActive(true);
                return go;
            }
        var gameObject = InitGreyConnectedLine();
        gameObject.SetActive(true);
        return gameObject;
    }

    private GameObject GetPokemon()
    {
        foreach (var go in _pokemonPool)
            if (!go.activeInHierarchy)
            {
                go.SetActive(true);
                return go;
            }
        var gameObject = InitPokemon();
        gameObject.SetActive(true);
        return gameObject;
    }

    #endregion
}
