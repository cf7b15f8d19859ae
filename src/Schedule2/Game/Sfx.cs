using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Schedule2.Game
{
    /// <summary>
    /// Thin wrappers for building a sound in code: AudioClip.Create, and filling it from a raw float array.
    /// </summary>
    internal static class Sfx
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return AudioClip.Create(name, lengthSamples, channels, frequency, stream);
        }

        public static bool SetData(AudioClip clip, Il2CppStructArray<float> data, int offset)
        {
            return clip != null && clip.SetData(data, offset);
        }
    }
}
