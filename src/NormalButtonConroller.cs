/*
 * Button that removes its layer and starts a new game in Normal mode. A PlaySceneController must
 * exist in the scene for the call to work.
 */
using UnityEngine;

public class NormalButtonConroller : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        Destroy(transform.root.gameObject);
        var playSceneController = FindObjectOfType<PlaySceneController>();
        playSceneController.InitGameWithMode(PlaySceneController.GameModeEnum.Normal);
    }
}
