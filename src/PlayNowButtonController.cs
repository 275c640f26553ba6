/*
 * Start button that offers a load popup when a save file exists and otherwise loads the play scene
 * directly.
 */
using System.IO;
using UnityEngine;

public class PlayNowButtonController : BaseButtonController
{
    public GameObject LoadSavedPopup;
    
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();

        // The save path is persistentDataPath joined with PlaySceneController.SaveFileName; the
        // load popup is created at z -5.
        string saveGamePath = PathUtility.Combine(Application.persistentDataPath, PlaySceneController.SaveFileName);

        if (File.Exists(saveGamePath))
        {
            Instantiate(LoadSavedPopup, new Vector3(0, 0, -5), Quaternion.identity);
        }
        else
        {
            Application.LoadLevel("PlayScene");
        }
    }
}
