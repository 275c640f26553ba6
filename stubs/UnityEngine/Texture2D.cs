// Stands in for UnityEngine.Texture2D.
namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        public int width;
        public int height;
    }
}
