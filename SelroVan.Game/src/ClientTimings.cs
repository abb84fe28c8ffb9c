/*
 * Measures client frame cost only while Enabled is set. Callers take a start stamp from Now, do
 * sprite work, then pass the stamp to Add. Frame, called once a frame, counts frames and tracks
 * the worst frame time. Once ReportSeconds of Stopwatch time have passed since the baseline, Frame
 * gathers process CPU, texture, memory, GC and render-counter figures and logs them to EventLog as
 * one text line with structured attributes. Reset then starts the next interval. Render counters
 * are bound lazily when a report is made, with a limited number of retries.
 */
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using ProfilerRecorder   = Unity.Profiling.ProfilerRecorder;
using ProfilerCategory   = Unity.Profiling.ProfilerCategory;
using ProfilerRecorderOptions = Unity.Profiling.ProfilerRecorderOptions;

namespace SelroVan.Game
{
    /// <summary>Client rendering cost, reported every ReportSeconds to the event log.</summary>
    /// <remarks>
    /// Off by default, so a client that never asked never pays: the stopwatches do not run, and the
    /// once-per-ten-seconds report does not exist.
    /// Only per-frame sprite work is measured.
    /// </remarks>
    public static class ClientTimings
    {
        /// <summary>
        /// Count is the number of slots, not a slot. It sizes ticks and calls and bounds the report
        /// loop, so a new slot goes before it and needs a name at the same index in Names.
        /// </summary>
        public enum Slot { Sprite, Count }

        /// <summary>
        /// Turning this off mid-interval keeps the accumulated ticks and the baseline. A later
        /// re-enable therefore reports an interval whose seconds span the gap, while frames were
        /// only counted while enabled.
        /// </summary>
        public static bool Enabled;

        public const float ReportSeconds = 10f;

        private static readonly string[] Names = { "sprite" };

        /// <summary>
        /// Raw Stopwatch ticks and Add calls per slot since the last Reset; MsPerSecond converts
        /// the ticks.
        /// </summary>
        private static readonly long[] ticks = new long[(int)Slot.Count];
        private static readonly int[]  calls = new int[(int)Slot.Count];

        private static Process process;
        private static bool started;
        private static long intervalStart;
        private static TimeSpan cpuAtStart;
        private static int frames;
        private static float worstFrameMs;

        // GC since the last report - managed allocation on the hot path is the real per-frame cost this
        // reporter can surface without guessing at which scope does it.
        private static int gc0AtStart, gc1AtStart, gc2AtStart;

        // Draw calls, from Unity's own render counters. They are not valid outside a development build,
        // which is reported as such rather than as a reading.
        private static ProfilerRecorder drawStandard, drawDynamic, drawInstanced, drawStatic, drawSrp;
        private static ProfilerRecorder batchesDynamic, setPass, triangles;

        /// <summary>
        /// Sums the five draw-call recorders but checks only the standard one. If that one never
        /// bound, the result is -1, which the report shows as unavailable. Any other unbound
        /// recorder adds 0.
        /// </summary>
        private static long DrawCalls => drawStandard.Valid
            ? drawStandard.LastValue + Value(drawDynamic) + Value(drawInstanced) + Value(drawStatic) + Value(drawSrp)
            : -1;

        private static long Value(ProfilerRecorder recorder)
            => recorder.Valid ? recorder.LastValue : 0;

        /// <summary>
        /// Returns 0 while disabled, so the caller's start stamp skips the timer read; Add ignores
        /// it in that case.
        /// </summary>
        public static long Now => Enabled ? Stopwatch.GetTimestamp() : 0;

        /// <summary>
        /// start is expected to come from Now. The elapsed ticks are added to the slot and its call
        /// count rises by one; for the Sprite slot, that count becomes bodies/frame.
        /// </summary>
        public static void Add(Slot slot, long start)
        {
            if (!Enabled) return;
            ticks[(int)slot] += Stopwatch.GetTimestamp() - start;
            calls[(int)slot]++;
        }

