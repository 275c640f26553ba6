/*
 * Shows a one-line notification, resizes its background rectangle to fit the text, and slides the
 * whole object down.
 */
using UnityEngine;

public class NotificationController : MonoBehaviour 
{
    private TextMesh _contentTextMesh;
    private MeshRenderer _contentMeshRenderer;
    private RectangleMesh _rectangleMesh;
    
	// Use this for initialization
	void Awake () 
    {
        _contentTextMesh = GetComponentInChildren<TextMesh>();
        // The renderer comes from the second child, so the prefab's child order matters.
        _contentMeshRenderer = transform.GetChild(1).GetComponent<MeshRenderer>();
        _rectangleMesh = GetComponentInChildren<RectangleMesh>();
	}

    public void SetContent(string content)
    {
        _contentTextMesh.text = content;

        print("Notification: " + content);
       // Adds 0.8 units to the width and 0.2 to the height of the text: text 3.0 by 0.5 gives a
       // 3.8 by 0.7 rectangle.
       _rectangleMesh.Width = _contentMeshRenderer.bounds.size.x + .8f;
       _rectangleMesh.Height = _contentMeshRenderer.bounds.size.y + .2f;
       _rectangleMesh.GenerateMesh();

       // Moves the object 1 unit down from its current position over 0.5 seconds at a constant
       // speed, under the tween name NotifcationRunning.
       iTween.MoveBy(gameObject, iTween.Hash("y", -1.0f, "easetype", "linear", "time", 0.5f, "name", "NotifcationRunning"));
    }
}
