/*
 * Fills in the level-complete popup. Awake finds the LevelText, ScoreText and BonusTimeText labels
 * and the NextLevelButton among the layer's direct children. SetInfo then writes the level, score
 * and bonus time and shows or hides the button.
 */
using System.Globalization;
using UnityEngine;

public class CompletedLevelLayerController : MonoBehaviour
{
    private TextMesh _levelText;
    private TextMesh _scoreText;
    private TextMesh _bonusTimeText;
    private GameObject _nextLevelButton;

    private void Awake()
    {
        // Find needs these exact child names, which Scenes creates when it builds CompleteLayer.
        _levelText = transform.Find("LevelText").GetComponent<TextMesh>();
        _scoreText = transform.Find("ScoreText").GetComponent<TextMesh>();
        _bonusTimeText = transform.Find("BonusTimeText").GetComponent<TextMesh>();
        _nextLevelButton = transform.Find("NextLevelButton").gameObject;
    }

    public void SetInfo(int level, int score, int bonusTime, bool hideContinue)
    {
        _levelText.text = "Level " + level;
        _scoreText.text = score.ToString(CultureInfo.InvariantCulture);
        _bonusTimeText.text = bonusTime.ToString(CultureInfo.InvariantCulture);
        // The flag is inverted: true deactivates NextLevelButton and false shows it.
        _nextLevelButton.SetActive(!hideContinue);
    }
}
