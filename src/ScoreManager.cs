/*
 * Keeps the current and best scores in PlayerPrefs under keys shaped like file names; a missing
 * key reads as 0.
 */
using UnityEngine;

public class ScoreManager
{
    private const string CurrentScoreFilename = "CurrentScore2.txt";
    private const string BestScoreFileName = "BestScore.txt";


    /// <summary>
    /// No PlayerPrefs.Save here, so the write is persisted whenever Unity next saves PlayerPrefs.
    /// </summary>
    public static void SaveScore(int score)
    {
        PlayerPrefs.SetInt(CurrentScoreFilename, score);
    }

    public static void SaveBestScore(int score)
    {
        var bestScore = GetBestScore();
        // Only a strictly higher score replaces the best; an equal or lower one is ignored.
        if (bestScore >= score)
            return;
        PlayerPrefs.SetInt(BestScoreFileName, score);
    }

    private static int GetScore(string filename)
    {
        return PlayerPrefs.GetInt(filename, 0);
    }

    public static int GetCurrentScore()
    {
        return GetScore(CurrentScoreFilename);
    }

    public static int GetBestScore()
    {
        return GetScore(BestScoreFileName);
    }
}
