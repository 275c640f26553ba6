// Stands in for UnityEngine.Rect: only its size is read.
namespace UnityEngine
{
    public struct Rect
    {
        public float width;
        public float height;

        /// <summary>
        /// x and y are dropped in this stub; Unity keeps them.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
