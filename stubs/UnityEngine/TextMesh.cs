// Stands in for UnityEngine.TextMesh: the text an object shows.
namespace UnityEngine
{
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }
}
