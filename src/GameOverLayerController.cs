/*
 * Fills in the game-over popup with the final score, the level and the best score. Awake finds the
 * three labels by name, and SetInfo records the score before showing it.
 */
using System.Globalization;
using UnityEngine;

public class GameOverLayerController : MonoBehaviour
{
    private TextMesh _scoreText;
    private TextMesh _levelText;
    private TextMesh _bestScoreText;

    private void Awake()
    {
        _scoreText = transform.Find("ScoreText").GetComponent<TextMesh>();
        _levelText = transform.Find("LevelText").GetComponent<TextMesh>();
        _bestScoreText = transform.Find("BestScoreText").GetComponent<TextMesh>();
    }

    public void SetInfo(int score, int level)
    {
        // Saving first means the best score read below already takes this score into account.
        ScoreManager.SaveBestScore(score);
        _scoreText.text = score.ToString(CultureInfo.InvariantCulture);
        _levelText.text = "Level " + level;
        _bestScoreText.text = ScoreManager.GetBestScore().ToString(CultureInfo.InvariantCulture);
    }
}
