namespace SelroVan.Rules
{
    using System.Collections.Generic;

    /// <summary>
    /// The who listing: what a viewer is allowed to see about everyone else,
    /// and where the staff are counted.
    ///
    /// Rank rules:
    ///
    ///   Staff above level 70 show "SelroVan", and from level 75 "ADM", in place of
    ///   their race label.
    ///
    ///   A player sees only their own kingdom's players, and only those they
    ///   could see at all. Staff are on every kingdom's list, and staff see
    ///   every kingdom's players.
    /// </summary>
    public static class WhoList
    {
        /// <summary>The staff labels.</summary>
        public const string AdministratorLabel = "ADM";
        /// <summary>
        /// Shown from level 71 to 74; from 75 the administrator label takes over.
        /// </summary>
        public const string StaffLabel = "SelroVan";

        /// <summary>A player above level 70: staff, who are on every kingdom's list.</summary>
        public static bool IsStaff(Character character)
            => character != null && !character.IsNpc && character.Level > Character.MortalMaxLevel;

        /// <summary>
        /// The staff label for a character's who line.
        /// Empty for a player below staff rank.
        /// </summary>
        public static string RankLabel(Character character)
        {
            // Only players above level 70; an NPC of any level is never staff.
            if (!IsStaff(character))
                return "";
            // Level 71 to 74 shows "SelroVan"; 75 and up shows "ADM".
            return character.Level >= 75 ? AdministratorLabel : StaffLabel;
        }

        /// <summary>
        /// Would this viewer see this other character in who? Never an NPC, and
        /// only a player who shares a list with the viewer and whom they can see.
        /// </summary>
        public static bool CanSee(Character viewer, Character other)
        {
            if (viewer == null || other == null) return false;
            // NPCs never appear in who, even to staff.
            if (other.IsNpc) return false;
            if (!SharesInterest(viewer, other)) return false;
            // A player on the list still needs to be visible: invisibility and hiding apply here
            // too.
            return Visibility.CanSee(viewer, other);
        }

        /// <summary>
        /// The who listing for <paramref name="viewer"/>, in world order. NPCs
        /// are skipped. Players who are not staff, seen by a viewer who is not
        /// staff, are counted as allies or enemies.
        /// </summary>
        public static WhoResult Build(Character viewer, IReadOnlyList<Character> everyone)
        {
            var result = new WhoResult { Entries = new List<WhoEntry>() };
            if (viewer == null || everyone == null) return result;

            bool viewerStaff = IsStaff(viewer);
            foreach (Character character in everyone)
            {
                if (character == null || character.IsNpc) continue;

                // Every player counts as online, including ones the viewer cannot see.
                result.TotalOnline++;
                bool staff = IsStaff(character);
                // A staff viewer gets no ally or enemy counts, and staff are never counted as
                // either.
                if (!viewerStaff && !staff)
                {
                    bool same = viewer.Kingdom == character.Kingdom;
                    // Counted whether or not the viewer can see them, so the counts can exceed the
                    // listed entries.
                    if (same) result.Allies++; else result.Enemies++;
                }

                if (CanSee(viewer, character))
                    result.Entries.Add(Describe(character));
            }
            return result;
        }

        /// <summary>One character's who line.</summary>
        public static WhoEntry Describe(Character character)
        {
            var entry = new WhoEntry
            {
                Name = character.Name,
                Title = character.Title ?? "",
                Kingdom = character.Kingdom,
                Level = character.Level,
                IsStaff = IsStaff(character),
                ClassLabel = "",
                RaceLabel = "",
            };

            // An unknown class leaves the class label empty.
            if (Tables.ClassTable.TryGet(character.ClassName, out Tables.ClassInfo classInfo))
                entry.ClassLabel = classInfo.WhoName;

            // The staff label wins over the race label; anyone else keeps
            // their race's.
            string rank = RankLabel(character);
            if (!string.IsNullOrEmpty(rank))
            {
                // The staff label replaces the race label outright, never sits beside it.
                entry.RaceLabel = rank;
            }
            else if (Tables.RaceTable.TryGetPlayerRace(character.RaceName, out Tables.PlayerRaceInfo raceInfo))
            {
                entry.RaceLabel = raceInfo.WhoName;
            }
            return entry;
        }

        private static bool SharesInterest(Character viewer, Character other)
        {
            // Staff share every kingdom's list.
            if (IsStaff(viewer) || IsStaff(other))
                return true;
            // Two players of Kingdom.None share a list with each other.
            return viewer.Kingdom == other.Kingdom;
        }
    }
}