        /// <summary>Once a frame; emits a line every ReportSeconds.</summary>
        /// <remarks>
        /// The first tick only baselines: process.TotalProcessorTime is total CPU across every thread, so a
        /// busy loading thread at startup would otherwise end up in the first report as though a frame had
        /// cost more than it did.
        /// </remarks>
        public static void Frame()
        {
            if (!Enabled) return;

            // The first enabled call captures the process and baselines through Reset without
            // counting a frame. Reset reads process, so this must run before any other Reset.
            if (!started)
            {
                started = true;
                process = Process.GetCurrentProcess();
                Reset();
                return;
            }

            frames++;
            // Unscaled delta time keeps a paused or slowed time scale from hiding real frame cost.
            float frameMs = Time.unscaledDeltaTime * 1000f;
            if (frameMs > worstFrameMs) worstFrameMs = frameMs;

            double seconds = (Stopwatch.GetTimestamp() - intervalStart) / (double)Stopwatch.Frequency;
            // A report waits until at least ReportSeconds have elapsed, so an interval can run
            // past 10 s by up to one frame.
            if (seconds < ReportSeconds) return;

            // Recorders are bound here on the report path. With a capacity of one sample, their
            // figures describe a single recent frame, not the whole interval.
            StartRecorders();

            process.Refresh();
            // Processor time summed across all threads, divided by wall seconds; 15 s of CPU over
            // 10 s gives 150%, so the figure can exceed 100.
            double cpuPercent = (process.TotalProcessorTime - cpuAtStart).TotalSeconds / seconds * 100.0;
            double fps = frames / seconds;
            // Average Add calls per counted frame; 6000 sprite Adds over 600 frames gives 10.0.
            double bodiesPerFrame = frames > 0 ? (double)calls[(int)Slot.Sprite] / frames : 0;

            // 1048576 bytes is one MiB.
            double textureMB = Texture.currentTextureMemory / 1048576.0;
            double textureWantedMB = Texture.desiredTextureMemory / 1048576.0;
            double memoryMB = Profiler.GetTotalAllocatedMemoryLong() / 1048576.0;
            double reservedMB = Profiler.GetTotalReservedMemoryLong() / 1048576.0;
            int deviceMemoryMB = SystemInfo.systemMemorySize;

            // Collections per generation since the baseline, printed as gc0/gc1/gc2.
            int gc0 = GC.CollectionCount(0) - gc0AtStart;
            int gc1 = GC.CollectionCount(1) - gc1AtStart;
            int gc2 = GC.CollectionCount(2) - gc2AtStart;

            var sb = new StringBuilder(512);
            // Mean frame time is 1000/fps, with an fps of 0 replaced by 1 so it never divides by
            // zero; 50 fps prints 20.0 ms.
            sb.Append("Client timings over ").Append(seconds.ToString("F1")).Append(" s: CPU ")
              .Append(cpuPercent.ToString("F1")).Append("% of a core, ")
              .Append(fps.ToString("F1")).Append(" fps (")
              .Append((1000.0 / (fps > 0 ? fps : 1)).ToString("F1")).Append(" ms mean, worst ")
              .Append(worstFrameMs.ToString("F1")).Append(" ms); ");
            // Writes one "name X ms/s" segment per slot, taking the name from Names at the same
            // index.
            for (int i = 0; i < (int)Slot.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(Names[i]).Append(' ').Append(MsPerSecond(i, seconds).ToString("F1")).Append(" ms/s");
            }
            sb.Append(" over ").Append(bodiesPerFrame.ToString("F1")).Append(" bodies/frame; texture ")
              .Append(textureMB.ToString("F0")).Append(" MB resident of ").Append(textureWantedMB.ToString("F0"))
              .Append(" MB wanted; memory ").Append(memoryMB.ToString("F0")).Append(" MB allocated of ")
              .Append(reservedMB.ToString("F0")).Append(" MB reserved on a ").Append(deviceMemoryMB)
              .Append(" MB device, iso ").Append(IsoView.Enabled ? "on" : "off");
            // Draw-call detail appears only when the standard recorder bound; otherwise a fixed
            // note replaces it.
            if (drawStandard.Valid)
                sb.Append("; ").Append(DrawCalls).Append(" draw calls (")
                  .Append(Value(drawDynamic)).Append(" dynamic-batched in ").Append(Value(batchesDynamic))
                  .Append(" batches), ").Append(Value(setPass)).Append(" setpass, ")
                  .Append(Value(triangles)).Append(" tris");
            else
                sb.Append("; draw calls need a development build");
            sb.Append("; gc ").Append(gc0).Append('/').Append(gc1).Append('/').Append(gc2).Append('.');

            // The same figures as typed key-value pairs. Draw-call entries are -1 when the
            // standard recorder is unbound, matching DrawCalls.
            var attrs = new (string key, object value)[]
            {
                ("selrovan.client.seconds",         seconds),
                ("selrovan.client.cpu_percent",     cpuPercent),
                ("selrovan.client.fps",             fps),
                ("selrovan.client.worst_frame_ms",  worstFrameMs),
                ("selrovan.client.sprite_ms",       MsPerSecond((int)Slot.Sprite, seconds)),
                ("selrovan.client.bodies_per_frame", bodiesPerFrame),
                ("selrovan.client.texture_mb",      textureMB),
                ("selrovan.client.texture_desired_mb", textureWantedMB),
                ("selrovan.client.memory_allocated_mb", memoryMB),
                ("selrovan.client.memory_reserved_mb",  reservedMB),
                ("selrovan.client.device_memory_mb",    deviceMemoryMB),
                ("selrovan.client.iso",             IsoView.Enabled),
                ("selrovan.client.draw_calls",      DrawCalls),
                ("selrovan.client.draw_calls_dynamic", drawStandard.Valid ? Value(drawDynamic) : -1L),
                ("selrovan.client.batches_dynamic", drawStandard.Valid ? Value(batchesDynamic) : -1L),
                ("selrovan.client.setpass",         drawStandard.Valid ? Value(setPass) : -1L),
                ("selrovan.client.triangles",       drawStandard.Valid ? Value(triangles) : -1L),
                ("selrovan.client.gc0",             gc0),
                ("selrovan.client.gc1",             gc1),
                ("selrovan.client.gc2",             gc2)
            };

            EventLog.Info("world", "client-timings", sb.ToString(), attrs);

            // The report's own formatting cost falls outside both intervals' wall and CPU totals,
            // although the next frame's delta time still carries it.
            Reset();
        }

