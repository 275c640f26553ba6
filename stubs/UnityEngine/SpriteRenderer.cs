// Stands in for UnityEngine.SpriteRenderer: as large as its sprite.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        internal override Vector2 Size()
        {
            return sprite == null ? base.Size() : sprite.Size;
        }
    }
}
