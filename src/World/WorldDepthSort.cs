namespace LucillesJourney.World
{
    /// <summary>
    /// Sorting-order bands for a dressed environment, so characters pass in front of or
    /// behind scenery based on position while ground, floor and overlay layers keep
    /// fixed bands.
    /// </summary>
    public static class WorldDepthSort
    {
        public const int GroundOrder = -30000;
        public const int FloorOrder = -20000;
        public const int AboveOrder = 20000;
        public const int MarkerOrder = 25000;

        public const int OrderPerPixel = 4;
        public const int YOrderRange = 15000;

        /// <summary>
        /// Sorting order for a sprite whose baseline sits at the given height in pixels;
        /// higher baselines sort further back.
        /// </summary>
        public static int OrderForBaseline(float baselineYPx)
            => -UnityEngine.Mathf.Clamp(
                UnityEngine.Mathf.RoundToInt(baselineYPx * OrderPerPixel),
                0, YOrderRange);

        /// <summary>
        /// At 4 orders per pixel, +2 puts the player in front of a prop with the same baseline
        /// without passing one a whole pixel lower.
        /// </summary>
        public const int PlayerBias = 2;

        /// <summary>
        /// Baseline order plus a small player bias.
        /// </summary>
        public static int OrderForPlayer(float feetYPx)
            => OrderForBaseline(feetYPx) + PlayerBias;
    }
}
