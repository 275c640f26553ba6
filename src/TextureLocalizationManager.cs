/*
 * Holds a Key on a SpriteRenderer object; Awake is empty.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TextureLocalizationManager : MonoBehaviour
{
    public string Key;

    void Awake()
    {
    }
}
