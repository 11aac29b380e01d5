/*
 * Builds title-screen decoration in code on Start: a row of 32-unit tiles, five dust images and a
 * runner, all children of this rect and clipped by a RectMask2D. Update uses unscaled time, so it
 * keeps moving when timeScale is zero. It scrolls the tiles, rebuilds the strip if the rect's
 * width changed, cycles the runner's frames and bob, and drifts and fades each dust image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldaVel
{
    /// <summary>Scrolling decorative tiles, a gold runner and floating dust on the
    /// title screen.</summary>
    public sealed class TitleAnimation : MonoBehaviour
    {
        public Sprite[] runningFrames;
        public Sprite tileSprite;
        RectTransform[] tiles;
        Image runner;
        RectTransform[] dust;
        float elapsed;
        float stripWidth = -1;
        float tileStart;

        Image Image(string name, Vector2 position, Vector2 size, Sprite sprite, Color color)
        {
            var o = new GameObject(name, typeof(RectTransform), typeof(Image));
            o.transform.SetParent(transform, false);
            var r = (RectTransform)o.transform;
            r.anchorMin = r.anchorMax = new Vector2(.5f, .5f);
            r.sizeDelta = size;
            r.anchoredPosition = position;
            var image = o.GetComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            // Decorative images do not take UI raycasts, so they never block clicks.
            image.raycastTarget = false;
            return image;
        }

        void Start()
        {
            // Clip to this rect so the exiting dust vanishes cleanly.
            gameObject.AddComponent<RectMask2D>();
            EnsureTileCoverage();
            dust = new RectTransform[5];
            for (int i = 0; i < dust.Length; i++) dust[i] = Image("Dust " + i, Vector2.zero, new(2, 2), null, new Color(1, .83f, .25f, .5f)).rectTransform;
            runner = Image("Running character", new(0, 13), new(32, 32), runningFrames[0], new(1, .86f, .27f));
        }

        // Rebuilds the tile strip whenever the width changes so coverage is never lost.
        void EnsureTileCoverage()
        {
            float width = ((RectTransform)transform).rect.width;
            if (tiles != null && Mathf.Approximately(width, stripWidth)) return;
            if (tiles != null)
                foreach (var t in tiles) { t.gameObject.SetActive(false); Object.Destroy(t.gameObject); }
            stripWidth = width;
            // Strip starts half-width back plus overscan, ending past the far edge.
            tileStart = -Mathf.Ceil(width * .5f) - 16;
            // Width 320 gives 13 tiles from −176 to 208, so the strip still covers the right edge
            // at 160 after a full 32-unit scroll.
            int n = Mathf.CeilToInt(width / 32) + 3;
            tiles = new RectTransform[n];
            for (int i = 0; i < n; i++) tiles[i] = Image("Decorative tile " + i, new(tileStart + i * 32, -17), new(32, 32), tileSprite, new(.9f, .96f, 1)).rectTransform;
        }

        void Update()
        {
            if (!runner || runningFrames == null || runningFrames.Length == 0) return;
            elapsed += Time.unscaledDeltaTime;
            EnsureTileCoverage();
            // Scrolls 36 units per second and wraps every 32, one tile width, so the strip appears
            // continuous.
            float scroll = Mathf.Repeat(elapsed * 36, 32);
            for (int i = 0; i < tiles.Length; i++) tiles[i].anchoredPosition = new Vector2(Mathf.Round(tileStart + i * 32 - scroll), -17);
            // Ten frames per second, cycling through at most the first four frames.
            runner.sprite = runningFrames[(int)(elapsed * 10) % Mathf.Min(4, runningFrames.Length)];
            // The runner bobs between 13 and 14, changing every tenth of a second.
            runner.rectTransform.anchoredPosition = new Vector2(0, 13 + (int)(elapsed * 10) % 2);
            // Each dust mote drifts back and up while fading out.
            for (int i = 0; i < dust.Length; i++)
            {
                // Each mote cycles every half second, and the 0.21 offset per index staggers the
                // five.
                float t = Mathf.Repeat(elapsed * 2 + i * .21f, 1);
                dust[i].anchoredPosition = new Vector2(Mathf.Round(-14 - t * 32), Mathf.Round(-1 + t * 6));
                dust[i].GetComponent<Image>().color = new Color(1, .84f, .3f, (1 - t) * .5f);
            }
        }
    }
}
