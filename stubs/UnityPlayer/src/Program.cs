// Stand-in for the Unity engine, written from this tree's callers: the start program that does
// the engine's part. It loads the scene, runs frames until Application.Quit, and between frames
// drives the stand-in devices from standard input, one action a line:
//   key <name>              the key pressed for one frame
//   hold <name> <seconds>   the key held for the seconds
//   type <text>             the text typed into the focused field, then Enter
//   click <text>            a left click on the visible element showing the text
//   rightclick <text>       a right click on it
//   clickat <x> <y>         a left click on the point x, y of the world, in world units
//   rightclickat <x> <y>    a right click on it
//   wait <seconds>          frames run for the seconds
//   screen                  every visible text element, printed
//   quit                    the game quits
// Scripted lines run as fast as the frames go; with no line waiting (or after the end of input,
// which leaves the game running) frames keep real time. The game's command line is passed through
// untouched: the game reads it with Environment.GetCommandLineArgs.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    internal static class Program
    {
        private static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        private static int Main()
        {
            Scene.Load();

            var reader = new Thread(ReadInput) { IsBackground = true, Name = "standard input" };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double nextFrameAt = 0;
            int scriptedFrames = 0;
            while (!EngineLoop.QuitRequested)
            {
                if (scriptedFrames == 0 && lines.TryTake(out string line))
                {
                    scriptedFrames = Perform(line);
                    continue;
                }
                if (scriptedFrames > 0) scriptedFrames--;
                else
                {
                    // Nothing scripted: keep real time, one frame per step.
                    double wait = nextFrameAt - clock.Elapsed.TotalSeconds;
                    if (wait > 0 && lines.TryTake(out string arrived, TimeSpan.FromSeconds(wait)))
                    {
                        scriptedFrames = Perform(arrived);
                        continue;
                    }
                    nextFrameAt = Math.Max(nextFrameAt, clock.Elapsed.TotalSeconds) + Time.deltaTime;
                }
                EngineLoop.RunFrame();
            }
            EngineLoop.Shutdown();
            Console.Out.Flush();
            return 0;
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
        }

        /// <summary>Performs one action line; returns how many frames to run before the next line.</summary>
        private static int Perform(string line)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal)) return 0;
            int space = trimmed.IndexOf(' ');
            string verb = (space < 0 ? trimmed : trimmed.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : trimmed.Substring(space + 1).Trim();
            switch (verb)
            {
                case "key":
                    if (StandInDevices.PressKey(rest, 0f)) return 1;
                    return Refuse(line, "no such key");
                case "hold":
                {
                    string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !TryParseSeconds(parts[1], out float seconds)) return Refuse(line, "use: hold <name> <seconds>");
                    if (StandInDevices.PressKey(parts[0], seconds)) return Frames(seconds);
                    return Refuse(line, "no such key");
                }
                case "type":
                    if (StandInDevices.Type(line.Substring(line.IndexOf("type", StringComparison.OrdinalIgnoreCase) + 4).TrimStart(' ')))
                        return 1;
                    return Refuse(line, "no text field is focused");
                case "click":
                case "rightclick":
                    if (StandInDevices.Click(rest, verb == "rightclick")) return 1;
                    return Refuse(line, "no visible element shows that text");
                case "clickat":
                case "rightclickat":
                {
                    string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !TryParseNumber(parts[0], out float x) || !TryParseNumber(parts[1], out float y))
                        return Refuse(line, "use: " + verb + " <x> <y>");
                    if (StandInDevices.ClickAt(new Vector2(x, y), verb == "rightclickat")) return 1;
                    return Refuse(line, "that point is off the screen");
                }
                case "wait":
                    if (TryParseSeconds(rest, out float waited)) return Frames(waited);
                    return Refuse(line, "use: wait <seconds>");
                case "screen":
                    Console.Out.WriteLine("--- screen ---");
                    foreach (string text in StandInDevices.VisibleTexts()) Console.Out.WriteLine(text);
                    Console.Out.WriteLine("--- end of screen ---");
                    Console.Out.Flush();
                    return 0;
                case "quit":
                    Application.Quit();
                    return 0;
                default:
                    return Refuse(line, "unknown action");
            }
        }

        private static bool TryParseSeconds(string text, out float seconds)
            => TryParseNumber(text, out seconds) && seconds >= 0f;

        private static bool TryParseNumber(string text, out float number)
            => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

        private static int Frames(float seconds) => Math.Max(1, (int)Math.Ceiling(seconds / Time.deltaTime - 1e-4));

        private static int Refuse(string line, string reason)
        {
            Console.Error.WriteLine($"[player] '{line.Trim()}': {reason}");
            return 0;
        }
    }
}
