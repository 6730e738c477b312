// Stand-in for the devices Unity would talk to (webcams, the phone's AR session): their settings,
// read from environment variables and overridable by code, and their reset between runs.
using System;

namespace UnityEngine.StandIn
{
    public static class Devices
    {
        /// <summary>STANDIN_WEBCAMS: `Name=folder;Name2=folder`. Each camera plays the PPM/PGM files of its folder in name order.</summary>
        public static string WebcamSpec { get; set; } = Environment.GetEnvironmentVariable("STANDIN_WEBCAMS") ?? "";

        /// <summary>STANDIN_AR: `ready` (the session tracks and finds a table) or `unsupported` (the default).</summary>
        public static string ArMode { get; set; } = Environment.GetEnvironmentVariable("STANDIN_AR") ?? "unsupported";

        internal static bool ArReady => string.Equals(ArMode?.Trim(), "ready", StringComparison.OrdinalIgnoreCase);

        /// <summary>Called by Engine.Reset: stops the cameras and puts the AR session back to None.</summary>
        internal static void Reset()
        {
            WebCamTexture.StopAll();
            RenderTexture.active = null;
            XR.ARFoundation.ARSession.ResetDevice();
        }
    }
}
