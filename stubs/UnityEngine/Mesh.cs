// Stands in for UnityEngine.Mesh: the data only; nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        public Color[] colors;

        public void RecalculateNormals()
        {
        }
    }
}
