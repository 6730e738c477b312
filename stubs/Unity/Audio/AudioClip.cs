// Stand-in for Unity's AudioClip: sample data in memory, made by AudioClip.Create or read from a
// PCM WAV file by Resources.Load. Nothing is ever sent to a sound device.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data;

        private AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name;
            samples = lengthSamples;
            this.channels = channels;
            this.frequency = frequency;
            data = new float[lengthSamples * channels];
        }

        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        /// <summary>In seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip(name, lengthSamples, channels, frequency);

        /// <summary>Copies interleaved samples in from offsetSamples on (as much as fits).</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// <summary>
        /// Reads a RIFF/WAVE file: channels and rate from its "fmt " chunk, 8- or 16-bit PCM samples
        /// from its "data" chunk. Null when the file is not a WAV.
        /// </summary>
        internal static AudioClip LoadWav(string file)
        {
            using var reader = new BinaryReader(File.OpenRead(file));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") return null;
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") return null;
            int channels = 1, frequency = 44100, bits = 16;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    reader.ReadInt16(); // format (1 = PCM)
                    channels = reader.ReadInt16();
                    frequency = reader.ReadInt32();
                    reader.ReadInt32(); // byte rate
                    reader.ReadInt16(); // block align
                    bits = reader.ReadInt16();
                }
                else if (id == "data")
                {
                    int bytesPerSample = Math.Max(1, bits / 8);
                    byte[] raw = reader.ReadBytes(size);
                    var clip = new AudioClip(Path.GetFileNameWithoutExtension(file), raw.Length / bytesPerSample / channels, channels, frequency);
                    for (int i = 0; i < clip.data.Length; i++)
                    {
                        clip.data[i] = bits == 8 ? (raw[i] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(raw, i * 2) / 32768f
                            : 0f;
                    }
                    return clip;
                }
                reader.BaseStream.Position = next;
            }
            return null;
        }
    }
}
