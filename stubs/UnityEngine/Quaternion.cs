// Stands in for UnityEngine.Quaternion: only the identity rotation is asked for.
namespace UnityEngine
{
    public struct Quaternion
    {
        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }
    }
}
