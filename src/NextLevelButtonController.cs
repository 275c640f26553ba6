/*
 * Button that moves the play scene to the next level and removes its own popup. Banner ads are
 * closed in every case.
 */
using UnityEngine;

public class NextLevelButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        PlaySceneController playSceneController = FindObjectOfType<PlaySceneController>();
        // With no PlaySceneController in the scene, the popup stays open and only the ad call
        // runs.
        if (playSceneController != null)
        {
            playSceneController.NextLevel();
            Destroy(transform.root.gameObject);
        }

        FindObjectOfType<EcoTools>().CloseBannerAds();
    }
}
