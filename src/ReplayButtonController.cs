/*
 * Restarts the level in place. It clears the blocks and generates a new map, lays the blocks out,
 * resets the timer, removes the parent popup and resets the level. Banner ads are closed last.
 */
using UnityEngine;

public class ReplayButtonController : BaseButtonController
{
    protected override void OnButtonClicked()
    {
        var playSceneController = GameObject.FindGameObjectWithTag("GameController").GetComponent<PlaySceneController>();
        if (playSceneController != null)
        {
            // Old blocks are cleared before the new map is generated and arranged.
            playSceneController.ClearPokemon();
            playSceneController.GenerateMap();
            playSceneController.ArrangePokemonBlocks();
            playSceneController.ResetTimer();
            Destroy(transform.parent.gameObject);
            playSceneController.ResetLevel();
        }
        // Runs whether or not a controller was found.
        FindObjectOfType<EcoTools>().CloseBannerAds();
    }
}
