/*
 * Gives the visible world size of the main orthographic camera.
 */
using Eppy;
using UnityEngine;

public class ScreenUtility
{
    public static float GetWidth()
    {
        // orthographicSize is half the height: size 5 with aspect 16/9 gives height 10 and width ≈
        // 17.78.
        var cameraHeight = Camera.main.orthographicSize*2;
        var cameraWidth = Camera.main.aspect*cameraHeight;
        return cameraWidth;
    }

    public static float GetHeight()
    {
        return Camera.main.orthographicSize*2;
    }
}
