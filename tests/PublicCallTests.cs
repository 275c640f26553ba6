using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Mode = PlaySceneController.GameModeEnum;

public class PublicCallTests
{
    private static string Sorted(int[,] map)
    {
        return string.Join(",", map.Cast<int>().OrderBy(v => v));
    }

    [Fact]
    public void NotificationSlidesInSizedToItsTextAndTheNextOneWaitsItsTurn()
    {
        using (var session = Session.Play())
        {
            var sceneManager = session.Game.GetComponent<SceneManager>();
            sceneManager.ShowNotification("Hello");
            sceneManager.ShowNotification("The second notification");
            session.Step(0.6f);
            var notification = session.Find("Notification(Clone)").transform;
            var text = notification.Find("Text");
            Assert.Equal("Hello", text.GetComponent<TextMesh>().text);
            Assert.Equal(4.5f, notification.position.y, 3);
            var background = notification.GetComponentInChildren<RectangleMesh>();
            Assert.Equal(text.GetComponent<MeshRenderer>().bounds.size.x + .8f, background.Width, 3);

            session.Step(1);
            Assert.Equal("Hello", text.GetComponent<TextMesh>().text);
            session.Step(1);
            Assert.Equal("The second notification", text.GetComponent<TextMesh>().text);
            Assert.Equal(text.GetComponent<MeshRenderer>().bounds.size.x + .8f, background.Width, 3);
        }
    }

    [Fact]
    public void RewardedVideosGiveTimeOrARebornAndUnfreeze()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            PokemonBlockController.Freeze = true;
            session.Game.VideoBonusTime();
            Assert.False(PokemonBlockController.Freeze);
            Assert.Equal(120, Object.FindObjectOfType<TimeBarController>().GetRemainingTime());

            PokemonBlockController.Freeze = true;
            var map = (int[,])session.Map.Clone();
            session.Game.VideoBonusLife();
            Assert.False(PokemonBlockController.Freeze);
            Assert.Equal(11, Object.FindObjectOfType<RebornController>().RebornCount);
            Assert.NotEqual(map, session.Map);
            Assert.Equal(Sorted(map), Sorted(session.Map));
            Assert.Equal(7 * 16, session.Blocks().Count);
        }
    }

    [Fact]
    public void ExitSavesAndQuitsAndContinueResumesOrGoesToTheNextLevel()
    {
        using (var session = Session.Play(Mode.Normal))
        {
            session.Match(session.FindPair(true));
            session.Game.ExitGame();
            Assert.True(File.Exists(session.SavePath));
            Assert.True(Engine.QuitRequested);

            session.Game.HideAndFreeze();
            session.Game.ContinueGame();
            Assert.Equal(7 * 16 - 2, session.Blocks().Count);

            session.ClearBoard();
            session.Game.ContinueGame();
            Assert.Equal(2, session.Game.Level);
            Assert.Equal(7 * 16, session.Blocks().Count);
        }
    }

    [Fact]
    public void RankingUserShowsRankNameAndScoreAndSaysTheAvatarFailed()
    {
        using (var session = Session.Play())
        {
            var user = new GameObject("RankingUser");
            foreach (var name in new[] { "Rank", "Avatar", "Name", "Score" })
            {
                var part = new GameObject(name);
                part.transform.parent = user.transform;
                if (name == "Avatar")
                {
                    new GameObject("Picture").AddComponent<SpriteRenderer>().transform.parent = part.transform;
                }
                else
                {
                    part.AddComponent<TextMesh>();
                }
            }
            var ranking = user.AddComponent<RankingUserController>();
            var output = Session.Output(() =>
            {
                ranking.SetInfo(2, "42", "A very long user name indeed", 980, true);
                session.Step();
            });
            Assert.Equal(new[] { "3", "A very long user", "980" }, new[] { "Rank", "Name", "Score" }.Select(n => user.transform.Find(n).GetComponent<TextMesh>().text));
            Assert.Equal(Color.white, user.transform.Find("Name").GetComponent<TextMesh>().color);
            Assert.Contains("Download facebook image fail", output);

            ranking.SetInfo(0, "42", "Bob", 10);
            Assert.Equal(new Color(244 / 255f, 232 / 255f, 0, 1), user.transform.Find("Name").GetComponent<TextMesh>().color);
        }
    }

    [Fact]
    public void UtilitySplitsTrimsAndConvertsArrays()
    {
        Assert.Equal("one two\nthree\nfour", "one two three four".SplitLineToFitWidth(9));
        Assert.Equal("one two", Utility.TrimText("one two three", 8));
        Assert.Equal("one two three", Utility.TrimText("one two three", 20));
        var grid = new[,] { { 1, 2, 3 }, { 4, 5, 6 } };
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Utility.Convert2DTo1DArray(grid));
        Assert.Equal(grid, Utility.Convert1DTo2DArray(new[] { 1, 2, 3, 4, 5, 6 }, 2, 3));
        Assert.Equal(grid, new List<int> { 1, 2, 3, 4, 5, 6 }.Convert1DTo2DArray(2, 3));
    }

    [Fact]
    public void FileUtilityReadsWhatItWroteAndFailsOnAMissingFile()
    {
        var path = Path.GetTempFileName();
        FileUtility.WriteAllText(path, "first\nsecond");
        Assert.Equal("first\nsecond", FileUtility.ReadAllText(path));
        Assert.Equal(new[] { "first", "second" }, FileUtility.ReadAllLines(path));
        File.Delete(path);
        Assert.Throws<FileNotFoundException>(() => FileUtility.ReadAllText(path));
        Assert.Throws<FileNotFoundException>(() => FileUtility.ReadAllLines(path));
        Assert.Throws<DirectoryNotFoundException>(() => FileUtility.WriteAllText(Path.Combine(path, "file"), "first"));
    }
}
