/*
 * Fades a full-screen black veil from opaque to clear whenever the local character traverses door
 * 4 or 5. A static hook subscribes after the first scene loads. The first qualifying traversal
 * builds a persistent overlay canvas holding the veil. Every later traversal restarts the fade on
 * that same instance.
 */
using System.Collections;
using SelroVan.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// A transparent black veil dies away after a stair change.
    /// </summary>
    public class StairFade : MonoBehaviour
    {
        public const float Seconds = 0.25f;

        static StairFade instance;
        Image veil;
        Coroutine running;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Install()
        {
            // Removing before adding keeps a single subscription if Install runs more than once,
            // so one traversal never plays the fade twice.
            CharacterView.LocalTraversed -= OnTraversed;
            CharacterView.LocalTraversed += OnTraversed;
        }

        static void OnTraversed(int door)
        {
            // Level changes only.
            if (door != 4 && door != 5) return;
            if (instance == null)
            {
                var host = new GameObject("Stair Fade");
                // Kept across scene loads so the veil and any fade already running outlive a level
                // load.
                DontDestroyOnLoad(host);
                instance = host.AddComponent<StairFade>();
                instance.Build();
            }
            instance.Play();
        }

        void Build()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            // The topmost surface there is.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // This is the largest value the 16-bit sorting order holds, so overlay canvases with
            // lower orders draw beneath the veil.
            canvas.sortingOrder = short.MaxValue;

            var veilObject = new GameObject("Veil", typeof(RectTransform));
            veilObject.transform.SetParent(transform, false);
            var rect = (RectTransform)veilObject.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            veil = veilObject.AddComponent<Image>();
            veil.color = new Color(0f, 0f, 0f, 0f);
            // The veil never catches pointer events, so clicks go through while it fades.
            veil.raycastTarget = false;
        }

        void Play()
        {
            // A second stair change during a fade stops the old loop and starts again from fully
            // black, instead of two loops fighting over the alpha.
            if (running != null) StopCoroutine(running);
            running = StartCoroutine(Clear());
        }

        IEnumerator Clear()
        {
            // Squared, so the veil thins quickly and settles gently at 0.
            for (var t = 0f; t < Seconds; t += Time.unscaledDeltaTime)
            {
                // Unscaled time lets the veil clear even while the game's time scale is zero. For
                // example, at t = 0.125 the remaining fraction is 0.5 and the alpha is 0.25.
                var remaining = 1f - (t / Seconds);
                veil.color = new Color(0f, 0f, 0f, remaining * remaining);
                yield return null;
            }
            // The loop exits while the last alpha it set is still above zero, so the veil is
            // forced fully clear here.
            veil.color = new Color(0f, 0f, 0f, 0f);
            running = null;
        }
    }
}
