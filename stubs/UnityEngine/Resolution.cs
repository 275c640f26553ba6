// Stands in for UnityEngine.Resolution.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
    }
}
