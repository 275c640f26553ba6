// Stands in for UnityEngine.MeshRenderer: as large as the text of its TextMesh, or as its MeshFilter's mesh.
using System.Linq;

namespace UnityEngine
{
    public sealed class MeshRenderer : Renderer
    {
        private const float CharacterWidth = 0.15f;
        private const float LineHeight = 0.3f;

        /// <summary>
        /// Text is sized from fixed per-character widths and line heights, not from font metrics as
        /// in Unity.
        /// </summary>
        internal override Vector2 Size()
        {
            var textMesh = GetComponent<TextMesh>();
            if (textMesh != null && textMesh.text != null)
            {
                var lines = textMesh.text.Split('\n');
                return new Vector2(lines.Max(l => l.Length) * CharacterWidth, lines.Length * LineHeight);
            }
            var meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.mesh == null || meshFilter.mesh.vertices.Length == 0)
            {
                return base.Size();
            }
            var vertices = meshFilter.mesh.vertices;
            return new Vector2(vertices.Max(v => v.x) - vertices.Min(v => v.x), vertices.Max(v => v.y) - vertices.Min(v => v.y));
        }
    }
}