        /// <summary>
        /// Converts ticks to milliseconds, then divides by the interval length; 0.5 s of sprite
        /// ticks over 10 s reports 50.0 ms/s.
        /// </summary>
        private static double MsPerSecond(int slot, double seconds)
            => ticks[slot] / (double)Stopwatch.Frequency * 1000.0 / seconds;

        /// <summary>Render counters bind to whatever exists when they are created, and which ones exist
        /// depends on the build and the Unity version. Binding is retried on later reports, up to
        /// MaxBindAttempts, since the renderer's profiler state may not exist when first sampled.</summary>
        private static int bindAttempts;
        private const int MaxBindAttempts = 3;

        private static void StartRecorders()
        {
            // Makes at most one attempt per report, stopping once the standard recorder is valid
            // or three attempts are spent.
            if (drawStandard.Valid || bindAttempts >= MaxBindAttempts) return;
            bindAttempts++;
            try
            {
                // One sample per recorder, summed within each frame and overwritten each frame,
                // keeps only the latest frame's count.
                const ProfilerRecorderOptions options = ProfilerRecorderOptions.WrapAroundWhenCapacityReached
                    | ProfilerRecorderOptions.SumAllSamplesInFrame;

                // Only drawStandard's validity later decides whether any counter is reported; the
                // others contribute 0 if their names are absent.
                drawStandard   = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Standard Draw Calls Count", 1, options);
                drawDynamic    = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Dynamic Batched Draw Calls Count", 1, options);
                drawInstanced  = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Instanced Batched Draw Calls Count", 1, options);
                drawStatic     = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Static Batched Draw Calls Count", 1, options);
                drawSrp        = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SRP Batcher Draw Calls Count", 1, options);
                batchesDynamic = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Dynamic Batches Count", 1, options);
                setPass        = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SetPass Calls Count", 1, options);
                triangles      = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Triangles Count", 1, options);
            }
            catch (Exception ex)
            {
                // A throw leaves any recorders started before it in place, and the attempt still
                // counts toward the limit.
                Debug.LogWarning("[SelroVan][timings] Render counters unavailable: " + ex.Message);
            }

            // Ask the profiler what Render counters this build actually has, once the last attempt has
            // failed: a wrong guess at a name then reports as absence, which it is.
            if (!drawStandard.Valid && bindAttempts >= MaxBindAttempts) DescribeAvailableCounters();
        }

        private static void DescribeAvailableCounters()
        {
            try
            {
                var handles = new System.Collections.Generic.List<Unity.Profiling.LowLevel.Unsafe.ProfilerRecorderHandle>();
                Unity.Profiling.LowLevel.Unsafe.ProfilerRecorderHandle.GetAvailable(handles);
                var render = new System.Collections.Generic.List<string>();
                foreach (var handle in handles)
                {
                    var description = Unity.Profiling.LowLevel.Unsafe.ProfilerRecorderHandle.GetDescription(handle);
                    // Categories are compared by their ushort values.
                    if ((ushort)description.Category == (ushort)ProfilerCategory.Render)
                        render.Add(description.Name);
                }
                Debug.LogWarning(render.Count == 0
                    ? "[SelroVan][timings] No Render-category counters exist in this build at all."
                    : "[SelroVan][timings] Render counters available (" + render.Count + "): " + string.Join(", ", render));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[SelroVan][timings] Could not enumerate counters: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a new interval: zeroes the slot and frame totals and takes fresh baselines for
        /// wall time, process CPU and GC counts.
        /// </summary>
        private static void Reset()
        {
            for (int i = 0; i < (int)Slot.Count; i++) { ticks[i] = 0; calls[i] = 0; }
            frames = 0;
            worstFrameMs = 0;

            intervalStart = Stopwatch.GetTimestamp();
            // Refresh discards the cached process data, so the CPU baseline is current.
            process.Refresh();
            cpuAtStart = process.TotalProcessorTime;

            gc0AtStart = GC.CollectionCount(0);
            gc1AtStart = GC.CollectionCount(1);
            gc2AtStart = GC.CollectionCount(2);
        }
    }
}
