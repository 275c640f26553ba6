/*
 * Holds a Key and a maximum text size of 20 beside a required TextMesh; Awake does nothing, so the
 * text is left as it is.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class StringLocalizationManager : MonoBehaviour
{
	public string Key;
	public int TextMaxSize = 20;
    private void Awake()
    {
    }
}
