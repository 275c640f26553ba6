/*
 * Controls the multiplayer pause layer and can reduce it to a single centred quit button.
 */
using UnityEngine;

public class PauseMultiplayerLayerController : MonoBehaviour
{
    private Transform _quitButton;
    private Transform _continueButton;


    private void Awake()
    {
        // Children are found by name in Awake, so HideContinueButton needs children named
        // QuitButton and ContinueButton.
        _quitButton = transform.Find("QuitButton");
        _continueButton = transform.Find("ContinueButton");
    }

    public void HideContinueButton()
    {
        _continueButton.gameObject.SetActive(false);
        // Only x is set to 0; the quit button keeps its y and z.
        _quitButton.localPosition = new Vector3(0, _quitButton.localPosition.y, _quitButton.localPosition.z);
    }
}
