/*
 * A toggle bound to either the music or the sound-effect setting, chosen by IsMusic. Start reloads
 * settings from PlayerPrefs, snaps the foreground to LeftPosition when the setting is off, and
 * sets State. A click flips and saves the setting. For music it also asks the play scene, if one
 * is present, to recheck the background music.
 */
using UnityEngine;
public class SoundButtonController : ToggleButtonController
{
    public bool IsMusic;

    // Use this for initialization
    private void Start()
    {
        SettingsManager.LoadSetting();
        if (IsMusic)
        {
            if (!SettingsManager.BackgroundMusicSetting)
            {
                // Only the off case is positioned here; the on case keeps the object's current
                // position.
                Foreground.localPosition = LeftPosition;
            }
            State = SettingsManager.BackgroundMusicSetting;
        }
        else
        {
            if (!SettingsManager.SoundEffectSetting)
            {
                Foreground.localPosition = LeftPosition;
            }
            State = SettingsManager.SoundEffectSetting;
        }
        print("Toggle state" + State);
    }

    protected override void OnButtonClicked()
    {
        if (IsMusic)
        {
            SettingsManager.ChangeBackgroundMusicSetting();
            var controller = GameObject.FindGameObjectWithTag("GameController");
            // No object tagged GameController means there is no play scene to update.
            if (controller != null)
                controller.GetComponent<PlaySceneController>().CheckBackgroundMusic();
        }
        else
        {
            SettingsManager.ChangeSoundEffectSetting();
        }
    }
}
