using UnityEngine;

namespace LucillesJourney.AR
{
    /// <summary>
    /// Estimates how the camera image has moved between two frames, so the board can keep its
    /// place on the table.
    ///
    /// Each frame is blitted into a small render texture, flipped as needed, read back and
    /// converted to luminance. Patches on a grid in the previous frame are matched against a
    /// small window of the new one. A patch with no texture to lock onto is skipped, and so is
    /// a match that is not clearly better than the rest of the window. A scale, rotation and
    /// shift is then fitted to the matches, with one round of outlier rejection.
    ///
    /// NOT thread-safe: the buffers, the fit and the render textures are reused each frame.
    /// Only one instance runs, on the main thread, from the tabletop's Update.
    /// </summary>
    public sealed class WebcamMotionTracker : System.IDisposable
    {
        /// <summary>
        /// Every buffer is this many pixels wide, and FollowScene divides by it to turn tracker
        /// pixels into canvas points.
        /// </summary>
        public const int Width  = 160;
        const int Half          = 6;        // Patch is (2 * Half) wide.
        const int Radius        = 7;        // Search distance either side, in pixels.
        const int Cols          = 7;        // Grid of points across the frame.
        const int Rows          = 4;
        /// <summary>
        /// Must stay at least Half + Radius (13) so a patch shifted by the full search window never
        /// reads outside the buffer. Example: cx = 146 reaches at most 146 - 6 + 11 + 7 = 158 &lt;
        /// 160.
        /// </summary>
        const int Margin        = 14;
        const float MinTexture  = 3f;       // Mean deviation below which a patch has nothing to lock onto.

        /// <summary>
        /// The buffer keeps the camera's aspect. Example: 1280x720 gives 160 * 720 / 1280 = 90
        /// rows.
        /// </summary>
        int   height;   // Rows in the buffers; the width stays at Width.
        RenderTexture mid, small;
        Texture2D     readback;
        byte[] prev, cur;
        bool   havePrev;
        bool   lastFlipX, lastFlipY;

        readonly float[] px = new float[Cols * Rows], py = new float[Cols * Rows];
        readonly float[] fx = new float[Cols * Rows], fy = new float[Cols * Rows];
        readonly float[] residual = new float[Cols * Rows], sorted = new float[Cols * Rows];
        readonly bool[]  keep = new bool[Cols * Rows];
        /// <summary>
        /// One sum of absolute differences per candidate offset: 15 x 15 = 225 entries.
        /// </summary>
        readonly int[]   sad  = new int[(2 * Radius + 1) * (2 * Radius + 1)];

        /// <summary>Discards the reference frame, e.g. when the camera changes or is re-framed.</summary>
        public void Reset() => havePrev = false;

        /// <summary>Captures the next frame and returns the motion since the previous one.</summary>
        public bool Step(WebCamTexture cam, bool flipX, bool flipY,
                         out float a, out float b, out Vector2 t)
        {
            // An identity motion is returned whenever the step fails.
            a = 1f; b = 0f; t = Vector2.zero;
            // A width under 100 is treated as no usable frame yet.
            if (cam == null || !cam.isPlaying || cam.width < 100) return false;
            EnsureBuffers(cam);
            // A mirrored frame compared with an unmirrored one would read as a large false motion,
            // so a flip change drops the reference.
            if (flipX != lastFlipX || flipY != lastFlipY) { havePrev = false; lastFlipX = flipX; lastFlipY = flipY; }

            Capture(cam, flipX, flipY);
            // The first frame after a reset only becomes the reference and yields no motion.
            bool ok = havePrev && Estimate(out a, out b, out t);

            // The new frame becomes the reference even when the estimate fails, so the next step
            // always compares consecutive frames. The old buffer is reused, so nothing is
            // allocated.
            byte[] swap = prev; prev = cur; cur = swap;
            havePrev = true;
            return ok;
        }

        void EnsureBuffers(WebCamTexture cam)
        {
            // The lower bound of 36 rows keeps the vertical grid and search window inside the
            // buffer.
            int wanted = Mathf.Clamp(Mathf.RoundToInt(Width * cam.height / (float)cam.width), 36, 240);
            // Textures and buffers are rebuilt only when the row count changes, and that discards
            // the reference frame.
            if (small != null && wanted == height) return;
            Dispose();
            height = wanted;
            // The intermediate texture at twice the final size splits the downscale into two
            // bilinear steps, so each final pixel blends more of the camera image.
            mid   = new RenderTexture(Width * 2, height * 2, 0, RenderTextureFormat.ARGB32) { filterMode = FilterMode.Bilinear };
            small = new RenderTexture(Width, height, 0, RenderTextureFormat.ARGB32) { filterMode = FilterMode.Bilinear };
            readback = new Texture2D(Width, height, TextureFormat.RGBA32, false);
            prev = new byte[Width * height];
            cur  = new byte[Width * height];
            havePrev = false;
        }

