/*
 * Resumes the game through PlaySceneController, destroys the root of this popup and closes banner
 * ads.
 */
using UnityEngine;

public class ResumeButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        var playSceneController = FindObjectOfType<PlaySceneController>();
        if (playSceneController != null)
        {
            playSceneController.ResumeGame(false);
        }
        // Destroyed whether or not a controller was found.
        Destroy(transform.root.gameObject);
        FindObjectOfType<EcoTools>().CloseBannerAds();
    }
}
