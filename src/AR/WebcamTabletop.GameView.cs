using UnityEngine;
using LucillesJourney.World;

namespace LucillesJourney.AR
{
    public partial class WebcamTabletop
    {
        /// <summary>
        /// Points the game camera at a TextureSize render texture, which the board then shows.
        /// </summary>
        void SetUpGameView()
        {
            // The game camera now sizes itself by the texture's height instead of the screen.
            CameraFollow2D.OverrideScreenHeight = TextureSize.y;
            texture = new RenderTexture(TextureSize.x, TextureSize.y, 16, RenderTextureFormat.ARGB32)
            { name = "LucilleWebcamView" };
            texture.filterMode = FilterMode.Point; // pixel art stays crisp on the board
            texture.antiAliasing = 1;
            texture.useMipMap = false;
            texture.Create();
            gameCamera.targetTexture = texture;
            // Aspect now follows the texture instead of the screen: 384/216 ≈ 1.78.
            gameCamera.ResetAspect();
        }

        /// <summary>
        /// Sizes the board to the game image at the current scale plus the rim, and turns it by
        /// angle. At scale 1 the image is 1152 × 648 points, three points per texture pixel.
        /// </summary>
        void ApplyBoardTransform()
        {
            float width = BaseBoardWidth * scale;
            float height = width * TextureSize.y / TextureSize.x;
            boardRoot.sizeDelta = new Vector2(width + 2f * Border, height + 2f * Border);
            boardRoot.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
    }
}
