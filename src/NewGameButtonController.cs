/*
 * Menu button that replaces its whole menu with the game-mode selection layer and closes banner
 * ads.
 */
using UnityEngine;

public class NewGameButtonController : BaseButtonController
{
    public GameObject GameModeLayer;
    
    protected override void OnButtonClicked()
    {
        base.OnButtonClicked();

        // Destroys the top-level object of the button's hierarchy, then creates the mode layer at
        // z -5.
        Destroy(transform.root.gameObject);
        Instantiate(GameModeLayer, new Vector3(0, 0, -5), Quaternion.identity);

        FindObjectOfType<EcoTools>().CloseBannerAds();
    }
}
