// Stands in for UnityEngine.WaitForSeconds: a coroutine waits this long on the frame clock.
namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
