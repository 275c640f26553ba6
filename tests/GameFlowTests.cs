/*
 * Drives whole scenes through a Session: each test loads a scene or starts a game, clicks buttons
 * by name, steps the frame clock, then checks scene objects, the tile map, the settings and the
 * save file. A Normal board is 7 rows by 16 columns, 112 tiles, inside a 9 by 18 map whose border
 * cells hold 0; Hard deals 9 * 16 = 144 tiles. The small helpers read the score, reborns, time and
 * labels straight off the scene's controllers, so a play scene must be loaded before they are
 * called.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Mode = PlaySceneController.GameModeEnum;

public class GameFlowTests
{
    /// <summary>
    /// Throws if no object has that name or it has no TextMesh, so a missing label fails the test
    /// at once.
    /// </summary>
    private static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<TextMesh>().text;
    }

    private static int Reborns()
    {
        return Object.FindObjectOfType<RebornController>().RebornCount;
    }

    private static int Score()
    {
        return Object.FindObjectOfType<ScoreAreaController>().Score;
    }

    private static int RemainingTime()
    {
        return Object.FindObjectOfType<TimeBarController>().GetRemainingTime();
    }

    [Fact]
    public void MenuPlaysPracticesAndRates()
    {
        using (var session = new Session())
        {
            session.Load("MenuScene");
            session.Click("PlayNowButton");
            Assert.Equal("PlayScene", Application.loadedLevelName);

            session.Load("MenuScene");
            session.Click("PracticeButton");
            Assert.Equal("PlayScene", Application.loadedLevelName);

            session.Load("MenuScene");
            // The save file only has to exist: even empty, it makes Play Now ask whether to load
            // it.
            File.WriteAllText(session.SavePath, string.Empty);
            session.Click("PlayNowButton");
            Assert.NotNull(session.Find("LoadSavedPopup(Clone)"));
            session.Click("ContinueButton");
            Assert.Equal("PlayScene", Application.loadedLevelName);

            session.Load("MenuScene");
            // Output returns what the click printed; the Application stub logs OpenURL, so the
            // store link shows up there.
            Assert.Contains("OpenURL: market://", Session.Output(() => session.Click("RateButton")));
        }
    }

    [Fact]
    public void PlaySceneStartsOnStartLayerWithTheMusic()
    {
        using (var session = new Session())
        {
            // With music on, loading the scene starts the background track, seen as the
            // AudioSource stub's log line; with no save the plain start layer shows and no tiles
            // are dealt yet.
            Assert.Contains("Music: play", Session.Output(() => session.Load("PlayScene")));
            Assert.NotNull(session.Find("StartLayer(Clone)"));
            Assert.Null(session.Find("StartLayerWithContinue(Clone)"));
            Assert.Empty(session.Blocks());
        }
    }

    [Fact]
    public void NewGameDealsNormalAndHardBoards()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            Assert.Equal(7 * 16, session.Blocks().Count);
            Assert.Equal("Level 1", Text("Level"));
            Assert.Equal(10, Reborns());
            // Remaining time counts whole seconds on the frame clock, so stepping 2 s takes
            // exactly 2 off.
            var time = RemainingTime();
            session.Step(2);
            Assert.Equal(time - 2, RemainingTime());

            // The scene is reloaded before NewGame so the Hard board starts fresh.
            session.Load("PlayScene");
            session.NewGame(Mode.Hard);
            Assert.Equal(9 * 16, session.Blocks().Count);
        }
    }

    [Fact]
    public void ConnectablePairVanishesAndOtherPairResets()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            // A pair that cannot connect scores nothing, and both tiles go back to the normal
            // sprite.
            var pair = session.FindPair(false);
            session.Match(pair);
            Assert.Equal(0, Score());
            Assert.All(pair, p => Assert.EndsWith("/normal", Session.Sprite(session.Block(p))));

            pair = session.FindPair(true);
            session.Click(session.Block(pair[0]).gameObject);
            Assert.EndsWith("/selected", Session.Sprite(session.Block(pair[0])));
            session.Click(session.Block(pair[1]).gameObject);
            // The second click of a connectable pair draws the line at once and scores 20, but the
            // tiles leave the map only after a short delay, hence the 0.3 s step before the map is
            // checked.
            Assert.Contains(Engine.ActiveObjects, o => o.name == "ConnectedLine(Clone)");
            Assert.Equal(20, Score());
            session.Step(0.3f);
            Assert.All(pair, p => Assert.Equal(0, session.Map[p.X, p.Y]));
            Assert.Equal(7 * 16 - 2, session.Blocks().Count);
        }
    }

    [Fact]
    public void LevelTwoMovesTilesDownIntoTheGap()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            // From level 2 tiles move after a match, so Level is set before the pair is chosen.
            session.Game.Level = 2;
            var pair = session.FindPair(true);
            var columns = pair.Select(p => p.Y).Distinct().ToList();
            // The expected layout is built before the match, leaving the pair out; afterwards the
            // removed cells are already 0, so nothing needs leaving out.
            var before = columns.Select(c => Column(session.Map, c, pair)).ToList();
            session.Match(pair);
            Assert.Equal(before, columns.Select(c => Column(session.Map, c, new Point[0])).ToList());
        }
    }

    // The column's tiles from the bottom row up, without the removed ones, then the empty cells above them.
    private static string Column(int[,] map, int column, Point[] removed)
    {
        // Rows 1 to GetLength(0) - 2 skip the border: on a 9-row map, rows 1 to 7.
        var rows = Enumerable.Range(1, map.GetLength(0) - 2);
        var tiles = rows.Where(r => map[r, column] != 0 && !removed.Contains(new Point(r, column))).Select(r => map[r, column]).ToList();
        // Example: tiles 4,6,9,2,5,8,3 with the one in row 2 removed give "4,9,2,5,8,3,0".
        return string.Join(",", tiles.Concat(Enumerable.Repeat(0, rows.Count() - tiles.Count)));
    }

    [Fact]
    public void LastPairCompletesTheLevelAndLevelElevenIsVictory()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.ClearBoard();
            Assert.NotNull(session.Find("CompleteLayer(Clone)"));
            var reborns = Reborns();
            session.Click("NextLevelButton");
            Assert.Null(session.Find("CompleteLayer(Clone)"));
            Assert.Equal("Level 2", Text("Level"));
            // Each level passed adds one reborn.
            Assert.Equal(reborns + 1, Reborns());
            Assert.Equal(7 * 16, session.Blocks().Count);

            // Clearing level 11 gives victory instead of a next level.
            session.Game.Level = 11;
            session.ClearBoard();
            Assert.NotNull(session.Find("VictoryLayer(Clone)"));

            // A fresh session on the same data path reopens the play scene; after victory,
            // Continue begins at level 1 with the full 10 reborns.
            new Session(session.DataPath).Load("PlayScene");
            session.Click("ContinueButton");
            Assert.Equal("Level 1", Text("Level"));
            Assert.Equal(10, Reborns());
        }
    }

    [Fact]
    public void NoMoveLeftSpendsARebornThenEndsTheGame()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            var pair = DealOnlyOnePair(session);
            session.Match(pair);
            // Matching the only connectable pair spends one reborn, 10 to 9, after which a
            // connectable pair exists again and the 110 remaining tiles all stay.
            Assert.Equal(9, Reborns());
            Assert.NotNull(session.FindPair(true));
            Assert.Equal(7 * 16 - 2, session.Blocks().Count);

            session.Load("PlayScene");
            session.NewGame(Mode.Normal);
            // With no reborn left to spend, the same dead end ends the game.
            Object.FindObjectOfType<RebornController>().RebornCount = 0;
            session.Match(DealOnlyOnePair(session));
            Assert.NotNull(session.Find("GameOverLayer(Clone)"));
        }
    }

    // Deals the full Normal board with its 28 species in turn, so that no equal tiles are neighbours or share an
    // edge, then swaps one tile so that (4, 8) and (4, 9) are the only pair that connects, even once they are gone.
    private static Point[] DealOnlyOnePair(Session session)
    {
        var map = session.Map;
        for (var k = 0; k < 7 * 16; k++)
        {
            // Species 1 to 28 each land 4 times; equal tiles are 28 cells apart in this order,
            // which is one row down and 12 columns over.
            map[k / 16 + 1, k % 16 + 1] = k % 28 + 1;
        }
        // (4, 8) holds 55 % 28 + 1 = 28 and (7, 16) holds 111 % 28 + 1 = 28, so (4, 9), which held
        // 1, takes the 28 and the corner takes its 1.
        map[4, 9] = map[7, 16];
        map[7, 16] = 1;
        session.Game.RearrangePokemon();
        return new[] { new Point(4, 8), new Point(4, 9) };
    }

    [Fact]
    public void TimeOutIsGameOverAndReplayStartsLevelOne()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Match(session.FindPair(true));
            session.Game.Level = 2;
            Object.FindObjectOfType<TimeBarController>().SetRemainingTime(1);
            // With 1 s left, 1.5 s of steps runs past the limit; the game-over layer then shows
            // the 20 scored, the level set just before and 20 as the best score.
            session.Step(1.5f);
            Assert.NotNull(session.Find("GameOverLayer(Clone)"));
            Assert.Equal("20", Text("ScoreText"));
            Assert.Equal("Level 2", Text("LevelText"));
            Assert.Equal("20", Text("BestScoreText"));

            // Replay starts over at level 1 with score 0 and a full board.
            session.Click("ReplayButton");
            Assert.Null(session.Find("GameOverLayer(Clone)"));
            Assert.Equal("Level 1", Text("Level"));
            Assert.Equal(0, Score());
            Assert.Equal(7 * 16, session.Blocks().Count);
        }
    }

    [Fact]
    public void PauseHidesTheBoardStopsTheTimerAndSaves()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            // Pausing hides every tile, writes the save file and freezes the timer through the 2 s
            // stepped.
            session.Match(session.FindPair(true));
            session.Click("PauseButton");
            Assert.NotNull(session.Find("PauseLayer(Clone)"));
            Assert.Empty(session.Blocks());
            Assert.True(File.Exists(session.SavePath));
            var time = RemainingTime();
            session.Step(2);
            Assert.Equal(time, RemainingTime());

            session.Click("ResumeButton");
            Assert.Null(session.Find("PauseLayer(Clone)"));
            Assert.Equal(7 * 16 - 2, session.Blocks().Count);

            // Escape counts as up for one frame only, so a single Step is both enough and needed
            // for the pause to open.
            Engine.ReleaseKey(KeyCode.Escape);
            session.Step();
            Assert.NotNull(session.Find("PauseLayer(Clone)"));
        }
    }

    [Fact]
    public void ContinueRestoresTheSavedGame()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Match(session.FindPair(true));
            session.Click("PauseButton");
            // A copy, so the later comparison uses the map as it stood at the pause.
            var map = (int[,])session.Map.Clone();

            session.Load("PlayScene");
            Assert.NotNull(session.Find("StartLayerWithContinue(Clone)"));
            session.Click("ContinueButton");
            Assert.Equal(map, session.Map);
            Assert.Equal(20, Score());
            Assert.Equal("Level 1", Text("Level"));
            Assert.Equal(7 * 16 - 2, session.Blocks().Count);
        }
    }

    [Fact]
    public void SettingsToggleAndHoldAfterANewStart()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Click("PauseButton");
            session.Click("SettingButton");
            session.Click("MusicButton");
            session.Click("SoundButton");
            // 0.2 s lets the switches settle before their foreground positions are read; both off
            // switches sit at -0.39, compared to 2 decimals.
            session.Step(0.2f);
            Assert.False(SettingsManager.BackgroundMusicSetting);
            Assert.False(SettingsManager.SoundEffectSetting);
            Assert.Equal(-0.39f, session.Find("SettingLayer(Clone)").transform.Find("MusicButton").Find("Foreground").localPosition.x, 2);
            session.Click("CloseButton");

            // A new session on the same data path shows both switches still off in the menu, and
            // the play scene then starts without music.
            new Session(session.DataPath).Load("MenuScene");
            session.Click("SettingButton");
            Assert.All(new[] { "MusicButton", "SoundButton" }, b => Assert.Equal(-0.39f, session.Find(b).transform.Find("Foreground").localPosition.x, 2));

            Assert.DoesNotContain("Music: play", Session.Output(() => new Session(session.DataPath).Load("PlayScene")));
            Assert.False(SettingsManager.BackgroundMusicSetting);
            Assert.False(SettingsManager.SoundEffectSetting);
            Assert.Equal("SoundOff", session.Find("SoundEffectButton").GetComponent<SpriteRenderer>().sprite.name);

            // The in-game sound button toggles the same setting and swaps its sprite.
            session.Click("SoundEffectButton");
            Assert.True(SettingsManager.SoundEffectSetting);
            Assert.Equal("SoundOn", session.Find("SoundEffectButton").GetComponent<SpriteRenderer>().sprite.name);
        }
    }

    [Fact]
    public void HelpHighlightsAConnectablePair()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Click("HelpButton");
            var highlighted = session.Blocks().Where(b => Session.Sprite(b).EndsWith("/selected")).Select(b => b.Position).ToList();
            Assert.Equal(2, highlighted.Count);
            // Help marks exactly two tiles, and PathFinding finds a path between them on the 9 by
            // 18 map.
            Assert.NotEmpty(PathFinding.Find(session.Map, 9, 18, highlighted[0], highlighted[1]));
        }
    }
}
