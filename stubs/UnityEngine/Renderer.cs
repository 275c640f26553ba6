// Stands in for UnityEngine.Renderer: nothing is drawn; its bounds are what a click hits.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;
        public int sortingOrder;

        public Material material
        {
            get { return _material ?? (_material = new Material()); }
        }

        public Bounds bounds
        {
            get
            {
                var size = Size();
                var scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(size.x * scale.x, size.y * scale.y, 0));
            }
        }

        internal virtual Vector2 Size()
        {
            return new Vector2(0, 0);
        }
    }
}
