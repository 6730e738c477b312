using LucillesJourney.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LucillesJourney.UI
{
    /// <summary>
    /// Bobs the title in whole-pixel steps, on the twos, so the banner sits alive
    /// without ever blurring the pixel lines.
    /// </summary>
    public class TitleBob : MonoBehaviour
    {
        RectTransform rt;
        Vector2 basePosition;

        void Awake()
        {
            rt = (RectTransform)transform;
            // The position is captured once. Any later layout move is overwritten each frame by
            // the base plus the bob offset.
            basePosition = rt.anchoredPosition;
        }

        void Update()
        {
            // `Time.unscaledTime` so the bob keeps running while the game is paused.
            float offset = SettingsManager.ReducedMotion
                ? 0f
                : Mathf.Round(Mathf.Sin(Time.unscaledTime * 0.9f) * 3f) * 2f;

            // The rounded sine gives a whole number from -3 to 3, which is doubled into even
            // offsets from -6 to 6. For example, sin 0.5 gives round(1.5) = 2, so the offset is 4.
            // One full cycle takes about 7s.
            rt.anchoredPosition = basePosition + new Vector2(0f, offset);
        }
    }

    /// <summary>Title treatment helpers: a drop shadow and a decorative ornament.</summary>
    public static class MenuDecor
    {
        /// <summary>
        /// Duplicates a TMP title underneath itself to give the letterforms a crisp
        /// pixel drop shadow. Both labels keep the same anchors and alignment, so the
        /// shadow sits exactly one offset behind whatever the layout put the title.
        /// </summary>
        public static TMP_Text AddShadow(TMP_Text title, Vector2 offset, Color color)
        {
            if (title == null) return null;

            // This clones the whole title object, including its children and components, under the
            // same parent.
            var shadowGo = UnityEngine.Object.Instantiate(title.gameObject, title.transform.parent);
            shadowGo.name = title.name + "Shadow";

            var shadow = shadowGo.GetComponent<TMP_Text>();
            shadow.color = color;

            var shadowRt = (RectTransform)shadowGo.transform;
            // The shift is added to the cloned position, so the shadow keeps its offset from
            // wherever the title is.
            shadowRt.anchoredPosition += offset;

            // Behind the title, so the letterforms read on top of their own shadow.
            shadowGo.transform.SetSiblingIndex(title.transform.GetSiblingIndex());
            return shadow;
        }

        /// <summary>A small flourish centred on a panel's top edge.</summary>
        public static Image AddOrnament(Transform parent, Vector2 anchoredPosition, float scale)
        {
            var sprite = Resources.Load<Sprite>("Menu/menu_title_ornament");
            // Returns null when the sprite can't be loaded, so callers must allow for no ornament.
            if (sprite == null) return null;

            var go = new GameObject("TitleOrnament", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);

            var rt = (RectTransform)go.transform;
            // Top-centre: it hangs off the title like a crest above the window.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = anchoredPosition;
            // The size is the sprite's pixel size times the scale. For example, a 64x32 sprite at
            // scale 2 gives 128x64.
            rt.sizeDelta = sprite.rect.size * scale;

            var image = go.GetComponent<Image>();
            image.sprite = sprite;
            image.raycastTarget = false;
            return image;
        }
    }
}
