// Stands in for UnityEngine.Random.
namespace UnityEngine
{
    /// <summary>
    /// The int Range excludes max, like Unity's.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static int Range(int min, int max)
        {
            return Generator.Next(min, max);
        }
    }
}
