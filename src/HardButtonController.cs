/*
 * Clicking destroys the root of this button's hierarchy, which is the popup holding it, and then
 * starts a game in Hard mode.
 */
using UnityEngine;

public class HardButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        Destroy(transform.root.gameObject);
        var playSceneController = FindObjectOfType<PlaySceneController>();
        playSceneController.InitGameWithMode(PlaySceneController.GameModeEnum.Hard);
    }
}
