// Stands in for UnityEngine.AudioSource, AudioClip and AudioType: keeps the playback state and clock, makes no sound.
using System;
namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, WAV = 20 }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        internal static AudioClip Blank(string name) => new AudioClip { name = name };

        // Length from a RIFF/WAVE header (byte rate and data chunk size); other formats give 0.
        internal static AudioClip FromData(byte[] d, string name)
        {
            var clip = new AudioClip { name = name };
            if (d == null || d.Length < 12 || Tag(d, 0) != "RIFF" || Tag(d, 8) != "WAVE") return clip;
            int byteRate = 0;
            for (int p = 12; p + 8 <= d.Length;)
            {
                string id = Tag(d, p);
                int size = BitConverter.ToInt32(d, p + 4);
                if (id == "fmt " && p + 16 <= d.Length) byteRate = BitConverter.ToInt32(d, p + 12);
                if (id == "data") { if (byteRate > 0) clip.length = Math.Min(size, d.Length - p - 8) / (float)byteRate; break; }
                if (size < 0) break;
                p += 8 + size + (size & 1);
            }
            return clip;
        }
        static string Tag(byte[] d, int o) => System.Text.Encoding.ASCII.GetString(d, o, 4);
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float pos, startedAt;   // position (seconds) when last started/set, and Time.time then
        bool playing, paused;

        public AudioClip clip { get => clipValue; set { clipValue = value; pos = 0; playing = paused = false; } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        // Playback follows the stand-in's clock (Time.time) times pitch, and stops at the clip's end unless looping.
        public float time
        {
            get { Advance(); return pos; }
            set { Advance(); pos = Math.Clamp(value, 0f, clipValue != null ? clipValue.length : 0f); startedAt = Time.time; }
        }

        void Advance()
        {
            if (!playing || paused) return;
            float len = clipValue != null ? clipValue.length : 0f;
            pos += (Time.time - startedAt) * pitch;
            startedAt = Time.time;
            if (pos >= len) { if (loop && len > 0) pos %= len; else { pos = 0; playing = false; } }
        }

        public void Play() { if (clipValue == null) return; Advance(); playing = true; paused = false; startedAt = Time.time; }
        public void Pause() { Advance(); paused = true; }
        public void UnPause() { if (playing && paused) { paused = false; startedAt = Time.time; } }
        public void Stop() { playing = paused = false; pos = 0; }
    }
}
