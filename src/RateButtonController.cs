/*
 * Rate button: runs base click handling, then calls StaticInterop.RatingGame.
 */
using UnityEngine;

public class RateButtonController : BaseButtonController
{
	protected override void OnButtonClicked()
	{
		base.OnButtonClicked();
        StaticInterop.RatingGame();
	}
}
