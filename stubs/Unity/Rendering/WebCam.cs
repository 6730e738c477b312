// Stand-in for Unity's webcams (WebCamTexture, WebCamDevice, Resolution). The cameras are those
// named by StandIn.Devices.WebcamSpec (STANDIN_WEBCAMS, `Name=folder;Name2=folder`); each plays the
// binary PPM (P6) / PGM (P5) files of its folder in name order at its frame rate, looping. A camera
// whose folder holds no such file gives no picture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct WebCamDevice
    {
        internal string folder;
        /// <summary>
        /// Unity's WebCamDevice also has isFrontFacing, kind and depthCameraName, none of which
        /// this one has.
        /// </summary>
        public string name { get; internal set; }
        /// <summary>The frame sizes found in the camera's folder (null when it holds none).</summary>
        public Resolution[] availableResolutions { get; internal set; }
    }

    /// <summary>
    /// Unity's WebCamTexture also has Pause and GetPixels, which this one lacks, so a camera here
    /// can only be started and stopped.
    /// </summary>
    public sealed class WebCamTexture : Texture
    {
        private const int DefaultFps = 30;
        private static readonly List<WebCamTexture> playing = new List<WebCamTexture>();
        private List<string> frames = new List<string>();
        private float startedAt;
        private int lastFrame;
        private string shownFile;

        static WebCamTexture() { Engine.BeforeFrame += AdvanceAll; }

        public WebCamTexture(string deviceName) : this(deviceName, 0, 0, 0) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            w = h = 16; // Unity's size until the first frame arrives
        }

        public static WebCamDevice[] devices
        {
            get
            {
                var list = new List<WebCamDevice>();
                foreach (string entry in (Devices.WebcamSpec ?? "").Split(';'))
                {
                    int eq = entry.IndexOf('=');
                    if (eq <= 0) continue;
                    string folder = Path.GetFullPath(entry.Substring(eq + 1).Trim());
                    Resolution[] sizes = FrameFiles(folder).Select(f => f.size).Distinct()
                        .Select(s => new Resolution { width = s.w, height = s.h, refreshRate = DefaultFps }).ToArray();
                    list.Add(new WebCamDevice { name = entry.Substring(0, eq).Trim(), folder = folder, availableResolutions = sizes.Length > 0 ? sizes : null });
                }
                return list.ToArray();
            }
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>True in the frame a new camera frame arrived.</summary>
        public bool didUpdateThisFrame { get; private set; }
        /// <summary>
        /// Both are fixed here at 0 and false. In Unity they report how the device delivers its
        /// frames, so phone cameras can give a non-zero angle or a mirrored picture.
        /// </summary>
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;

        /// <summary>An empty name plays the first camera, as in Unity.</summary>
        public void Play()
        {
            if (isPlaying) return;
            WebCamDevice[] all = devices;
            WebCamDevice device = all.FirstOrDefault(d => d.name == deviceName);
            if (device.name == null && string.IsNullOrEmpty(deviceName) && all.Length > 0) device = all[0];
            frames = device.folder == null ? new List<string>() : ChooseFrames(device.folder);
            isPlaying = true;
            lastFrame = -1;
            playing.Add(this);
        }

        public void Stop()
        {
            isPlaying = false;
            didUpdateThisFrame = false;
            playing.Remove(this);
        }

        internal override void OnDestroyedInternal() => Stop();

        internal static void StopAll() { foreach (WebCamTexture t in playing.ToList()) t.Stop(); }

        /// <summary>The files of the size nearest the requested one (the first size when none is requested).</summary>
        private List<string> ChooseFrames(string folder)
        {
            var files = FrameFiles(folder);
            if (files.Count == 0) return new List<string>();
            (int w, int h) size = files[0].size;
            if (requestedWidth > 0 && requestedHeight > 0)
                size = files.Select(f => f.size).Distinct()
                    .OrderBy(s => Math.Abs(s.w - requestedWidth) + Math.Abs(s.h - requestedHeight)).First();
            return files.Where(f => f.size == size).Select(f => f.path).ToList();
        }

        private static List<(string path, (int w, int h) size)> FrameFiles(string folder)
        {
            var result = new List<(string, (int, int))>();
            if (!Directory.Exists(folder)) return result;
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (NetPbm.ReadSize(file, out int fw, out int fh)) result.Add((file, (fw, fh)));
            }
            return result;
        }

        private static void AdvanceAll()
        {
            foreach (WebCamTexture t in playing.ToList()) t.Advance();
        }

        private void Advance()
        {
            didUpdateThisFrame = false;
            if (frames.Count == 0) return;
            if (lastFrame < 0) startedAt = Time.unscaledTime; // the first frame arrives in the frame after Play
            float fps = requestedFPS > 0f ? requestedFPS : DefaultFps;
            int frame = (int)Math.Floor((Time.unscaledTime - startedAt) * fps + 1e-3f);
            if (frame == lastFrame) return;
            lastFrame = frame;
            string file = frames[frame % frames.Count];
            if (file != shownFile)
            {
                Pixels = NetPbm.Load(file, out w, out h);
                shownFile = file;
            }
            didUpdateThisFrame = true;
        }
    }

    /// <summary>Reads binary PPM (P6) and PGM (P5) files into Color32 rows, bottom row first.</summary>
    internal static class NetPbm
    {
        internal static bool ReadSize(string file, out int width, out int height)
        {
            byte[] head = new byte[512];
            int n;
            using (FileStream s = File.OpenRead(file)) n = s.Read(head, 0, head.Length);
            return ReadHeader(head, n, out _, out width, out height, out _, out _);
        }

        internal static Color32[] Load(string file, out int width, out int height)
        {
            byte[] bytes = File.ReadAllBytes(file);
            if (!ReadHeader(bytes, bytes.Length, out bool color, out width, out height, out int maxVal, out int pos))
                throw new InvalidDataException("Not a binary PPM/PGM file: " + file);
            int channels = color ? 3 : 1, size = maxVal > 255 ? 2 : 1;
            var pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            for (int x = 0; x < width; x++)
            {
                int at = pos + ((row * width + x) * channels) * size;
                byte r = Sample(bytes, at, size, maxVal);
                byte g = color ? Sample(bytes, at + size, size, maxVal) : r;
                byte b = color ? Sample(bytes, at + 2 * size, size, maxVal) : r;
                pixels[(height - 1 - row) * width + x] = new Color32(r, g, b, 255);
            }
            return pixels;
        }

        private static byte Sample(byte[] bytes, int at, int size, int maxVal)
        {
            int v = size == 2 ? (bytes[at] << 8) | bytes[at + 1] : bytes[at];
            return (byte)(maxVal == 255 ? v : (v * 255 + maxVal / 2) / maxVal);
        }

        private static bool ReadHeader(byte[] b, int length, out bool color, out int width, out int height, out int maxVal, out int pos)
        {
            color = false; width = height = maxVal = 0; pos = 2;
            if (length < 3 || b[0] != 'P' || (b[1] != '6' && b[1] != '5')) return false;
            color = b[1] == '6';
            var values = new int[3];
            for (int i = 0; i < 3; i++)
            {
                while (pos < length && (char.IsWhiteSpace((char)b[pos]) || b[pos] == '#'))
                {
                    if (b[pos] == '#') while (pos < length && b[pos] != '\n') pos++;
                    else pos++;
                }
                int start = pos;
                while (pos < length && b[pos] >= '0' && b[pos] <= '9') values[i] = values[i] * 10 + (b[pos++] - '0');
                if (pos == start) return false;
            }
            pos++; // the single whitespace byte before the samples
            width = values[0]; height = values[1]; maxVal = values[2];
            return width > 0 && height > 0 && maxVal > 0 && maxVal < 65536;
        }
    }
}
