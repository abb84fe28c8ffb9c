// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.Profiling and
// Unity.Profiling. Memory figures come from the .NET runtime; the stand-in has no render counters,
// so every recorder is invalid and none is available.
using System;
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    /// <summary>Memory figures.</summary>
    public static class Profiler
    {
        /// <summary>Bytes allocated and in use.</summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        /// <summary>Bytes reserved from the system.</summary>
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
    }
}

namespace Unity.Profiling
{
    /// <summary>A group of profiler counters.</summary>
    public readonly struct ProfilerCategory
    {
        private readonly ushort value;

        private ProfilerCategory(ushort value)
        {
            this.value = value;
        }

        /// <summary>The rendering counters.</summary>
        public static ProfilerCategory Render => new ProfilerCategory(1);

        /// <summary>The category's number.</summary>
        public static explicit operator ushort(ProfilerCategory category) => category.value;
    }

    /// <summary>How a recorder keeps its samples.</summary>
    [Flags]
    public enum ProfilerRecorderOptions
    {
        /// <summary>Adds up the samples of a frame.</summary>
        SumAllSamplesInFrame = 16,
        /// <summary>Overwrites the oldest sample when full.</summary>
        WrapAroundWhenCapacityReached = 32,
    }

    /// <summary>Reads a profiler counter; the stand-in has none, so a recorder is never valid.</summary>
    public struct ProfilerRecorder
    {
        /// <summary>Whether the recorder is bound to a counter.</summary>
        public bool Valid => false;

        /// <summary>The last frame's value.</summary>
        public long LastValue => 0;

        /// <summary>A recorder for the named counter; an invalid one here.</summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity, ProfilerRecorderOptions options)
            => new ProfilerRecorder();

    }
}

namespace Unity.Profiling.LowLevel.Unsafe
{
    /// <summary>What a counter is.</summary>
    public struct ProfilerRecorderDescription
    {
        /// <summary>The counter's category.</summary>
        public ProfilerCategory Category { get; set; }

        /// <summary>The counter's name.</summary>
        public string Name { get; set; }
    }

    /// <summary>A counter the profiler has.</summary>
    public struct ProfilerRecorderHandle
    {
        /// <summary>Fills the list with every counter there is: none here.</summary>
        public static void GetAvailable(List<ProfilerRecorderHandle> outRecorderHandleList) => outRecorderHandleList.Clear();

        /// <summary>What the counter is.</summary>
        public static ProfilerRecorderDescription GetDescription(ProfilerRecorderHandle handle) => new ProfilerRecorderDescription();
    }
}
