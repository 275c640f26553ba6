/*
 * Fills in the victory popup: Awake finds the ScoreText and BonusTimeText children, and SetInfo
 * writes both numbers in invariant culture.
 */
using System.Globalization;
using UnityEngine;

public class VictoryLayerController : MonoBehaviour
{
    private TextMesh _scoreText;
    private TextMesh _bonusTimeText;

    private void Awake()
    {
        _scoreText = transform.Find("ScoreText").GetComponent<TextMesh>();
        _bonusTimeText = transform.Find("BonusTimeText").GetComponent<TextMesh>();
    }

    public void SetInfo(int score, int bonusTime)
    {
        _scoreText.text = score.ToString(CultureInfo.InvariantCulture);
        _bonusTimeText.text = bonusTime.ToString(CultureInfo.InvariantCulture);
    }
}
