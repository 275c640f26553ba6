/*
 * Displays the score and animates increases. The Score setter writes the text at once. ScoreUp
 * then tweens the shown number from the old value to the new one over about two-thirds of a
 * second, using iTween's onupdate callback to UpdateScore, and plays the ScoreUp animation. Start
 * places the panel to the right of the time bar.
 */
using System.Globalization;
using UnityEngine;

public class ScoreAreaController : MonoBehaviour
{
    private Animator _animator;
    private int _score;
    private TextMesh _scoreTextMesh;

    public int Score
    {
        get { return _score; }
        set
        {
            _score = value;
            UpdateScore(value);
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _scoreTextMesh = transform.Find("ScoreText").GetComponent<TextMesh>();
    }

    private void Start()
    {
        var backgroundSize = transform.GetChild(0).GetComponent<Renderer>().bounds.size;
        var timeBar = FindObjectOfType<TimeBarController>();
        var timeBarSize = timeBar.GetObjectSize();
        // Half the time bar's width plus 1.25 background widths: a bar of 6 and a background of 2
        // give x = 3 + 2.5 = 5.5.
        var x = timeBarSize.x/2 + backgroundSize.x*5/4;
        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }

    public void ScoreUp(int deltaScore)
    {
        var oldScore = Score;
        // The setter jumps the text to the final value; the tween then overwrites it, counting up
        // from oldScore.
        Score += deltaScore;

        iTween.ValueTo(gameObject, iTween.Hash(
            "from", oldScore,
            "to", Score,
            "onupdate", "UpdateScore",
            "time", 0.66666667f
            ));
        _animator.Play("ScoreUp");
    }

    /// <summary>
    /// Takes a float because iTween passes interpolated values; flooring shows 12.7 as "12".
    /// </summary>
    private void UpdateScore(float newScore)
    {
        _scoreTextMesh.text = Mathf.FloorToInt(newScore).ToString(CultureInfo.InvariantCulture);
    }

    public void ResetScore()
    {
        Score = 0;
        if (_scoreTextMesh != null)
        {
            _scoreTextMesh.text = "0";
        }
    }
}
