/*
 * Clickable text that turns red and starts a UDP receiver when IsHost is set, or a sender
 * otherwise, on the MultiplayerController.
 */
using UnityEngine;

public class StartUdp : MonoBehaviour
{
    public bool IsHost;

    /// <summary>
    /// Fires only when the mouse is released over the same collider it was pressed on.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        GetComponent<TextMesh>().color = Color.red;
        if (IsHost)
            FindObjectOfType<MultiplayerController>().InitUdpReceiver();
        else
            FindObjectOfType<MultiplayerController>().InitUdpSender();
    }
}
