// Stands in for UnityEngine.AudioClip: a blank placeholder.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }
}
