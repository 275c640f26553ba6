// Stands in for UnityEngine.Time: the frame clock that Engine.Step advances.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }
}
