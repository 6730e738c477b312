// TEMPORARY (to be replaced by the audio helper)
namespace UnityEngine
{
    public sealed class AudioClip : Object { internal static AudioClip LoadWav(string file) => new AudioClip(); }
}
