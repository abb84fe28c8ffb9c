namespace SelroVan.Rules
{
    using System;
    using SelroVan.Rules.Flags;
    using SelroVan.Rules.Tables;

    /// <summary>
    /// How someone is seen by a player of another kingdom.
    ///
    ///   Your own kingdom, NPCs and staff see your true name.
    ///
    ///   At the notoriety level you show your true name, with a rank title, to everyone.
    ///
    ///   Below it a character of another kingdom is ANONYMOUS: a newbie shows as
    ///   "a NEWBIE" plus the mask, while a higher level shows "a" or "an" plus the
    ///   same. The mask is the race they look like and, outside Undermountain,
    ///   the kingdom they come from.
    /// </summary>
    public static class Identity
    {
        /// <summary>At or above this level a character shows their true name to
        /// everyone, in every kingdom.</summary>
        public const int NotorietyLevel = 50;

        /// <summary>
        /// At or below this level the newbie label applies.
        /// </summary>
        public const int NewbieMaxLevel = 10;

        /// <summary>
        /// The kingdom whose people never show where they come from in a mask.
        /// </summary>
        public const Kingdom SecretiveKingdom = Kingdom.Undermountain;

        /// <summary>
        /// How <paramref name="target"/> is shown to <paramref name="looker"/>: the
        /// true name, the titled name of a notorious character, or a mask.
        /// </summary>
        public static IdentityLabel Describe(Character looker, Character target)
        {
            // A null target gets an empty true-name label rather than an exception.
            if (target == null)
                return new IdentityLabel { Kind = IdentityKind.Name, Text = "" };

            // Yourself, your own kingdom, an NPC, or anyone on the staff side sees the
            // true name.
            if (looker == null || ReferenceEquals(looker, target) || !IsForeign(looker, target))
                return new IdentityLabel { Kind = IdentityKind.Name, Text = TitledName(target) };

            // Notoriety is checked only after the foreign test, so the same kingdom sees a titled
            // name under the Name kind, not Legendary.
            if (target.Level >= NotorietyLevel)
                return new IdentityLabel { Kind = IdentityKind.Legendary, Text = TitledName(target) };

            // The mask names the race they look like and, outside Undermountain,
            // the kingdom they come from.
            string mask = MaskedFormFor(target) + OriginOf(target);   // "Medkarth Amazon from Tier"
            // Level 10 and below is the newbie form; level 11 up to 49 gets the article form.
            return target.Level <= NewbieMaxLevel
                ? new IdentityLabel { Kind = IdentityKind.MaskedNewbie, Text = "a NEWBIE " + mask }
                : new IdentityLabel { Kind = IdentityKind.Masked, Text = Article(mask) + " " + mask };
        }

        /// <summary>
        /// The origin clause of a mask: " from Tier", or nothing for someone with
        /// no kingdom or from Undermountain, so the mask still reads cleanly.
        /// </summary>
        private static string OriginOf(Character target)
        {
            // Undermountain's people never show where they come from.
            return target.Kingdom != Kingdom.None && target.Kingdom != Kingdom.Undermountain
                ? $" from {target.Kingdom}"
                : "";
        }

        /// <summary>
        /// The rank title shown ahead of a name from the notoriety level up:
        /// Legendary from 50, then Baron or Baroness from 55, Duke or Duchess from 57,
        /// Master or Mistress from 59, and Lord or Lady from 61.
        /// Gender-split words take the gender; below the notoriety level there is none.
        /// </summary>
        public static string RankTitle(int level, Sex sex)
        {
            // Any sex other than Female takes the male word.
            bool woman = sex == Sex.Female;
            // Checked from the highest threshold down, so each level matches only its own band:
            // level 58 gives Duke or Duchess.
            if (level >= 61) return woman ? "Lady" : "Lord";
            if (level >= 59) return woman ? "Mistress" : "Master";
            if (level >= 57) return woman ? "Duchess" : "Duke";
            if (level >= 55) return woman ? "Baroness" : "Baron";
            // Levels 50 to 54 get the ungendered prefix; below 50 the result is empty and the name
            // shows bare.
            if (level >= NotorietyLevel) return LegendaryPrefix;             // bare name below this
            return "";
        }

        /// <summary>
        /// The word that leads a notorious character's name below the first rank title.
        /// </summary>
        public const string LegendaryPrefix = "Legendary";

        /// <summary>
        /// A name with the character's rank title ahead of it, when they have one.
        /// </summary>
        public static string TitledName(Character target)
        {
            string rank = RankTitle(target.Level, target.Sex);
            // An empty rank leaves the name with no leading space.
            return rank.Length > 0 ? $"{rank} {target.Name}" : target.Name;
        }

        /// <summary>"a" or "an" for the thing it precedes, by its first letter.</summary>
        private static string Article(string following)
        {
            if (string.IsNullOrEmpty(following))
                return "a";
            // Only the first letter counts, so "Elf" gets "an" but a word starting with a silent
            // consonant still gets "a".
            return char.ToLowerInvariant(following[0]) switch
            {
                'a' or 'e' or 'i' or 'o' or 'u' => "an",
                _ => "a",
            };
        }

        /// <summary>
        /// The label for a character as an outsider sees them, whoever is looking:
        /// NPCs and staff by name, notorious characters by their titled name, and
        /// everyone else by their mask.
        /// </summary>
        public static string AnonymousLabelFor(Character target)
        {
            if (target == null) return "";
            // NPCs and staff are never masked, matching IsForeign, which never treats them as
            // foreign.
            if (target.IsNpc || WhoList.IsStaff(target)) return target.Name;
            if (target.Level >= NotorietyLevel) return TitledName(target);
            string mask = MaskedFormFor(target) + OriginOf(target);
            // Same thresholds as Describe, so both paths produce the same mask text for one
            // target.
            return target.Level > NewbieMaxLevel ? Article(mask) + " " + mask
                                                 : "a NEWBIE " + mask;
        }

        /// <summary>
        /// Another kingdom's player. NPCs, staff, and characters of
        /// <see cref="Kingdom.None"/> are never foreign, so they are never masked.
        /// </summary>
        public static bool IsForeign(Character looker, Character target)
        {
            if (looker == null || target == null) return false;
            // NPC checks come before the staff check, so an NPC above level 70 is still not
            // foreign.
            if (looker.IsNpc || target.IsNpc) return false;    // NPCs have no home to be foreign from
            if (WhoList.IsStaff(looker) || WhoList.IsStaff(target)) return false;   // see: WhoList.SharesInterest
            // A character with no kingdom is never masked, whoever looks.
            if (looker.Kingdom == Kingdom.None || target.Kingdom == Kingdom.None) return false;
            return looker.Kingdom != target.Kingdom;
        }

        /// <summary>The mask for a race: what someone is taken to look like from outside their kingdom.</summary>
        public static string MaskedFormFor(Character target)
        {
            if (target == null) return "someone";
            // The disguised race name is preferred; an unknown race falls back to its raw name,
            // then to "someone".
            return RaceTable.TryGetPlayerRace(target.RaceName, out PlayerRaceInfo raceInfo)
                   && !string.IsNullOrEmpty(raceInfo.DisguisedName)
                ? raceInfo.DisguisedName
                : (!string.IsNullOrEmpty(target.RaceName) ? target.RaceName : "someone");
        }
    }
}
