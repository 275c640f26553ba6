/*
 * Opens the game's store page through Application.OpenURL so the player can rate it.
 */
using UnityEngine;

public class StaticInterop
{
    private const string StoreUrl = "market://details?id=com.pokemon.onet";

    public static void RatingGame()
    {
        Application.OpenURL(StoreUrl);
    }
}
