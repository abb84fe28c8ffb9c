using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// SURRENDER — the fighter offers to yield to their opponent. Pure: no
    /// sockets, no programs, no output — the result carries what to send and
    /// the command layer does the plumbing.
    /// </summary>
    public struct SurrenderResult
    {
        /// <summary>What the player is told when there is nothing to do;
        /// null on success.</summary>
        public string Refusal;
        /// <summary>The opponent the surrender is offered to.</summary>
        public Character To;
        /// <summary>True when a player surrenders to a mobile, whose program
        /// decides what happens next.</summary>
        public bool NeedsProgram;
        public string ToActor;
        public string ToOpponent;
        public string ToRoom;
        /// <summary>The line the actor sees when the opponent ignores the surrender.</summary>
        public string Ignored;
        public bool Refused => Refusal != null;
    }

    public static class SurrenderVerb
    {
        public const string NotFighting = "But you're not fighting!";
        public const string NotToEnemies = "You can't surrender to enemies!";
        public const string IgnoredFormat = "$N seems to ignore your cowardly act!";
        public const string ToActorFormat = "You surrender to $N!";
        public const string ToOpponentFormat = "$n surrenders to you!";
        public const string ToRoomFormat = "$n tries to surrender to $N!";

        public static SurrenderResult Surrender(Character who)
        {
            var result = new SurrenderResult();
            // A null character is answered as if it were not fighting.
            if (who == null) return Refuse(ref result, NotFighting);

            Character opponent = who.Fighting;
            if (opponent == null) return Refuse(ref result, NotFighting);

            result.To = opponent;

            // Player vs player, across the kingdoms: not a thing you get to do.
            if (!who.IsNpc && !opponent.IsNpc && who.Kingdom != opponent.Kingdom)
                return Refuse(ref result, NotToEnemies);

            result.NeedsProgram = !who.IsNpc && opponent.IsNpc;

            // All lines are rendered up front; which one is sent depends on the opponent, and the
            // command layer chooses.
            result.Ignored    = Act.Render(IgnoredFormat, who, opponent, who, null, null, null, null);
            result.ToActor    = Act.Render(ToActorFormat, who, opponent, who, null, null, null, null);
            result.ToOpponent = Act.Render(ToOpponentFormat, who, opponent, opponent, null, null, null, null);
            result.ToRoom     = Act.Render(ToRoomFormat, who, opponent, null, null, null, null, null);
            return result;
        }

        private static SurrenderResult Refuse(ref SurrenderResult result, string why)
        {
            result.Refusal = why;
            return result;
        }
    }
}
