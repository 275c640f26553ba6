// Stands in for EcoTools, the publisher's ad and analytics component: it prints what it is asked and shows nothing.
using UnityEngine;

public class EcoTools : MonoBehaviour
{
    public static bool show_popup;
    public static bool isUnityAds;

    public void CloseBannerAds()
    {
        print("EcoTools: close banner ads");
    }

    public void ShowAds()
    {
        print("EcoTools: show ads");
    }

    public void ShowVideo()
    {
        print("EcoTools: show video");
    }

    public void AnalyticsNewGame(string mode)
    {
        print("EcoTools: new game " + mode);
    }
}
