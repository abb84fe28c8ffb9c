using System;
using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// SCAN / SCAN &lt;DIRECTION&gt; — who is about and how far off, told as
    /// proportions of the world's distances. A query, no actions: the result
    /// is the lines to send and what the room sees being done.
    /// </summary>
    public static class ScanVerb
    {
        public const string Scanning = "Scanning:";
        public const string WhichWay = "Which way do you want to scan?";
        public const string ScansAround = "$n scans around.";
        public const string YouPeer = "You peer intently {0}.";
        public const string HePeers = "$n peers intently {0}.";
        public const string LookingYouSee = "Looking {0} you see:";

        /// <summary>How far off the four bands read, nearest first.</summary>
        public static readonly string[] Distance =
            { "is right here.", "is nearby.", "is not far.", "is off in the distance." };

        /// <summary>
        /// These are the upper bounds, exclusive, for bands 0 to 2. Anything at 7 or more is band
        /// 3.
        /// </summary>
        public static readonly float[] BandEdges = { 1.5f, 4f, 7f };
        public static readonly string[] Compass =
            { "north", "north-east", "east", "south-east", "south", "south-west", "west", "north-west" };

        public static ScanResult Scan(Character actor, string argument, IEnumerable<Character> nearby)
        {
            var result = new ScanResult { ToActor = new List<string>() };
            if (actor == null) return result;

            // A blizzard blinds; any other weather shortens the view.
            Precipitation outdoors = WeatherEffects.Outdoors(actor);
            if (outdoors == Precipitation.Blizzard)
            {
                result.ToActor.Add("Your in a blizzard you can't see!");
                return result;
            }

            // Bad weather cuts vision to band 2, which drops "off in the distance" entries.
            int bandHere = outdoors != Precipitation.None ? 2 : 3;
            if (outdoors != Precipitation.None)
                result.ToActor.Add("The weather has limited how far you can see.");

            string typed = (argument ?? "").Trim().ToLowerInvariant();
            if (typed.Length == 0)
            {
                result.ToRoom = ScansAround;
                result.ToActor.Add(Scanning);

                // Band 0, someone right here, is listed only in the all-around scan.
                foreach ((Character there, int band, int direction) in Sorted(actor, nearby))
                    if (band <= bandHere)
                        result.ToActor.Add(Line(actor, there, band, direction));
                return result;
            }

            int wanted = DirectionOf(typed);
            if (wanted < 0)
            {
                result.ToActor.Add(WhichWay);
                return result;
            }

            string word = Compass[wanted];
            result.ToRoom = string.Format(HePeers, word);
            result.ToActor.Add(string.Format(YouPeer, word));
            result.ToActor.Add(string.Format(LookingYouSee, word));

            foreach ((Character there, int band, int direction) in Sorted(actor, nearby))
                if (band != 0 && band <= bandHere && direction == wanted)
                    result.ToActor.Add(Line(actor, there, band, direction));

            return result;
        }

        /// <summary>"a dwarf fighter  is nearby." — the canon line, plus the
        /// coloured bearing when there is one.</summary>
        public static string Line(Character actor, Character other, int band, int compass) =>
            (band == 0 ? "" : "{y" + Compass[compass] + "{x: ")
            + Act.NameOf(actor, other) + " " + Distance[band];

        /// <summary>Everyone in line of sight, each with their band and
        /// bearing, closest first.</summary>
        private static List<(Character, int, int)> Sorted(Character actor, IEnumerable<Character> nearby)
        {
            var sighted = new List<(Character Who, float Far, int Band, int Direction)>();
            // nearby must not be null, because it is not checked here.
            foreach (Character other in nearby)
            {
                if (other == null || ReferenceEquals(other, actor) || !Visibility.CanSee(actor, other))
                    continue;

                float dx = other.X - actor.X;
                float dy = other.Y - actor.Y;
                float far = (float)Math.Sqrt(dx * dx + dy * dy);
                sighted.Add((other, far, BandOf(far), CompassOf(dx, dy)));
            }

            // List.Sort is not stable, so characters at equal distance can come out in any order.
            sighted.Sort((a, b) => a.Far.CompareTo(b.Far));

            var ordered = new List<(Character, int, int)>(sighted.Count);
            foreach (var (who, _, band, direction) in sighted)
                ordered.Add((who, band, direction));
            return ordered;
        }

        /// <summary>Which of the four bands a distance falls into.</summary>
        public static int BandOf(float distance)
        {
            for (int band = 0; band < BandEdges.Length; band++)
                if (distance < BandEdges[band])
                    return band;
            // Anything at or past the last edge is band 3.
            return 3;
        }

        /// <summary>Which of the eight sectors a direction falls into,
        /// north up, east to the right.</summary>
        public static int CompassOf(float dx, float dy)
        {
            // A character at the same spot reads as north.
            if (dx == 0 && dy == 0) return 0;

            // The arguments are (dx, dy) so that 0° is north and angles grow clockwise. Example:
            // dx=1, dy=1 gives 45°, which is sector 1 (north-east).
            double angle = Math.Atan2(dx, dy) * 180d / Math.PI;
            if (angle < 0) angle += 360d;
            // Adding 22.5 centres each 45° sector on its direction; the % 8 folds angles from
            // 337.5° upward back to north.
            return ((int)Math.Floor((angle + 22.5) / 45d)) % 8;
        }

        /// <summary>A direction word — full, short, or with a dash — to its
        /// sector, or -1 when it is no direction at all.</summary>
        public static int DirectionOf(string word)
        {
            switch (word)
            {
                case "north": case "n": return 0;
                case "ne": case "north-east": case "northeast": return 1;
                case "east": case "e": return 2;
                case "se": case "south-east": case "southeast": return 3;
                case "south": case "s": return 4;
                case "sw": case "south-west": case "southwest": return 5;
                case "west": case "w": return 6;
                case "nw": case "north-west": case "northwest": return 7;
                default: return -1;
            }
        }
    }
}
