// Stands in for UnityEngine.Camera: an orthographic camera of size 5 on a 16:9 screen.
namespace UnityEngine
{
    public sealed class Camera : Component
    {
        public float orthographicSize = 5;
        /// <summary>
        /// Fixed at 16:9 in this stub; Unity works it out from the screen size.
        /// </summary>
        public float aspect = 16f / 9;

        public static Camera main
        {
            get
            {
                var go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }
}
