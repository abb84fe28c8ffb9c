namespace SelroVan.Rules.Movement;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Combat;
using Tables;

/// <summary>
/// The hunt skill: tells the hunter which way a quarry's tracks lead, at a stamina cost, by finding a path on the walk grid
/// from the hunter's cell to the quarry's. A failed skill roll sends the hunter any open way instead.
/// </summary>
public static class Hunting
{
    public const string SkillName = "hunt";

    /// <summary>
    /// Unused by the checks here.
    /// </summary>
    public const int Difficulty = 1;

    public const string NoIdeaHow = "You have no idea how to hunt or track.";
    public const string HuntWhom = "Whom are you trying to hunt?";
    public const string NoOneByThatName = "No-one around by that name.";
    public const string TooExhausted = "You're too exhausted to hunt anyone!";
    public const string NoPath = "You couldn't find a path to {0} from here.";
    public const string IsHere = "{0} is here!";
    public const string Tracks = "You see tracks of {0} leading {1} from here.";

    /// <summary>"$n carefully looks for tracks." (room messages on every failed hunt)</summary>
    public const string LooksForTracks = "$n carefully looks for tracks.";

    /// <summary>The stamina one hunt costs.</summary>
    public const int StaminaCost = 3;

    /// <summary>
    /// The most stamina a hunter can have and still be too exhausted to hunt.
    /// </summary>
    public const int StaminaFloor = 3 - 1; // < StaminaCost

    /// <summary>
    /// Whether the character has the skill at all: an NPC always does, a PC only once his class lists it and he has reached
    /// that level.
    /// </summary>
    public static bool CanHunt(Character hunter)
    {
        if (hunter is null) return false;
        // NPCs skip the class table entirely.
        if (hunter.IsNpc) return true;
        return ClassSkillLevels.TryGetLevel(hunter.ClassName, SkillName, out var requiredLevel)
            && hunter.Level >= requiredLevel;
    }

    /// <summary>
    /// Runs the hunt's refusals in order, then reports the heading of the hunter's first step toward the quarry and the stamina
    /// left after paying for it. A lost skill roll replaces the heading with any walkable one.
    /// </summary>
    public static HuntResult Track(Character hunter, Character quarry, bool namedSomebody, WalkGrid grid, IRandomSource random)
    {
        if (hunter is null) return Refuse(HuntWhom);

        // Can't hunt
        if (!CanHunt(hunter)) return Refuse(NoIdeaHow);

        // "Hunt whom?" - no argument
        if (!namedSomebody) return Refuse(HuntWhom);

        // Rain or heavy snow outdoors hides the tracks
        var weather = WeatherEffects.Outdoors(hunter);
        // The order of these refusals decides which message a player sees; weather is checked
        // before the quarry is even looked up.
        if (weather == Precipitation.Rain || weather == Precipitation.HeavyRain) return Refuse("You can't see any useful tracks while its raining.");
        // Blizzard is the heavy snow, and the last Precipitation member.
        if (weather >= Precipitation.Blizzard) return Refuse("It is snowing heavily enough that the tracks are impossible to follow.");

        // No-one around by that name
        if (quarry is null) return Refuse(NoOneByThatName);

        // Already standing in the same cell
        if (grid is not null && grid.CellAt(hunter.X, hunter.Y) == grid.CellAt(quarry.X, quarry.Y))
            return Refuse(string.Format(IsHere, quarry.Name));

        // Too exhausted
        if (hunter.Stamina < StaminaCost) return Refuse(TooExhausted);

        // Worked out before the path search, so the hunter pays the same whether or not the roll
        // misleads him; a failed path search returns no cost.
        var staminaAfter = hunter.Stamina - StaminaCost;

        // No path to the quarry
        if (grid is null || !TryFirstStep(grid, hunter, quarry, out var heading))
            return Refuse(string.Format(NoPath, quarry.Name));

        // On the trail - unless the skill roll loses, in which case any open way will do
        var misled = random is not null && random.Percent() > SkillLookup.Of(hunter, SkillName);
        if (misled) heading = AnyWalkableHeading(grid, hunter, heading, random);

        return new HuntResult
            {
                Found = true,
                Heading = heading,
                Misled = misled,
                StaminaAfter = staminaAfter,
                Message = string.Format(Tracks, quarry.Name, Name(heading)),
            };
    }

    /// <summary>
    /// The first step toward quarry: a path from the hunter's cell to the quarry's, and the heading from the first cell to the
    /// second. False when there is no path or it is shorter than two cells.
    /// </summary>
    private static bool TryFirstStep(WalkGrid grid, Character hunter, Character quarry, out Heading heading)
    {
        heading = Heading.North;

        var path = new List<GridPoint>();
        var from = grid.CellAt(hunter.X, hunter.Y);
        var goal = grid.CellAt(quarry.X, quarry.Y);

        if (!new PathFinder().TryFindPath(grid, from, goal, path)) return false;
        // A one-cell path means hunter and quarry share a cell, which has no heading to report.
        if (path.Count < 2) return false;

        heading = Toward(from, path[1]);
        return true;
    }

    /// <summary>
    /// The heading from one cell toward another: along the axis with the larger difference, north or south on a tie.
    /// </summary>
    public static Heading Toward(GridPoint from, GridPoint to)
    {
        var deltaX = to.X - from.X;
        var deltaY = to.Y - from.Y;
        // Positive Y is north, matching Step; on a tie such as (1,1) the heading is North.
        if (Math.Abs(deltaY) >= Math.Abs(deltaX)) return deltaY < 0 ? Heading.South : Heading.North;
        return deltaX < 0 ? Heading.West : Heading.East;
    }

    /// <summary>
    /// A misled hunter's heading: a random one of the four whose next cell isn't blocked, or trueHeading when none is open.
    /// </summary>
    private static Heading AnyWalkableHeading(WalkGrid grid, Character hunter, Heading trueHeading, IRandomSource random)
    {
        var from = grid.CellAt(hunter.X, hunter.Y);
        var open = new List<Heading>(4);
        foreach (var heading in new[] { Heading.North, Heading.East, Heading.South, Heading.West })
            if (!grid.IsBlocked(Step(from, heading))) open.Add(heading);

        if (open.Count == 0) return trueHeading;
        // Range is called with an inclusive upper bound here, Count - 1, so each open heading can
        // be picked.
        return open[random.Range(0, open.Count - 1)];
    }

    /// <summary>The cell one step from from in heading.</summary>
    public static GridPoint Step(GridPoint from, Heading heading) => heading switch
        {
            Heading.North => new GridPoint(from.X, from.Y + 1),
            Heading.East => new GridPoint(from.X + 1, from.Y),
            Heading.South => new GridPoint(from.X, from.Y - 1),
            _ => new GridPoint(from.X - 1, from.Y),
        };

    /// <summary>A word for a heading, for the report.</summary>
    public static string Name(Heading heading) => heading switch
        {
            Heading.North => "north",
            Heading.East => "east",
            Heading.South => "south",
            _ => "west",
        };

    /// <summary>
    /// StaminaAfter stays 0 on refusals; callers must only deduct stamina when Found is true.
    /// </summary>
    private static HuntResult Refuse(string message) => new() { Found = false, Message = message };
}
