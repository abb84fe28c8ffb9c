/*
 * Result records and outcome enums returned by player commands such as delete, flee, gain, kill,
 * pick, remort, sacrifice, say, scan and steal. Each one gathers the lines for the actor, the room
 * or the victim with whatever the command decided, such as a target, a consumed item or silver
 * gained.
 */
using System.Collections.Generic;
using SelroVan.Rules.Items;

namespace SelroVan.Rules.Commands
{
    public struct DeleteResult
    {
        public string Said;
        public bool Deletes;
    }

    public struct FleeResult
    {
        public List<string> ToActor;
        public string ToRoom;
        public bool Fled;
    }

    public struct GainResult
    {
        public List<string> ToActor;
        public string TrainerSays;
        public Character Trainer;
    }

    public enum ImmortalChannelOutcome
    {
        Refused = 0,
        Toggled = 1,
        Speak = 2,
    }

    public struct KillResult
    {
        public Character Target;
        public string Refusal;
    }

    public struct PickResult
    {
        public string ToActor;
        public string ToRoom;
        public Item Picked;
    }

    public struct RemortResult
    {
        public List<string> Said;
        public bool Remorted;
        public bool LogOutNow;
    }

    public struct SacrificeResult
    {
        public List<string> ToActor;
        public string ToRoom;
        public int Silver;
        public Item Consumed;
    }

    public enum SayOutcome
    {
        Refused = 0,
        Speak = 1,
    }

    public struct ScanResult
    {
        public List<string> ToActor;
        public string ToRoom;
    }

    /// <summary>
    /// A steal result can carry lines for three audiences: the actor, the victim and the others
    /// present. News is a separate line, paired with the kingdom in NewsTo.
    /// </summary>
    public struct StealResult
    {
        public List<string> ToActor;
        public string ToVictim;
        public string ToOthers;
        public Character Victim;
        public string VictimYells;
        public bool Retaliates;
        public string News;
        public Kingdom NewsTo;
    }
}
