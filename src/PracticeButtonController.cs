/*
 * Practice button: after the base click handling it loads the scene named "PlayScene".
 */
using UnityEngine;

public class PracticeButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();
        Application.LoadLevel("PlayScene");
    }
}
