/*
 * Leaves a multiplayer session. It can notify the peer, then stops all connections and destroys
 * this popup's root. After that it either sends a host back to the play scene's warm-up or returns
 * a client to the menu.
 */
using UnityEngine;

public class QuitMultiplayerModeButtonController : BaseButtonController
{
    public bool NeedSendLeaveMessage { get; set; }

    public bool IsHost { get; set; }

    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        var multiplayerController = FindObjectOfType<MultiplayerController>();
        if (NeedSendLeaveMessage)
            multiplayerController.SendLeaveMessage();
        multiplayerController.StopAllConnections();
        Destroy(transform.root.gameObject);
        var playScene = FindObjectOfType<PlaySceneController>();
        // IsHost is set by SceneManager.ShowWaitingPopup when the popup is created.
        if (IsHost)
            playScene.ShowAndWarmUp();
        else
            playScene.ReturnToMenu();
    }
}
