// Stands in for UnityEngine.Input: a key that Engine.ReleaseKey released is up for one frame.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyUp(KeyCode key)
        {
            return Engine.KeyUp == key;
        }
    }
}
