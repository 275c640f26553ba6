/*
 * Holds audio, first-game and Facebook ID settings as static state backed by PlayerPrefs.
 * LoadSetting reads the three flags and defaults each to true when its key is absent. Each change
 * method flips its flag, writes it and saves immediately. PlayerPrefsX stores booleans as 1 or 0
 * ints.
 */
using UnityEngine;

public static class SettingsManager
{
    public static bool BackgroundMusicSetting = true;
    public static bool SoundEffectSetting = true;

    /// <summary>
    /// Stays true until LoadSetting reads a stored false or FirstGameDone runs.
    /// </summary>
    public static bool IsFirstgame = true;
    /// <summary>
    /// Not loaded or saved by this class.
    /// </summary>
    public static bool EnableGameMusic = true;
    const string BackgroundMusicKey = "BackgroundMusic";
    const string SoundEffectKey = "SoundEffect";
    const string FirstGameKey = "FirstGame";
    const string FacebookIDKey = "FacebookID";

    public static void LoadSetting()
    {
        BackgroundMusicSetting = PlayerPrefsX.GetBool(BackgroundMusicKey, true);
        SoundEffectSetting = PlayerPrefsX.GetBool(SoundEffectKey, true);
        IsFirstgame = PlayerPrefsX.GetBool(FirstGameKey, true);
    }

    public static void ChangeBackgroundMusicSetting()
    {
        BackgroundMusicSetting = !BackgroundMusicSetting;
        PlayerPrefsX.SetBool(BackgroundMusicKey, BackgroundMusicSetting);
        PlayerPrefs.Save();
    }

    public static void ChangeSoundEffectSetting()
    {
        SoundEffectSetting = !SoundEffectSetting;
        PlayerPrefsX.SetBool(SoundEffectKey, SoundEffectSetting);
        PlayerPrefs.Save();
    }

    public static void FirstGameDone()
    {
        IsFirstgame = false;
        PlayerPrefsX.SetBool(FirstGameKey, IsFirstgame);
        PlayerPrefs.Save();
    }

    public static string GetFacebookID()
    {
        // Returns an empty string when no ID has been saved.
        return PlayerPrefs.GetString(FacebookIDKey, string.Empty);
    }

    public static void SaveFacebookID(string facebookID)
    {
        PlayerPrefs.SetString(FacebookIDKey, facebookID);
        PlayerPrefs.Save();
    }
}

public class PlayerPrefsX
{
    public static void SetBool(string name, bool booleanValue)
    {
        PlayerPrefs.SetInt(name, booleanValue ? 1 : 0);
    }
 
    public static bool GetBool(string name)
    {
        // Any stored value other than 1 reads as false, and a missing key reads as 0, so also
        // false.
        return PlayerPrefs.GetInt(name) == 1 ? true : false;
    }

    public static bool GetBool(string name, bool defaultValue)
    {
        // HasKey separates a missing key from a stored false, so the default applies only when
        // nothing was saved.
        if (PlayerPrefs.HasKey(name))
        {
            return GetBool(name);
        }
        return defaultValue;
    }
}