        // The flips are a negative scale with an offset of one on the flipped axis.
        void Capture(WebCamTexture cam, bool flipX, bool flipY)
        {
            // A scale of -1 with an offset of 1 maps u to 1 - u, and likewise for v.
            Graphics.Blit(cam, mid, new Vector2(flipX ? -1 : 1, flipY ? -1 : 1), new Vector2(flipX ? 1 : 0, flipY ? 1 : 0));
            Graphics.Blit(mid, small);

            // The previously active render texture is restored so other rendering is unaffected.
            var active = RenderTexture.active;
            RenderTexture.active = small;
            readback.ReadPixels(new Rect(0, 0, Width, height), 0, 0, false);
            RenderTexture.active = active;

            // The RGBA32 layout gives one Color32 per pixel, in the same row order as cur.
            var data = readback.GetRawTextureData<Color32>();
            for (int i = 0; i < cur.Length; i++)
            {
                var c = data[i];
                // The weights sum to 256, so >> 8 divides by 256 and the result stays within
                // 0..255. Example: white gives 255.
                cur[i] = (byte)((c.r * 77 + c.g * 150 + c.b * 29) >> 8);
            }
        }

        // Flow at a grid of points, taken relative to the frame's centre, then a fit over them.
        bool Estimate(out float a, out float b, out Vector2 t)
        {
            a = 1f; b = 0f; t = Vector2.zero;
            // Points are taken about the frame centre, so the fitted scale and rotation turn about
            // the centre. FollowScene uses the same origin.
            float ox = Width / 2f, oy = height / 2f;
            int n = 0;
            for (int gy = 0; gy < Rows; gy++)
            for (int gx = 0; gx < Cols; gx++)
            {
                // Integer spacing across the frame. Example: for x, 14 + gx * 132 / 6 gives 14,
                // 36, 58 … 146.
                int cx = Margin + gx * (Width - 2 * Margin) / (Cols - 1), cy = Margin + gy * (height - 2 * Margin) / (Rows - 1);
                if (!Flow(cx, cy, out float dx, out float dy)) continue;
                px[n] = cx - ox; py[n] = cy - oy;
                fx[n] = dx;      fy[n] = dy;
                n++;
            }
            // With fewer than six textured, unambiguous patches, the fit is not attempted.
            if (n < 6) return false;
            return Fit(n, out a, out b, out t);
        }

        // The best match at integer offsets, refined to sub-pixel by parabola fits through the minimum.
        bool Flow(int cx, int cy, out float dx, out float dy)
        {
            dx = dy = 0f;
            int x0 = cx - Half, y0 = cy - Half, size = Half * 2;

            // A patch of featureless sky would match anywhere equally well and drag the whole fit.
            int lumaSum = 0;
            for (int y = 0; y < size; y++)
            {
                int row = (y0 + y) * Width + x0;
                for (int x = 0; x < size; x++) lumaSum += prev[row + x];
            }
            int mean = lumaSum / (size * size);
            int texture = 0;
            for (int y = 0; y < size; y++)
            {
                int row = (y0 + y) * Width + x0;
                for (int x = 0; x < size; x++) texture += Mathf.Abs(prev[row + x] - mean);
            }
            // The mean absolute deviation must reach 3 grey levels.
            if ((float)texture / (size * size) < MinTexture) return false;

            int side = 2 * Radius + 1;
            int best = int.MaxValue, bestIndex = 0;
            long total = 0;
            for (int ty = -Radius; ty <= Radius; ty++)
            for (int tx = -Radius; tx <= Radius; tx++)
            {
                int sum = 0;
                for (int y = 0; y < size; y++)
                {
                    int row = (y0 + y) * Width + x0;
                    int shiftedRow = (y0 + y + ty) * Width + x0 + tx;
                    for (int x = 0; x < size; x++) sum += Mathf.Abs(prev[row + x] - cur[shiftedRow + x]);
                }
                int index = (ty + Radius) * side + (tx + Radius);
                sad[index] = sum;
                total += sum;
                if (sum < best) { best = sum; bestIndex = index; }
            }
            // The best sum must fall below 85% of the window's mean. A flat or repeating patch
            // fails this test.
            if (best > 0.85f * total / sad.Length) return false;   // Barely better than the average: ambiguous.

            int tbx = bestIndex % side, tby = bestIndex / side;
            // A parabola needs neighbours on both sides, so a best match on the window edge gets
            // no sub-pixel refinement.
            bool insideX = tbx > 0 && tbx < side - 1, insideY = tby > 0 && tby < side - 1;
            dx = (tbx - Radius) + SubPixel(insideX, insideX ? sad[bestIndex - 1] : 0, best, insideX ? sad[bestIndex + 1] : 0);
            dy = (tby - Radius) + SubPixel(insideY, insideY ? sad[bestIndex - side] : 0, best, insideY ? sad[bestIndex + side] : 0);
            return true;
        }

