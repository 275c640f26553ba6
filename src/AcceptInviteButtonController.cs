/*
 * A button that, when clicked, has the scene's MultiplayerController connect to the server.
 */
using UnityEngine;

public class AcceptInviteButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        FindObjectOfType<MultiplayerController>().ConnectToServer();
    }
}
