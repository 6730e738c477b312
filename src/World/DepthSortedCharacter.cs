using UnityEngine;

namespace LucillesJourney.World
{
    /// <summary>
    /// Keeps a character's sorting order in step with its feet position so walking behind
    /// or in front of a free-standing prop reads correctly.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class DepthSortedCharacter : MonoBehaviour
    {
        [SerializeField, Min(1)] private int pixelsPerUnit = 16;

        private SpriteRenderer spriteRenderer;

        /// <summary>Runtime-built characters (no prefab) call this instead of the serialized value.</summary>
        public void Configure(int ppu) => pixelsPerUnit = Mathf.Max(1, ppu);

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Runs in LateUpdate so the order uses this frame's final position.
        /// </summary>
        private void LateUpdate()
        {
            // The transform's Y is treated as the feet, e.g. y = 2.5 at 16 ppu gives 40 px.
            float feetYPixels = transform.position.y * pixelsPerUnit;
            spriteRenderer.sortingOrder = WorldDepthSort.OrderForPlayer(feetYPixels);
        }
    }
}
