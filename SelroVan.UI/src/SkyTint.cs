using SelroVan.Game;
using SelroVan.Rules;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// Casts the world's season and weather over the screen (Weather.md,
    /// judgement call). Full-screen images, with two casts stacked so a change
    /// in either season or weather does not have to wait on the other: winter
    /// and a thunderstorm must both be allowed to reach their full reading
    /// (Weather.md).
    /// </summary>
    [AddComponentMenu("SelroVan/Sky Tint")]
    [RequireComponent(typeof(Canvas))]
    public class SkyTint : MonoBehaviour
    {
        /// <summary>Indexed by season (Weather.md). Winter and fall cool the
        /// world; summer warms it; spring only just tints it. Judgement
        /// calls.</summary>
        [Tooltip("The season's cast, indexed by Season: winter, spring, summer, fall. Judgement calls.")]
        public Color[] SeasonCasts =
        {
            new Color(0.70f, 0.80f, 1.00f, 0.07f),
            new Color(0.72f, 0.96f, 0.66f, 0.04f),
            new Color(1.00f, 0.94f, 0.76f, 0.03f),
            new Color(0.98f, 0.68f, 0.40f, 0.06f)
        };

        /// <summary>Indexed by Sky: cloudless, cloudy, raining, lightning.</summary>
        [Tooltip("The overcast, by Sky: cloudless, cloudy, raining, lightning. Alpha is what matters.")]
        public Color[] Overcasts =
        {
            new Color(0.40f, 0.44f, 0.52f, 0f),
            new Color(0.40f, 0.44f, 0.52f, 0.08f),
            new Color(0.36f, 0.40f, 0.48f, 0.15f),
            new Color(0.32f, 0.35f, 0.44f, 0.22f)
        };

        public float FadeSeconds = 1.5f;
        public Color FlashColour = new Color(1f, 1f, 1f, 0.55f);
        public float FlashDecaySeconds = 0.16f;
        public float FlashEverySecondsMin = 4f;
        public float FlashEverySecondsMax = 12f;

        Image season, overcast, flash;
        Color seasonNow, overcastNow;
        float flashAlpha;
        float nextFlashAt;

        void Awake()
        {
            season = Full("Season");
            overcast = Full("Overcast");
            flash = Full("Flash");
            seasonNow = new Color(0, 0, 0, 0);
            overcastNow = seasonNow;
            season.color = seasonNow;
            overcast.color = overcastNow;
            flash.color = new Color(1, 1, 1, 0);
        }

        Image Full(string name)
        {
            var rect = UiFactory.Rect(name, (RectTransform)transform);
            UiFactory.Stretch(rect);
            var image = UiFactory.Panel(rect, new Color(0, 0, 0, 0));
            image.raycastTarget = false;
            return image;
        }

        void LateUpdate()
        {
            var view = LocalView();
            bool inWorld = NetworkClient.active && view != null;

            var targetSeason = new Color(0, 0, 0, 0);
            var targetWeather = new Color(0, 0, 0, 0);
            bool strobes = false;
            if (inWorld)
            {
                var season = WorldCalendar.SeasonOf(view.KnownMonth);
                // Clamping keeps a season or sky with no entry in an edited array from throwing;
                // it borrows the last cast instead.
                targetSeason = SeasonCasts[Mathf.Clamp((int)season, 0, SeasonCasts.Length - 1)];
                if (view.KnownOutdoors)
                {
                    targetWeather = Overcasts[Mathf.Clamp((int)view.KnownSky, 0, Overcasts.Length - 1)];
                }
                // Lightning strobes outdoors in a storm, but not in winter.
                strobes = view.KnownOutdoors && view.KnownSky == Sky.Lightning
                          && season != Season.Winter;
            }

            // Unscaled time keeps fades going while the game is paused or slowed. With the default
            // 1.5 s, alpha moves at most about 0.011 per frame at 60 fps. A fade time of zero or
            // less snaps to the target.
            float step = FadeSeconds > 0 ? Time.unscaledDeltaTime / FadeSeconds : 1f;
            seasonNow = Toward(seasonNow, targetSeason, step);
            overcastNow = Toward(overcastNow, targetWeather, step);
            season.color = seasonNow;
            overcast.color = overcastNow;

            // The flash is a pop, not a fade (Weather.md): an occasional
            // strobe over a storm, jittered not periodic, decaying quickly.
            // Nothing in the server paces this -- it is atmosphere, not rule.
            if (strobes)
            {
                // Zero means no flash is scheduled, so the first flash of a storm waits a random 4
                // to 12 seconds by default instead of firing at once.
                if (nextFlashAt <= 0)
                {
                    nextFlashAt = Time.time + Random.Range(FlashEverySecondsMin, FlashEverySecondsMax);
                }
                if (Time.time >= nextFlashAt)
                {
                    flashAlpha = FlashColour.a;
                    nextFlashAt = Time.time + Random.Range(FlashEverySecondsMin, FlashEverySecondsMax);
                }
            }
            else
            {
                // Clearing the schedule makes the next storm start a fresh wait. A flash already
                // shown still decays below.
                nextFlashAt = 0;
            }

            if (flashAlpha > 0)
            {
                // The fall per second is the full flash alpha divided by the decay time, so any
                // flash fades out in FlashDecaySeconds, 0.16 s by default.
                flashAlpha = FlashDecaySeconds > 0
                    ? Mathf.MoveTowards(flashAlpha, 0, FlashColour.a * Time.unscaledDeltaTime / FlashDecaySeconds)
                    : 0;
            }
            flash.color = new Color(FlashColour.r, FlashColour.g, FlashColour.b, flashAlpha);
        }

        /// <summary>Steps a colour's alpha toward the target by a fixed step,
        /// and moves the colour channels in proportion to how much of the
        /// alpha gap was closed; when the alphas already match, the channels
        /// go straight to the target.</summary>
        static Color Toward(Color from, Color to, float step)
        {
            float alpha = Mathf.MoveTowards(from.a, to.a, step);
            // Colour channels move by the fraction of the alpha gap closed this step, so tint and
            // strength arrive together. For example, alpha 0 to 0.2 with step 0.05 gives t = 0.25.
            float t = Mathf.Approximately(to.a - from.a, 0f)
                ? 1f
                : Mathf.Clamp01((alpha - from.a) / (to.a - from.a));
            return new Color(
                Mathf.Lerp(from.r, to.r, t),
                Mathf.Lerp(from.g, to.g, t),
                Mathf.Lerp(from.b, to.b, t), alpha);
        }

        static CharacterView LocalView()
        {
            if (!NetworkClient.active || NetworkClient.localPlayer == null) return null;
            return NetworkClient.localPlayer.GetComponent<CharacterView>();
        }
    }
}
