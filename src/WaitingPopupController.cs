/*
 * Shows a message on the waiting popup by setting the text of its child named "Text", which Awake
 * looks up.
 */
using UnityEngine;

public class WaitingPopupController : MonoBehaviour
{
    private TextMesh _contentTextMesh;

    private void Awake()
    {
        _contentTextMesh = transform.Find("Text").GetComponent<TextMesh>();
    }

    public void SetContent(string message)
    {
        _contentTextMesh.text = message;
    }
}
