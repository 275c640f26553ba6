/*
 * A sound-effect on/off button placed left of the pause button, showing the on or off sprite.
 */
using UnityEngine;

public class SoundEffectButtonController : BaseButtonController
{
    public Sprite SoundOnSprite;

    public Sprite SoundOffSprite;

    private SpriteRenderer _buttonSpriteRenderer;

    protected override void OnStart()
    {
        _buttonSpriteRenderer = GetComponent<SpriteRenderer>();
        var pauseBtn = GameObject.Find("PauseButton");
        // Shifts left by the sum of both widths: a pause button at x=5 with width 1, and this
        // button also width 1, give x=3.
        var x = pauseBtn.transform.position.x - 1*(pauseBtn.GetComponent<SpriteRenderer>().bounds.size.x + _buttonSpriteRenderer.bounds.size.x);
        transform.position = new Vector3(x, pauseBtn.transform.position.y, transform.position.z);
        // Only the off case swaps the sprite; otherwise the existing sprite stays.
        if (!SettingsManager.SoundEffectSetting)
        {
            _buttonSpriteRenderer.sprite = SoundOffSprite;
        }
    }

    protected override void OnButtonClicked()
    {
        SettingsManager.ChangeSoundEffectSetting();
        // Read after the toggle, so the sprite matches the new setting.
        _buttonSpriteRenderer.sprite = SettingsManager.SoundEffectSetting ? SoundOnSprite : SoundOffSprite;
        base.OnButtonClicked();
    }
}
