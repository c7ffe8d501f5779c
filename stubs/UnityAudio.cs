// Stand-in for Unity's audio (UnityEngine): clips, an audio source that plays through the frames,
// its output and spectrum (the FFT and window from MathNet.Numerics), the microphone device and
// Resources, which loads the WAV files shipped under Resources/.
using System;
using System.IO;
using System.Numerics;
using System.Text;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate { get { return 44100; } }
    }

    public enum FFTWindow { BlackmanHarris }

    /// <summary>Mono samples at a rate.</summary>
    public class AudioClip : Object
    {
        internal float[] data;

        public int frequency { get; private set; }
        public int samples { get { return data.Length; } }
        public float length { get { return samples / (float)frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples], frequency = frequency };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples, data, 0, Math.Min(data.Length, samples - offsetSamples));
            return true;
        }

        /// <summary>Copies what fits.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples, Math.Min(data.Length, samples - offsetSamples));
            return true;
        }

        /// <summary>The first channel of a 16-bit PCM WAV file.</summary>
        public static AudioClip LoadWav(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            int channels = 1, rate = 44100;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string chunk = Encoding.ASCII.GetString(bytes, at, 4);
                int size = Math.Min(BitConverter.ToInt32(bytes, at + 4), bytes.Length - at - 8);
                if (chunk == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, at + 10);
                    rate = BitConverter.ToInt32(bytes, at + 12);
                }
                else if (chunk == "data")
                {
                    AudioClip clip = Create(Path.GetFileNameWithoutExtension(path), size / 2 / channels, channels, rate, false, false);
                    for (int i = 0; i < clip.samples; i++) clip.data[i] = BitConverter.ToInt16(bytes, at + 8 + i * 2 * channels) / 32768f;
                    return clip;
                }
                at += 8 + size + (size & 1);
            }
            throw new InvalidDataException(path + " holds no PCM data");
        }
    }

    /// <summary>Plays its clip through the frames at the clip's rate times pitch.</summary>
    public class AudioSource : Behaviour
    {
        double position;

        public AudioClip clip;
        public float pitch = 1f;
        public bool loop, mute, bypassEffects;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            position = 0;
            isPlaying = true;
            Debug.Log("[sound] " + clip.name + ", " + clip.length.ToString("0.00") + " s at pitch " + pitch + (mute ? ", muted" : ""));
        }

        public void Stop() { isPlaying = false; }

        internal override void Tick()
        {
            if (!isPlaying) return;
            position += Time.deltaTime * clip.frequency * pitch;
            if (position < clip.samples) return;
            if (loop) position -= clip.samples;
            else isPlaying = false;
        }

        /// <summary>The last samples heard, at the output rate.</summary>
        void Heard(float[] output)
        {
            double step = isPlaying ? pitch * clip.frequency / AudioSettings.outputSampleRate : 0;
            for (int j = 0; j < output.Length; j++)
            {
                long i = (long)(position - (output.Length - j) * step);
                output[j] = isPlaying && i >= 0 && i < clip.samples ? clip.data[i] : 0f;
            }
        }

        public void GetOutputData(float[] samples, int channel) { Heard(samples); }

        /// <summary>Magnitudes of the last 2N samples heard under the window: N bins up to half the output rate.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            float[] heard = new float[2 * n];
            Heard(heard);
            double[] weights = Window.BlackmanHarris(2 * n);
            Complex[] bins = new Complex[2 * n];
            for (int i = 0; i < bins.Length; i++) bins[i] = heard[i] * weights[i];
            Fourier.Forward(bins, FourierOptions.Matlab);
            for (int k = 0; k < n; k++) samples[k] = (float)(bins[k].Magnitude / n);
        }
    }

    /// <summary>One device, whose sound the host hands in as input (silence when none).</summary>
    public static class Microphone
    {
        static bool recording;

        public static AudioClip input;

        public static string[] devices { get { return new[] { "Microphone" }; } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = true;
            AudioClip clip = AudioClip.Create(deviceName, lengthSec * frequency, 1, frequency, false, false);
            for (int i = 0; input != null && i < clip.samples; i++)
            {
                long j = (long)i * input.frequency / frequency;
                if (j >= input.samples) break;
                clip.data[i] = input.data[j];
            }
            return clip;
        }

        public static void End(string deviceName) { recording = false; }

        public static bool IsRecording(string deviceName) { return recording; }
    }

    public static class Resources
    {
        /// <summary>The clip in the WAV file at Resources/{path}.wav beside the program.</summary>
        public static Object Load(string path)
        {
            return AudioClip.LoadWav(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav"));
        }
    }
}
