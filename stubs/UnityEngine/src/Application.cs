// Stand-in for the Unity engine, written from this tree's callers: Application, Screen, SystemInfo,
// ScreenCapture and Gizmos. The screen is not drawn: it has a size and nothing else.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The running program.</summary>
    public static class Application
    {
        /// <summary>The game's data folder: Assets under the working directory.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');

        /// <summary>The files that ship with the game: dataPath/StreamingAssets.</summary>
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>The game's version: the start program's assembly version.</summary>
        public static string version
        {
            get
            {
                Version assemblyVersion = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version;
                return assemblyVersion == null ? "0.0.0" : assemblyVersion.ToString(3);
            }
        }

        /// <summary>Whether the game is running (not sitting in an editor).</summary>
        public static bool isPlaying { get; internal set; }

        /// <summary>Never the editor here.</summary>
        public static bool isEditor => false;

        /// <summary>Never a phone here.</summary>
        public static bool isMobilePlatform => false;

        /// <summary>Set once Quit has been called.</summary>
        internal static bool quitRequested;

        /// <summary>Ends the program after the current frame.</summary>
        public static void Quit() => quitRequested = true;

        /// <summary>How much stack trace each kind of log line carries.</summary>
        private static readonly StackTraceLogType[] stackTraces =
        {
            StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly,
            StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly,
        };

        /// <summary>Sets how much stack trace lines of the type carry.</summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
            => stackTraces[(int)logType] = stackTraceType;

        /// <summary>How much stack trace lines of the type carry.</summary>
        internal static StackTraceLogType GetStackTraceLogType(LogType logType) => stackTraces[(int)logType];
    }

    /// <summary>How much stack trace a log line carries.</summary>
    public enum StackTraceLogType
    {
        /// <summary>None.</summary>
        None,
        /// <summary>The script frames only.</summary>
        ScriptOnly,
        /// <summary>Every frame.</summary>
        Full,
    }

    /// <summary>The stand-in screen: a size, and nothing drawn on it.</summary>
    public static class Screen
    {
        /// <summary>Width in pixels.</summary>
        public static int width => 1280;

        /// <summary>Height in pixels.</summary>
        public static int height => 720;

        /// <summary>The part of the screen not covered by notches: all of it.</summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    /// <summary>Facts about the machine.</summary>
    public static class SystemInfo
    {
        /// <summary>The machine's memory in megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    /// <summary>Screenshots; nothing is drawn, so the file holds a blank image.</summary>
    public static class ScreenCapture
    {
        /// <summary>Writes a blank screen-sized PNG image to the file; a file that cannot be written is logged, not thrown.</summary>
        public static void CaptureScreenshot(string filename)
        {
            var blank = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            try
            {
                File.WriteAllBytes(filename, blank.EncodePng());
            }
            catch (Exception failed) when (failed is IOException || failed is UnauthorizedAccessException)
            {
                Debug.LogError("Failed to store screen shot (" + filename + "): " + failed.Message);
            }
        }
    }

    /// <summary>Editor drawing aids; the stand-in draws nothing.</summary>
    public static class Gizmos
    {
        /// <summary>The colour of the next drawing.</summary>
        public static Color color { get; set; }

        /// <summary>Draws nothing.</summary>
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        /// <summary>Draws nothing.</summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
