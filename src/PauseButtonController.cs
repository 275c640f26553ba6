/*
 * Pause button that places itself near the right side of the screen and pauses the play scene when
 * clicked.
 */
using UnityEngine;

public class PauseButtonController : BaseButtonController
{
    private PlaySceneController _playSceneController;
   

    private void Awake()
    {
        float width = ScreenUtility.GetWidth();

        // bounds.size.x*4/8 is half the sprite width, so the centre sits half a width plus 0.5
        // left of x = width/2. Example: width 10 and sprite width 1 give x = 4.
        float newX = width/2f - GetComponent<Renderer>().bounds.size.x*4/8f - 0.5f;
        transform.position = new Vector3(newX, transform.position.y, transform.position.z);
    }
    
    protected override void PreButtonClicked()
    {
        base.PreButtonClicked();
        // Copies the block controller's static Freeze flag on every click. The play scene
        // controller is looked up once and then kept.
        Freeze = PokemonBlockController.Freeze;

        if (_playSceneController == null)
        {
            _playSceneController = FindObjectOfType<PlaySceneController>();
        }
    }
    
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();

        _playSceneController.PauseGame();
    }
}