        // Offset of the parabola's vertex from the middle sample, in pixels.
        static float SubPixel(bool inside, int before, int centre, int after)
        {
            if (!inside) return 0f;
            float curve = before - 2f * centre + after;
            // This is the vertex of the parabola through (-1, before), (0, centre), (1, after).
            // Example: 10, 4, 6 gives curve 8 and offset 0.5 * 4 / 8 = 0.25. A curve of zero or
            // less is no minimum and gives 0.
            return curve > 0f ? Mathf.Clamp(0.5f * (before - after) / curve, -0.5f, 0.5f) : 0f;
        }

        // Scale, rotation and shift from the displaced points, then one round of outlier rejection:
        // an arm across the table, or a wrong match, passes through the fit and taints it.
        bool Fit(int n, out float a, out float b, out Vector2 t)
        {
            a = 1f; b = 0f; t = Vector2.zero;
            for (int i = 0; i < n; i++) keep[i] = true;

            for (int pass = 0; pass < 2; pass++)
            {
                int count = 0;
                double sx = 0, sy = 0, qx = 0, qy = 0;
                for (int i = 0; i < n; i++)
                {
                    if (!keep[i]) continue;
                    count++; sx += px[i]; sy += py[i]; qx += px[i] + fx[i]; qy += py[i] + fy[i];
                }
                // A fit needs at least five kept points, on either pass.
                if (count < 5) return false;
                sx /= count; sy /= count; qx /= count; qy /= count;

                // Closed-form least squares for q = [a -b; b a] p + t. Here dot sums dot products,
                // cross sums cross products and spread sums the source spread.
                double dot = 0, cross = 0, spread = 0;
                for (int i = 0; i < n; i++)
                {
                    if (!keep[i]) continue;
                    double u = px[i] - sx, v = py[i] - sy;
                    double u2 = px[i] + fx[i] - qx, v2 = py[i] + fy[i] - qy;
                    dot += u * u2 + v * v2;
                    cross += u * v2 - v * u2;
                    spread += u * u + v * v;
                }
                // Points with almost no spread give no usable scale or rotation.
                if (spread < 1e-3) return false;

                a = (float)(dot / spread);
                b = (float)(cross / spread);
                // The shift carries the source centroid, after scaling and turning, onto the
                // target centroid.
                t = new Vector2((float)(qx - (a * sx - b * sy)),
                                (float)(qy - (b * sx + a * sy)));

                // The second pass's fit is the result, so only one round of rejection happens.
                if (pass == 1) break;
                for (int i = 0; i < n; i++)
                {
                    float rx = a * px[i] - b * py[i] + t.x, ry = b * px[i] + a * py[i] + t.y;
                    residual[i] = Mathf.Sqrt((px[i] + fx[i] - rx) * (px[i] + fx[i] - rx)
                                           + (py[i] + fy[i] - ry) * (py[i] + fy[i] - ry));
                    sorted[i] = residual[i];
                }
                System.Array.Sort(sorted, 0, n);
                // The cut is twice the upper median residual, but never below 0.6 px, so a
                // near-perfect fit keeps its points despite sub-pixel noise. Example: a median of
                // 0.4 gives 0.8.
                float cut = Mathf.Max(0.6f, 2f * sorted[n / 2]);
                for (int i = 0; i < n; i++) keep[i] = residual[i] <= cut;
            }

            float scale = Mathf.Sqrt(a * a + b * b);
            // A scale change of more than 10% between two frames is rejected. Example: a = 1.02, b
            // = 0.01 gives about 1.02, which is kept.
            return scale > 0.9f && scale < 1.1f;
        }

        public void Dispose()
        {
            // Also called from EnsureBuffers before reallocating, so each field is nulled after
            // release.
            if (mid != null) { mid.Release(); Object.Destroy(mid); mid = null; }
            if (small != null) { small.Release(); Object.Destroy(small); small = null; }
            if (readback != null) { Object.Destroy(readback); readback = null; }
        }
    }
}
