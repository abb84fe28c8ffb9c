// Stand-in for Mirror, written from this tree's callers: the attributes that mark server-only
// methods, commands, remote calls and synchronised fields. Nothing weaves code from them here:
// the game calls these methods directly, as Mirror's host mode runs them in one process.
using System;

namespace Mirror
{
    /// <summary>Marks a method that only the server runs.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ServerAttribute : Attribute
    {
    }

    /// <summary>Marks a method a client calls to run on the server.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        /// <summary>The channel the call travels on.</summary>
        public int channel = Channels.Reliable;
    }

    /// <summary>Marks a method the server calls to run on every observing client.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    /// <summary>Marks a method the server calls to run on one client, named by its first argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field the server owns and clients read. In one process the field is the same object
    /// on both sides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        /// <summary>The name of the method called with the old and new value when it changes.</summary>
        public string hook;
    }
}
