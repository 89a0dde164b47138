// A stand-in for the Unity engine's audio: clips keep their samples, and with no sound device here the
// speaker only records what it plays.
namespace UnityEngine
{
    public sealed class AudioClip
    {
        public string name;
        private float[] data;

        public int samples { get { return data.Length; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels] };
        }

        public void SetData(float[] data, int offsetSamples) { System.Array.Copy(data, 0, this.data, offsetSamples, data.Length); }

        public void GetData(float[] data, int offsetSamples) { System.Array.Copy(this.data, offsetSamples, data, 0, data.Length); }
    }

    public sealed class AudioSource : Component
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }
}
