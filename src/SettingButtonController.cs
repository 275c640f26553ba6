/*
 * Opens the settings layer at (0, 0, -5); in the play scene it first destroys the button's parent
 * object.
 */
using UnityEngine;

public class SettingButtonController : BaseButtonController 
{
	public GameObject SettingLayer;

	protected override void OnButtonClicked ()
	{
        base.OnButtonClicked();
	    // Contains matches any loaded level whose name includes "PlayScene".
	    if (Application.loadedLevelName.Contains("PlayScene"))
	    {
	        Destroy(transform.parent.gameObject);
	    }
		Instantiate (SettingLayer, new Vector3 (0, 0, -5), Quaternion.identity);
	}
}
