using System.Collections;
using System.IO;
using SelroVan.Rules.Commands;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Screenshot-on-cue as a Unity component rather than the
    /// `-selrovanScreenshot` command line, so it works even when no launcher is running to
    /// add that flag — and a component already knows its own scene.
    ///
    /// Dev tooling: it babysits a running game for a person debugging. The
    /// command-line path is untouched — the two act on different arguments and
    /// cannot fire the same capture twice.
    /// </summary>
    [AddComponentMenu("SelroVan/Screenshot On Cue (tooling)")]
    public class ScreenshotOnCue : MonoBehaviour
    {
        /// <summary>Where to write the PNG. Empty disables everything here.</summary>
        [Tooltip("Where to write the PNG. Empty disables everything here.")]
        public string Path;

        /// <summary>Seconds to wait before capturing, so the world has spawned and settled.</summary>
        [Tooltip("Seconds to wait before capturing, so the world has spawned and settled.")]
        public float AfterSeconds = 10f;

        /// <summary>Quit once the file is on disk. A capture tool that lingers has to be killed.</summary>
        [Tooltip("Quit once the file is on disk. A capture tool that lingers has to be killed.")]
        public bool QuitWhenDone = true;

        private void Start()
        {
            // Whitespace counts as empty; the component turns itself off and never captures.
            if (string.IsNullOrWhiteSpace(Path)) { enabled = false; return; }
            StartCoroutine(Capture());
        }

        private IEnumerator Capture()
        {
            // Real time, so a paused or slowed game still captures on schedule.
            yield return new WaitForSecondsRealtime(AfterSeconds);

            ScreenCapture.CaptureScreenshot(Path);

            // Captured at the END of the frame. Then wait for the file to appear on disk:
            // the capture is asynchronous, and quitting before it lands leaves nothing behind.
            for (int i = 0; i < 10; i++) yield return new WaitForEndOfFrame();

            float waited = 0f;
            // Gives the file at most about 10s of unscaled time to appear, then gives up and logs
            // it.
            while (!File.Exists(Path) && waited < 10f)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }

            Debug.Log(File.Exists(Path)
                ? $"[SelroVan] Screenshot written to '{Path}'."
                : $"[SelroVan] Screenshot to '{Path}' did not appear within {waited:F1}s.");

            // Quits even when the file never appeared, so a failed capture does not leave the game
            // running.
            if (QuitWhenDone) Application.Quit();
        }
    }
}
