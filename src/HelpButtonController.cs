/*
 * Clicking asks PlaySceneController for a suggestion; StartAnim plays the "Help" state on this
 * object's Animator.
 */
using UnityEngine;

public class HelpButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        FindObjectOfType<PlaySceneController>().Suggest();
    }

    public void StartAnim()
    {
        GetComponent<Animator>().Play("Help");
    }
}
