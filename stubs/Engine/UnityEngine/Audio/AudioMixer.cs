// Stands in for UnityEngine.Audio.AudioMixer: exposed parameters are kept, nothing is mixed.
using System.Collections.Generic;
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}
