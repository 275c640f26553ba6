/*
 * Slides child 0 between two local positions on each click and flips State; subclasses react by
 * overriding OnButtonClicked, which runs after the flip and so sees the new state.
 */
using UnityEngine;

public class ToggleButtonController : MonoBehaviour
{
    protected static readonly Vector3 LeftPosition = new Vector3(-0.39f, -0.011f, -0.1f);
    protected static readonly Vector3 RightPosition = new Vector3(0.38f, -0.011f, -0.1f);
    protected Transform Foreground;

    protected bool State
    {
        get;
        set;
    }

    private void Awake()
    {
        Foreground = transform.GetChild(0);
    }

    private void OnMouseUpAsButton()
    {
        // Chosen from the old state: false slides right, true slides left, over 0.1 seconds in
        // local space.
        var targetPosition = State ? LeftPosition : RightPosition;
        iTween.MoveTo(Foreground.gameObject, iTween.Hash("position", targetPosition, "time", 0.1f, "islocal", true));

        State = !State;

        OnButtonClicked();
    }

    protected virtual void OnButtonClicked()
    {
    }
}
