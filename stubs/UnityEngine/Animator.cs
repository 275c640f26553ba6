// Stands in for UnityEngine.Animator: nothing is animated; it notes what it is asked.
namespace UnityEngine
{
    public sealed class Animator : Component
    {
        public void Play(string stateName)
        {
            Debug.Log(gameObject.name + " animation: " + stateName);
        }
    }
}
