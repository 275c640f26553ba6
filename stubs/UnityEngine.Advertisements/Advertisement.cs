// Stands in for the Unity Ads service: no ad is ever ready.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return false;
        }
    }
}
