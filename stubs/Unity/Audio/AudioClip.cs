// Stand-in for Unity's AudioClip: name, sample count, channels and rate, made by AudioClip.Create
// or read from a PCM WAV file by Resources.Load. No samples are kept or sent to a sound device.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name;
            samples = lengthSamples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        /// <summary>In seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip(name, lengthSamples, channels, frequency);

        /// <summary>Nothing plays the samples, so they are not kept.</summary>
        public bool SetData(float[] data, int offsetSamples) => true;

        /// <summary>
        /// Reads a RIFF/WAVE file: channels, rate and sample size from its "fmt " chunk, the sample
        /// count from the size of its "data" chunk. Null when the file is not a WAV.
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
                    return new AudioClip(Path.GetFileNameWithoutExtension(file), size / bytesPerSample / channels, channels, frequency);
                }
                reader.BaseStream.Position = next;
            }
            return null;
        }
    }
}
