/*
 * Drives a countdown bar. Awake fits it to the play-area width; Update, while the timer runs,
 * writes the remaining fraction to the foreground material's _Cutoff, counts down, and calls
 * GameOver(0, 0) at zero. A separate 30-second cycle restarts the help button animation each time
 * it runs out. ResetTime, after SetMaxTime, must run before StartTimer, or the remaining time
 * starts at zero and the first frame ends the game.
 */
using UnityEngine;

public class TimeBarController : MonoBehaviour
{

    private float _maxTime = 1f;

    private float _remainingTime;
    private bool _timerCanRun;
    private float _animTime;
    private SpriteRenderer _foregroundRenderer;
    private PlaySceneController _playSceneController;
    public HelpButtonController _help;

    private void Awake()
    {
        var playAreaWidth = ScreenUtility.GetWidth();
        // Aspect above 1.5 gives the bar 40% of the play width, otherwise 35%; scaleX maps child
        // 0's current width onto that target.
        float scaleWidth = Camera.main.aspect > 1.5f ? 0.4f : 0.35f;
        var scaleX = playAreaWidth * scaleWidth / transform.GetChild(0).GetComponent<Renderer>().bounds.size.x;
        transform.localScale = new Vector3(scaleX, transform.localScale.y, 1);
        var foreground = transform.GetChild(1);
        // Dividing by scaleX undoes the parent's horizontal stretch for child 1; child 2 then
        // copies that scale.
        foreground.localScale = new Vector3(foreground.localScale.x / scaleX, foreground.localScale.y, foreground.localScale.z);
        var background = transform.GetChild(2);
        background.localScale = foreground.localScale;
        _foregroundRenderer = transform.GetChild(3).GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        setAnimTime();
        _playSceneController = GameObject.FindGameObjectWithTag("GameController")
            .GetComponent<PlaySceneController>();
    }

    public void setAnimTime()
    {
        _animTime = 30f;
    }

    // Update is called once per frame
    private void Update()
    {
        if (_timerCanRun)
        {
            if (_animTime > 0)
            {
                _animTime -= Time.deltaTime;
            }
            else
            {
                setAnimTime();
                _help.StartAnim();
            }
            if (_remainingTime > 0)
            {
                // The bar is drawn before the subtraction, so it shows the time at the start of
                // this frame.
                UpdateTimeBar();
                _remainingTime -= Time.deltaTime;
            }
            else
            {
                // game over!
                _playSceneController.GameOver(0, 0);
                _timerCanRun = false;
            }
        }
    }

    private void UpdateTimeBar()
    {
        // Runs from 1 when full down to 0, e.g. 150 of 600 seconds gives 0.25; values above
        // _maxTime give more than 1.
        float t = _remainingTime / _maxTime;
        _foregroundRenderer.material.SetFloat("_Cutoff", t);
    }

    public void StartTimer()
    {
        _timerCanRun = true;
    }

    public void StopTimer()
    {
        _timerCanRun = false;
    }

    public void ResumeTimer()
    {
        _timerCanRun = true;
    }

    public void ResetTime()
    {
        _remainingTime = _maxTime;
        UpdateTimeBar();
    }

    /// <summary>
    /// Set the max time for a certain level
    /// </summary>
    /// <param name="totalOfPokemon"> Width * Height of the grid</param>
    public void SetMaxTime(int totalOfPokemon)
    {
        // Scales 600 seconds for 144 cells by grid size, so 72 cells give 300 seconds; dividing by
        // 144f keeps the fraction.
        _maxTime = 10 * 60 * totalOfPokemon / 144f;
        Debug.Log(string.Format("Set max time {0} with total of pokemon {1}", _maxTime, totalOfPokemon));
    }

    public int GetRemainingTime()
    {
        // Rounded up, so 0.2 seconds left reports 1.
        return Mathf.CeilToInt(_remainingTime);
    }

    public int GetPlayTime()
    {
        // Elapsed time rounded up: max 300 with 299.5 left gives 1.
        return Mathf.CeilToInt(_maxTime - _remainingTime);
    }

    public void SetRemainingTime(int time)
    {
        // Not clamped to _maxTime.
        _remainingTime = time;
        UpdateTimeBar();
    }

    public Vector3 GetObjectSize()
    {
        return transform.GetChild(0).GetComponent<Renderer>().bounds.size;
    }
}
