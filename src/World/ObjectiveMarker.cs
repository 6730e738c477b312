using LucillesJourney.Core;
using UnityEngine;

namespace LucillesJourney.World
{
    /// <summary>
    /// Bobbing marker over unfinished work. Fades out once its objective is complete.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class ObjectiveMarker : MonoBehaviour
    {
        [SerializeField] private string objectiveId = "";

        private SpriteRenderer spriteRenderer;
        private Vector3 basePosition;

        /// <summary>Runtime-built markers (no prefab) call this instead of the serialized value.</summary>
        public void Configure(string id) => objectiveId = id;

        private float alpha = 1f;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            basePosition = transform.localPosition;
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void Update()
        {
            bool complete = GameManager.Instance.IsObjectiveComplete(objectiveId);

            // Fades at 3 alpha per second, so a full fade takes about a third of a second.
            alpha = Mathf.MoveTowards(alpha, complete ? 0f : 1f, Time.unscaledDeltaTime * 3f);

            Color displayed = spriteRenderer.color;
            displayed.a = alpha;
            spriteRenderer.color = displayed;
            // The renderer is switched off once the marker is nearly transparent.
            spriteRenderer.enabled = alpha > 0.01f;

            // Integer-pixel steps keep the authored pixel grid intact.
            float bob = SettingsManager.ReducedMotion ? 0f
                : Mathf.Round(Mathf.Sin(Time.unscaledTime * 3f) * 2f) / 16f;
            // The bob is a whole step from -2 to 2 of 1/16 unit, up to two pixels at 16 ppu,
            // applied to the position captured in Awake.
            transform.localPosition = basePosition + new Vector3(0f, bob, 0f);
        }

        private void Refresh()
        {
            if (spriteRenderer == null) return;
            // Set alpha directly so a marker that is already complete does not fade out visibly on
            // enable.
            alpha = GameManager.Instance.IsObjectiveComplete(objectiveId) ? 0f : 1f;
        }
    }
}
