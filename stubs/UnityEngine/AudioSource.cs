// Stands in for UnityEngine.AudioSource: no sound is played; it notes what it is asked.
namespace UnityEngine
{
    public sealed class AudioSource : Component
    {
        public void Play()
        {
            Debug.Log("Music: play");
        }

        public void Stop()
        {
            Debug.Log("Music: stop");
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Debug.Log("Sound: " + clip.name);
        }
    }
}
