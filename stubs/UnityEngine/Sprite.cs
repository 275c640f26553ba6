// Stands in for UnityEngine.Sprite: a blank placeholder, one world unit square unless made from a texture.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Vector2 Size = new Vector2(1, 1);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture.name, Size = new Vector2(rect.width / 100, rect.height / 100) };
        }
    }
}
