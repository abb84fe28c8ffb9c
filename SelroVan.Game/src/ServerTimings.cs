/*
 * Measures how much wall time each server subsystem takes and logs a summary report at a fixed
 * interval. Callers bracket their work with Now and Add under one Slot, which adds the elapsed
 * stopwatch ticks and a call count to that slot's totals, and call Frame once per server frame.
 * The first Frame after timing is turned on only opens a report window. Once ReportSeconds of wall
 * time have passed, Frame logs a text line and structured values, then Reset clears the totals and
 * starts the next window.
 */
using System;
using System.Diagnostics;
using System.Text;
using SelroVan.Rules;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Where the server's own frame goes.  Off by default: while disabled
    /// no clock is read and nothing is logged.
    /// </summary>
    public static class ServerTimings
    {
        /// <summary>
        /// Count is not a real slot: it sizes the ticks and calls arrays, and the report loops stop
        /// before it.
        /// </summary>
        public enum Slot
        {
            NpcUpdate,
            NpcStep,
            Sprite,
            TickCharacter,
            Sight,
            Decay,
            Repop,
            Count
        }

        public static bool Enabled;

        /// <summary>
        /// Indexed by slot number, so these names must stay in the same order as the Slot members
        /// before Count.
        /// </summary>
        private static readonly string[] Names = { "npc-update", "npc-step", "sprite",
            "tick-character", "sight", "decay", "repop" };
        private static readonly long[] ticks = new long[(int)Slot.Count];
        private static readonly int[] calls = new int[(int)Slot.Count];

        /// <summary>The clock for a slot; 0 (and Add a no-op) while timing
        /// is off, so the un-measured production frame never reads a clock.</summary>
        public static long Now => Enabled ? Stopwatch.GetTimestamp() : 0L;

        /// <summary>
        /// The start argument should be a reading from Now taken while timing was on, so the
        /// difference is the time spent in that slot.
        /// </summary>
        public static void Add(Slot slot, long start)
        {
            if (!Enabled)
            {
                return;
            }
            ticks[(int)slot] += Stopwatch.GetTimestamp() - start;
            calls[(int)slot]++;
        }

        /// <summary>
        /// Stays null until the first enabled Frame, which is how Frame tells that no report window
        /// is open yet.
        /// </summary>
        private static Process process;
        private static long intervalStart;
        private static TimeSpan cpuAtStart;
        private static int frames;
        private static int gc0AtStart, gc1AtStart, gc2AtStart;
        private static readonly StringBuilder line = new StringBuilder(512);

        /// <summary>One frame done: at most every ReportSeconds this logs
        /// the wall seconds, the CPU share, the frame rate and every slot's
        /// milliseconds per wall second.</summary>
        public const float ReportSeconds = 10f;

        public static void Frame(int characters)
        {
            if (!Enabled)
            {
                return;
            }
            if (process == null)
            {
                // The first call only opens the first report window.
                process = Process.GetCurrentProcess();
                Reset();
                return;
            }
            frames++;

            // Wall time since the window opened, in seconds: stopwatch ticks divided by ticks per
            // second.
            double seconds = (double)(Stopwatch.GetTimestamp() - intervalStart)
                             / Stopwatch.Frequency;
            if (seconds < ReportSeconds)
            {
                return;
            }

            process.Refresh();
            // CPU time used as a share of one core over the window. For example, 5 s of processor
            // time over a 10 s window gives 50.
            double cpu = (process.TotalProcessorTime - cpuAtStart).TotalSeconds / seconds * 100;

            double attributed = 0;
            for (int i = 0; i < (int)Slot.Count; i++)
            {
                attributed += MsPerSecond(i, seconds);
            }

            int gc0 = GC.CollectionCount(0) - gc0AtStart;
            int gc1 = GC.CollectionCount(1) - gc1AtStart;
            int gc2 = GC.CollectionCount(2) - gc2AtStart;
            // Average number of NpcStep measurements per frame; the frames > 0 guard avoids
            // dividing by zero.
            double steppingPerFrame = frames > 0 ? (double)calls[(int)Slot.NpcStep] / frames : 0;

            line.Length = 0;
            line.Append("Timings over ").Append(seconds.ToString("F1")).Append(" s: CPU ")
                .Append(cpu.ToString("F1")).Append("% of a core, ")
                .Append((frames / seconds).ToString("F1")).Append(" fps, ")
                .Append(characters).Append(" characters; ");
            for (int i = 0; i < (int)Slot.Count; i++)
            {
                if (i > 0)
                {
                    line.Append(", ");
                }
                line.Append(Names[i]).Append(' ')
                    .Append(MsPerSecond(i, seconds).ToString("F1")).Append(" ms/s");
            }
            // Turns the CPU percentage into milliseconds per wall second, so it can be compared
            // with the attributed total. For example, 50 % of a core gives 500 ms/s.
            line.Append(" (").Append(steppingPerFrame.ToString("F1"))
                .Append(" stepping/frame); attributed ")
                .Append(attributed.ToString("F1")).Append(" of ")
                .Append((cpu * 10).ToString("F1")).Append(" ms/s; gc ")
                .Append(gc0).Append('/').Append(gc1).Append('/').Append(gc2).Append('.');

            // Structured mirrors of the numbers the line above carries.
            EventLog.Info("world", "server-timings", line.ToString(), new (string, object)[]
            {
                ("selrovan.timings.seconds", seconds),
                ("selrovan.timings.cpu_percent", cpu),
                ("selrovan.timings.fps", frames / seconds),
                ("selrovan.timings.characters", characters),
                ("selrovan.timings.npc_update_ms", MsPerSecond((int)Slot.NpcUpdate, seconds)),
                ("selrovan.timings.npc_step_ms", MsPerSecond((int)Slot.NpcStep, seconds)),
                ("selrovan.timings.stepping_per_frame", steppingPerFrame),
                ("selrovan.timings.sprite_ms", MsPerSecond((int)Slot.Sprite, seconds)),
                ("selrovan.timings.tick_character_ms", MsPerSecond((int)Slot.TickCharacter, seconds)),
                ("selrovan.timings.sight_ms", MsPerSecond((int)Slot.Sight, seconds)),
                ("selrovan.timings.decay_ms", MsPerSecond((int)Slot.Decay, seconds)),
                ("selrovan.timings.repop_ms", MsPerSecond((int)Slot.Repop, seconds)),
                ("selrovan.timings.attributed_ms", attributed),
                ("selrovan.timings.gc0", gc0),
                ("selrovan.timings.gc1", gc1),
                ("selrovan.timings.gc2", gc2),
            });

            // Clears the totals and starts the next window, so each report covers only its own
            // interval.
            Reset();
        }

        /// <summary>
        /// Milliseconds a slot used per wall second. For example, 2 s of ticks over a 10 s window
        /// gives 200 ms/s.
        /// </summary>
        private static double MsPerSecond(int slot, double seconds)
            => ticks[slot] * 1000.0 / Stopwatch.Frequency / seconds;

        private static void Reset()
        {
            for (int i = 0; i < (int)Slot.Count; i++)
            {
                ticks[i] = 0;
                calls[i] = 0;
            }
            frames = 0;
            intervalStart = Stopwatch.GetTimestamp();
            // Process caches its figures, so it is refreshed here before the CPU baseline is read.
            process.Refresh();
            cpuAtStart = process.TotalProcessorTime;
            gc0AtStart = GC.CollectionCount(0);
            gc1AtStart = GC.CollectionCount(1);
            gc2AtStart = GC.CollectionCount(2);
        }
    }
}
