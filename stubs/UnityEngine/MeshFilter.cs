// Stands in for UnityEngine.MeshFilter.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }
}
