/*
 * Carries out one mob command line for a mobile, or for a character of divine trust, and reports
 * through Unity's warning log any line it cannot act on. Run parses the line through MobCommands
 * and dispatches on the parsed command to one private handler per verb. Most handlers split their
 * argument with Split and resolve names with InRoom, WorldLocator or TryLocation. The actual work
 * is passed on to the combat service, the command dispatcher, the ground and the item catalogs.
 * Text output goes through Say, which prefers the static Echoed hook over a system message. Forget
 * and Cancel only reset program state on the character.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Npc;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// What a mob command line is performed with.
    ///
    /// The words are ROM's and so are the rules -- the authority check, who may
    /// be ordered about, what counts as a group. What is left here is the
    /// performing; and the most important of it is that a mob is a character.
    /// An mprog does what a player does, so `kill` is the same engagement a
    /// player's is, `cast` the same cast -- not a second implementation of any
    /// of them.
    /// </summary>
    public static class MobCommandService
    {
        /// <summary>
        /// Raised for every line a mob command says to a character. When nobody
        /// listens the line is sent as a system message.
        /// </summary>
        public static Action<Character, string> Echoed;

        /// <summary>ROM's line when a character is ordered with a command it may not use.</summary>
        public const string NotYours = "Huh?";

        /// <summary>
        /// Perform one mob command line. A mobile may use it, and so may a
        /// character of divine trust.
        /// </summary>
        public static void Run(Character self, string argument)
        {
            // A null caller is dropped without any log, because Fault would need the caller to
            // read its vnum.
            if (self == null)
                return;
            // NPCs pass without a trust check. A player needs trust of at least 75 and otherwise
            // gets the plain "Huh?" line, exactly as for an unknown command. A player at trust 74
            // is turned away; one at 75 goes on.
            if (!self.IsNpc && Interpreter.TrustOf(self) < 75)
            {
                Messenger.Send(self, GameMessage.System(NotYours));
                return;
            }

            // The parse gives the command kind, the word as typed and the remaining argument. None
            // and Unknown are settled first, so the dispatch switch below never has to handle
            // them.
            MobCommandLine line = MobCommands.Parse(argument);
            switch (line.Command)
            {
                case MobCommand.None:
                    Fault(self, "no command after `mob`");
                    return;
                case MobCommand.Unknown:
                    Fault(self, $"`{line.Word}` is not one of ROM's mob commands");
                    return;
            }

            // Each handler gets only the text after the command word, for example "troll 5 10"
            // from "damage troll 5 10". The handler then splits that text itself.
            string text = line.Argument;
            switch (line.Command)
            {
                case MobCommand.Asound:
                    Asound(self, text);
                    break;
                case MobCommand.GlobalEcho:
                    GlobalEcho(self, text);
                    break;
                case MobCommand.ZoneEcho:
                    ZoneEcho(self, text);
                    break;
                case MobCommand.Kill:
                    Kill(self, text);
                    break;
                case MobCommand.Assist:
                    Assist(self, text);
                    break;
                case MobCommand.Junk:
                    Junk(self, text);
                    break;
                case MobCommand.Echo:
                    Echo(self, text);
                    break;
                case MobCommand.EchoAround:
                    EchoAround(self, text);
                    break;
                case MobCommand.EchoAt:
                    EchoAt(self, text);
                    break;
                case MobCommand.MobLoad:
                    MobLoad(self, text);
                    break;
                case MobCommand.ObjectLoad:
                    ObjectLoad(self, text);
                    break;
                case MobCommand.Purge:
                    Purge(self, text);
                    break;
                case MobCommand.Goto:
                    Goto(self, text);
                    break;
                case MobCommand.At:
                    At(self, text);
                    break;
                case MobCommand.Transfer:
                    Transfer(self, text);
                    break;
                case MobCommand.GroupTransfer:
                    GroupTransfer(self, text);
                    break;
                case MobCommand.ObjectTransfer:
                    ObjectTransfer(self, text);
                    break;
                case MobCommand.Force:
                    Force(self, text);
                    break;
                case MobCommand.GroupForce:
                    GroupForce(self, text);
                    break;
                case MobCommand.VnumForce:
                    VnumForce(self, text);
                    break;
                case MobCommand.Cast:
                    Cast(self, text);
                    break;
                case MobCommand.Damage:
                    Damage(self, text);
                    break;
                case MobCommand.Remember:
                    Remember(self, text);
                    break;
                case MobCommand.Forget:
                    // Forget needs no argument. It clears the remembered target directly, and any
                    // words after it are ignored.
                    self.MobProgTarget = null;
                    break;
                case MobCommand.Delay:
                    Delay(self, text);
                    break;
                case MobCommand.Cancel:
                    // Cancel sets the delay to -1, the value this switch uses for "no delay
                    // pending". Delay can set any parsed count, including negatives.
                    self.MobProgDelay = -1;
                    break;
                case MobCommand.Call:
                    Call(self, text);
                    break;
                case MobCommand.Flee:
                    Flee(self);
                    break;
                case MobCommand.Remove:
                    Remove(self, text);
                    break;
            }
        }

        // ---------------------------------------------------------------- talking

        static void Echo(Character self, string text)
        {
            // Empty text is dropped without a warning here, unlike gecho and zecho, which log a
            // fault.
            if (text.Length == 0)
                return;
            // The speaker is skipped, so it never hears its own echo. Every other character near
            // it hears the line, NPCs included.
            foreach (Character c in Here(self))
                if (c != self)
                    Say(c, text);
        }

        /// <summary>
        /// Sends the text to one named character near the mobile. Nothing happens if the name
        /// matches no one.
        /// </summary>
        static void EchoAt(Character self, string argument)
        {
            // "bob hello there" splits into who "bob" and text "hello there". A name with no text
            // after it does nothing.
            Split(argument, out string who, out string text);
            if (who.Length == 0 || text.Length == 0)
                return;
            Character target = InRoom(self, who);
            if (target != null)
                Say(target, text);
        }

        /// <summary>
        /// Says the text to everyone near the mobile except the named character and the mobile
        /// itself.
        /// </summary>
        static void EchoAround(Character self, string argument)
        {
            Split(argument, out string who, out string text);
            // The named character must be present. If they are not, nobody hears anything, even
            // though the text does not depend on them.
            if (who.Length == 0)
                return;
            Character target = InRoom(self, who);
            if (target == null)
                return;
            foreach (Character c in Here(self))
                if (c != self && c != target)
                    Say(c, text);
        }

        /// <summary>
        /// Heard by the players in the rooms the exits of the mobile's room lead
        /// to, with act triggers held off while it is said.
        /// </summary>
        static void Asound(Character self, string text)
        {
            if (text.Length == 0)
                return;
            // The mobile's position must map to a room vnum, and that room must have a description
            // with exits. Without either, there is nowhere for the sound to go.
            if (!WorldRooms.TryRoomAt(self.X, self.Y, out int here))
                return;
            if (!WorldRooms.TryDescribe(here, out RoomData room))
                return;

            // A set removes duplicates, so two exits to the same room still give one destination.
            // Exits of vnum 0 or back into the same room are skipped.
            HashSet<int> adjacent = new HashSet<int>();
            foreach (ExitData exit in room.Exits)
                if (exit != null && exit.ToVnum != 0 && exit.ToVnum != here)
                    adjacent.Add(exit.ToVnum);
            if (adjacent.Count == 0)
                return;

            // Act triggers are switched off while the lines are said, and the finally block sets
            // them back to true even if a Say throws. The flag is a static on MobProgService, so
            // it is off for the whole game for that span.
            MobProgService.ActTriggers = false;
            try
            {
                // Only players hear it, matched by the room vnum under their own position. Every
                // living character is checked against the adjacent set.
                foreach (Character c in CharacterRegistry.Living)
                    if (c != null && !c.IsNpc && c != self
                        && WorldRooms.TryRoomAt(c.X, c.Y, out int other) && adjacent.Contains(other))
                        Say(c, text);
            }
            finally
            {
                MobProgService.ActTriggers = true;
            }
        }

        /// <summary>
        /// Sends the text to every living player in the world. NPCs never receive it.
        /// </summary>
        static void GlobalEcho(Character self, string text)
        {
            if (text.Length == 0)
            {
                Fault(self, "gecho with no message");
                return;
            }
            foreach (Character c in CharacterRegistry.Living)
                if (c != null && !c.IsNpc)
                    Say(c, text);
        }

        /// <summary>
        /// Sends the text to every player whose position falls in the same area as the mobile.
        /// </summary>
        static void ZoneEcho(Character self, string text)
        {
            if (text.Length == 0)
            {
                Fault(self, "zecho with no message");
                return;
            }
            // A mobile standing outside any known area echoes nothing and logs nothing.
            if (!WorldRooms.TryAreaAt(self.X, self.Y, out string area))
                return;
            foreach (Character c in CharacterRegistry.Living)
            {
                if (c == null || c.IsNpc)
                    continue;
                // Area names are compared without case, so "Midgaard" and "midgaard" count as one
                // zone.
                if (WorldRooms.TryAreaAt(c.X, c.Y, out string there)
                    && string.Equals(area, there, StringComparison.OrdinalIgnoreCase))
                    Say(c, text);
            }
        }

        // ---------------------------------------------------------------- fighting

        static void Kill(Character self, string argument)
        {
            // Only the first word is used as the name. Anything after it is ignored.
            Split(argument, out string who, out _);
            if (who.Length == 0)
                return;
            Character victim = InRoom(self, who);
            // Only a player in the room can be attacked. NPC victims and the mobile itself are
            // dropped silently.
            if (victim == null || victim == self || victim.IsNpc)
                return;
            // A mobile already fighting keeps its current opponent and does not switch.
            if (self.Position == Position.Fighting)
                return;
            // A charmed mobile does not attack its own master.
            if ((self.AffectedBy & AffFlags.Charm) != 0 && self.Master == victim)
            {
                Fault(self, "kill -- a charmed mobile was told to attack its own master");
                return;
            }
            Engage(self, victim);
        }

        /// <summary>
        /// Joins a fight already in progress, against whoever the named character is fighting.
        /// </summary>
        static void Assist(Character self, string argument)
        {
            Split(argument, out string who, out _);
            if (who.Length == 0)
                return;
            Character friend = InRoom(self, who);
            if (friend == null || friend == self)
                return;
            // There is nothing to do if the mobile is already fighting or the friend is not
            // fighting.
            if (self.Fighting != null || friend.Fighting == null)
                return;
            Engage(self, friend.Fighting);
        }

        /// <summary>
        /// Takes up to four words: target, minimum, maximum and an optional fourth word. For
        /// example, "troll 5 10 lethal" gives who "troll", low 5, high 10 and lethal true.
        /// </summary>
        static void Damage(Character self, string argument)
        {
            Split(argument, out string who, out string rest);
            Split(rest, out string lowText, out string tail);
            // Any non-empty fourth word makes the damage able to kill. Its content is not checked.
            Split(tail, out string highText, out string lethalText);
            if (who.Length == 0)
            {
                Fault(self, "damage wants a target");
                return;
            }
            if (!int.TryParse(lowText, out int low))
            {
                Fault(self, "damage wants a minimum");
                return;
            }
            if (!int.TryParse(highText, out int high))
            {
                Fault(self, "damage wants a maximum");
                return;
            }
            bool lethal = lethalText.Length > 0;

            // "all" hits everyone near the mobile except itself, players and NPCs alike. A copy of
            // the list is walked, so a victim that dies mid-loop cannot disturb the loop.
            if (string.Equals(who, "all", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Character c in new List<Character>(Here(self)))
                    if (c != self)
                        Hurt(c, low, high, lethal);
                return;
            }
            // A single target must be near the mobile. A missing name is dropped without a fault.
            Character victim = InRoom(self, who);
            if (victim != null)
                Hurt(victim, low, high, lethal);
        }

        /// <summary>
        /// A roll between the bounds, taken off the victim's health. Unless the
        /// caller allows a kill, no more than the victim's health is taken; a
        /// killing blow is slain through the combat service.
        /// </summary>
        static void Hurt(Character victim, int low, int high, bool mayKill)
        {
            if (victim == null || !victim.IsAlive)
                return;
            // The combat service's shared random source is used when one is running. Otherwise a
            // fresh SystemRandomSource is created for this one roll.
            IRandomSource rng = RandomFor(victim);
            // When low is at least high, the roll is skipped and low is used. So (5, 5) takes 5
            // and (10, 3) takes 10, and only low < high calls Range.
            int amount = low >= high ? low : rng.Range(low, high);
            // When killing is not allowed, the amount is capped at the current health. With health
            // 8 and a roll of 12, 8 is taken, leaving 0.
            if (!mayKill)
                amount = Mathf.Min(victim.Health, amount);
            victim.Health -= amount;
            // A killing blow goes to the combat service's Slay with the victim given as both
            // slayer and slain. With no view or no active service, the health stays lowered and
            // nothing else happens.
            if (!victim.IsAlive && mayKill)
            {
                CharacterView view = CharacterRegistry.ViewFor(victim);
                if (view != null && CombatService.Active != null)
                    CombatService.Active.Slay(view, view);
            }
        }

        // ---------------------------------------------------------------- making

        static void ObjectLoad(Character self, string argument)
        {
            // Reads "vnum level flag". For example, "3001 10 R" loads object 3001 onto the ground.
            Split(argument, out string vnumText, out string rest);
            Split(rest, out string levelText, out string fourth);
            if (!int.TryParse(vnumText, out int vnum))
            {
                Fault(self, $"oload wants an object vnum, got `{vnumText}`");
                return;
            }
            // The level is checked to be a number when given, but its value is not used anywhere
            // below.
            if (levelText.Length > 0 && !int.TryParse(levelText, out _))
            {
                Fault(self, $"oload's level must be a number, got `{levelText}`");
                return;
            }
            // Only the first letter of the third word counts, either case. So "R" and "room" both
            // send the item to the ground.
            bool toRoom = fourth.Length > 0 && (fourth[0] == 'R' || fourth[0] == 'r');
            // A W flag only logs a warning. The item is still placed by the rules below, as if no
            // flag were given.
            if (fourth.Length > 0 && (fourth[0] == 'W' || fourth[0] == 'w'))
                Fault(self, "oload's `W` flag -- force a wear -- is not ported; it goes in the pack");

            // The catalog builds a new item instance. A null return means no template exists for
            // that vnum.
            Item item = ItemCatalog.Create(vnum);
            if (item == null)
            {
                Fault(self, $"oload names object {vnum}, which no area defines");
                return;
            }
            // `R` or an item that cannot be taken puts it in the room.
            bool fits = (item.Template.WearFlags & WearFlags.Take) != 0;
            // The item goes into the pack only if it carries the Take wear flag and R was not
            // asked for. Otherwise it lands on the ground at the mobile's position.
            if (!toRoom && fits)
                self.Inventory.Add(item);
            else
                Ground.Put(item, self.X, self.Y);
        }

        /// <summary>
        /// Builds a mobile from its template and hands it to the server's spawn hook. Only the
        /// first word is read.
        /// </summary>
        static void MobLoad(Character self, string argument)
        {
            Split(argument, out string vnumText, out _);
            if (!int.TryParse(vnumText, out int vnum))
            {
                Fault(self, $"mload wants a mobile vnum, got `{vnumText}`");
                return;
            }
            if (!MobCatalog.TryGet(vnum, out MobTemplate template))
            {
                Fault(self, $"mload names mobile {vnum}, which no area defines");
                return;
            }
            // The new mobile's stats are rolled with the same random source the combat service
            // uses, when one is active.
            Character mobile = MobFactory.Create(template, RandomFor(self));
            if (mobile == null)
            {
                Fault(self, $"mload could not build mobile {vnum}");
                return;
            }
            // Building the mobile is not enough; the server's spawn hook must exist and accept it,
            // or the mobile is never placed in the world.
            if (LoadVerb.SpawnIntoWorld == null || !LoadVerb.SpawnIntoWorld(mobile, self))
                Fault(self, $"mload built mobile {vnum} and nothing could give it a body");
        }

        // ---------------------------------------------------------------- moving

        static void Purge(Character self, string argument)
        {
            // Three forms: bare purge clears the room, a character name removes that NPC, and an
            // item name discards that item.
            Split(argument, out string who, out _);

            // Bare `purge` empties the room -- mobiles and every item not marked to stay.
            if (who.Length == 0)
            {
                // Both lists are copied before the loop because Extract and Ground.Take remove
                // entries while it runs.
                foreach (Character c in new List<Character>(Here(self)))
                {
                    // Players, the mobile itself and mobiles flagged NoPurge survive a bare
                    // purge.
                    if (c != null && c != self && c.IsNpc && (c.ActFlags & ActFlags.NoPurge) == 0)
                        Extract(c);
                }
                foreach (GroundItem ground in new List<GroundItem>(Ground.WithinReach(self)))
                {
                    // Ground items flagged NoPurge stay; everything else within reach is
                    // removed.
                    if ((ground.Item.Template.ExtraFlags & ItemExtraFlags.NoPurge) == 0)
                        Ground.Take(ground.Item);
                }
                return;
            }

            // A name is first tried as a character in the room, then as an item carried or on
            // reach. So a character shadows an item of the same name.
            Character target = InRoom(self, who);
            if (target == null)
            {
                Item item = ItemHere(self, who);
                if (item != null)
                    Discard(self, item);
                else
                    Fault(self, $"purge names `{who}`, which is not here");
                return;
            }
            // Players are never purged. The attempt is logged and nothing is removed.
            if (!target.IsNpc)
            {
                Fault(self, "purge was aimed at a player");
                return;
            }
            Extract(target);
        }

        /// <summary>
        /// Destroys items the mobile holds: one named item, everything with "all", or every match
        /// with "all.name".
        /// </summary>
        static void Junk(Character self, string argument)
        {
            Split(argument, out string which, out _);
            if (which.Length == 0)
                return;

            // "all" and "all.x" are told apart by the dot. "all" alone matches the first test and
            // not the second, because StartsWith needs the dot.
            bool all = string.Equals(which, "all", StringComparison.OrdinalIgnoreCase);
            bool indexed = which.StartsWith("all.", StringComparison.OrdinalIgnoreCase);
            if (!all && !indexed)
            {
                // A single name can match a worn item as well as a packed one, through
                // InPackOrWorn.
                Item item = CommandDispatcher.InPackOrWorn(self, which);
                if (item != null)
                    Discard(self, item);
                return;
            }

            // "all.sword" gives "sword" after the four-character prefix. Plain "all" leaves the
            // filter empty, so every pack item is junked. Only the pack list is walked in both
            // forms.
            string into = indexed ? which.Substring(4) : "";
            foreach (Item item in new List<Item>(self.Inventory))
                if (into.Length == 0 || Matches(item, into))
                    Discard(self, item);
        }

        /// <summary>
        /// Every item the target carries of a vnum, or every item with `all`.
        /// </summary>
        static void Remove(Character self, string argument)
        {
            // Reads "target vnum" or "target all" and strips matching items from a character in
            // the room.
            Split(argument, out string who, out string rest);
            Split(rest, out string vnumText, out _);
            Character target = InRoom(self, who);
            // An absent target is dropped silently, before the vnum is even checked.
            if (target == null)
                return;

            bool all = string.Equals(vnumText, "all", StringComparison.OrdinalIgnoreCase);
            if (!all && !int.TryParse(vnumText, out _))
            {
                Fault(self, $"remove wants a vnum or `all`, got `{vnumText}`");
                return;
            }
            // With "all" the vnum stays 0 and is never compared, because the all test
            // short-circuits the match.
            int vnum = all ? 0 : int.Parse(vnumText);

            // The pack is copied because Discard removes from it during the loop. Matching is by
            // template vnum, so "remove bob 3001" drops every copy of object 3001.
            foreach (Item item in new List<Item>(target.Inventory))
                if (all || item.Template.Vnum == vnum)
                    Discard(target, item);
        }

        /// <summary>
        /// Moves the mobile to a room vnum or to a living character's position, through
        /// TryLocation.
        /// </summary>
        static void Goto(Character self, string argument)
        {
            Split(argument, out string where, out _);
            if (where.Length == 0)
            {
                Fault(self, "goto wants a location");
                return;
            }
            if (!TryLocation(where, out float x, out float y))
            {
                Fault(self, $"goto names `{where}`, which is nowhere");
                return;
            }
            // Any fight is ended before the move, so the mobile does not arrive still bound to an
            // opponent in another place.
            if (self.Fighting != null)
                CombatState.StopFighting(self, self.Fighting);
            MoveSilently(self, x, y);
        }

        /// <summary>
        /// Runs one command as though standing somewhere else, then returns. For example, "at 3001
        /// say hi" says it in room 3001's centre.
        /// </summary>
        static void At(Character self, string argument)
        {
            Split(argument, out string where, out string then);
            if (where.Length == 0 || then.Length == 0)
            {
                Fault(self, "at wants a location and a command");
                return;
            }
            if (!TryLocation(where, out float x, out float y))
            {
                Fault(self, $"at names `{where}`, which is nowhere");
                return;
            }
            (float startX, float startY) = (self.X, self.Y);
            try
            {
                MoveSilently(self, x, y);
                // The leading slash makes the text a command for the dispatcher, the same form
                // Force uses.
                CommandDispatcher.Execute(self, "/" + then);
            }
            finally
            {
                // The return move is skipped if the command left the mobile dead. It runs even if
                // the command threw.
                if (self.IsAlive)
                    MoveSilently(self, startX, startY);
            }
        }

        /// <summary>
        /// Moves a character, or every player in the room with "all", to a destination. With no
        /// destination, the mobile's own position is used.
        /// </summary>
        static void Transfer(Character self, string argument)
        {
            Split(argument, out string who, out string rest);
            Split(rest, out string dest, out _);
            if (who.Length == 0)
            {
                Fault(self, "transfer wants a target");
                return;
            }
            // The mobile's position is the default. TryLocation overwrites x and y only when a
            // destination word is given.
            float x = self.X, y = self.Y;
            if (dest.Length > 0 && !TryLocation(dest, out x, out y))
            {
                Fault(self, $"transfer names `{dest}`, which is nowhere");
                return;
            }
            if (string.Equals(who, "all", StringComparison.OrdinalIgnoreCase))
            {
                // "all" moves only players standing near the mobile. NPCs there stay put.
                foreach (Character c in new List<Character>(Here(self)))
                    if (c != null && !c.IsNpc)
                        Move(c, x, y);
                return;
            }
            // A single name is searched among all living characters, not only those in the room,
            // unlike most other commands.
            Character target = WorldLocator.Find(who, CharacterRegistry.Living);
            if (target != null)
                Move(target, x, y);
        }

        /// <summary>
        /// Moves everyone near the mobile who shares a group with the named character in the room.
        /// </summary>
        static void GroupTransfer(Character self, string argument)
        {
            Split(argument, out string who, out string rest);
            Split(rest, out string dest, out _);
            if (who.Length == 0)
            {
                Fault(self, "gtransfer wants a target");
                return;
            }
            // The named character must be in the room. If they are not, the command ends quietly
            // before the destination is checked.
            Character target = InRoom(self, who);
            if (target == null)
                return;
            float x = self.X, y = self.Y;
            if (dest.Length > 0 && !TryLocation(dest, out x, out y))
            {
                Fault(self, $"gtransfer names `{dest}`, which is nowhere");
                return;
            }
            // Membership is tested against each character near the mobile. Group members elsewhere
            // in the world are not moved.
            foreach (Character c in new List<Character>(Here(self)))
                if (Grouping.IsSameGroup(target, c))
                    Move(c, x, y);
        }

        /// <summary>
        /// Moves an item the mobile holds or can reach to the ground at a destination.
        /// </summary>
        static void ObjectTransfer(Character self, string argument)
        {
            Split(argument, out string which, out string rest);
            Split(rest, out string dest, out _);
            if (which.Length == 0)
            {
                Fault(self, "otransfer wants an item");
                return;
            }
            // The destination is required. An empty word fails TryLocation and is logged as
            // nowhere.
            if (!TryLocation(dest, out float x, out float y))
            {
                Fault(self, $"otransfer names `{dest}`, which is nowhere");
                return;
            }
            Item item = ItemHere(self, which);
            if (item == null)
                return;
            // The item is first taken out of its current place, whether body, pack or ground, so
            // it does not end up in two places once Put adds it at the destination.
            Lift(self, item);
            Ground.Put(item, x, y);
        }

        // ---------------------------------------------------------------- obeying

        static void Flee(Character self)
        {
            if (self.Fighting != null)
                return;
            // Fleeing needs the character's view. A mobile with no view does nothing.
            CharacterView who = CharacterRegistry.ViewFor(self);
            if (who == null)
                return;
            FleeAction.Perform(who, RandomFor(self));
        }

        /// <summary>
        /// Makes one named character near the mobile, or with "all" everyone near it who may be
        /// forced, run a command.
        /// </summary>
        static void Force(Character self, string argument)
        {
            Split(argument, out string who, out string command);
            if (who.Length == 0 || command.Length == 0)
            {
                Fault(self, "force wants a target and a command");
                return;
            }
            if (string.Equals(who, "all", StringComparison.OrdinalIgnoreCase))
            {
                // MobCommands.MayForce decides, case by case, who in the room "all" reaches. The
                // list is copied because a forced command may move characters.
                foreach (Character c in new List<Character>(Here(self)))
                    if (MobCommands.MayForce(self, c))
                        CommandDispatcher.Execute(c, "/" + command);
                return;
            }
            Character target = InRoom(self, who);
            if (target == null || target == self)
                return;
            CommandDispatcher.Execute(target, "/" + command);
        }

        /// <summary>
        /// Forces every member of the named character's group who stands near that character.
        /// </summary>
        static void GroupForce(Character self, string argument)
        {
            Split(argument, out string who, out string command);
            if (who.Length == 0 || command.Length == 0)
            {
                Fault(self, "gforce wants a target and a command");
                return;
            }
            Character leader = InRoom(self, who);
            if (leader == null || leader == self)
                return;
            // Characters are gathered around the leader rather than the mobile. The leader is in
            // the mobile's room here, so in practice both lists cover the same room.
            foreach (Character c in new List<Character>(Here(leader)))
                if (Grouping.IsSameGroup(leader, c))
                    CommandDispatcher.Execute(c, "/" + command);
        }

        /// <summary>
        /// Every idle mobile of a vnum, anywhere.
        /// </summary>
        static void VnumForce(Character self, string argument)
        {
            // Reads "vnum command". For example, "3011 say ready" makes every idle mobile of vnum
            // 3011 anywhere say ready.
            Split(argument, out string vnumText, out string command);
            if (vnumText.Length == 0 || command.Length == 0)
            {
                Fault(self, "vforce wants a vnum and a command");
                return;
            }
            if (!int.TryParse(vnumText, out int vnum))
            {
                Fault(self, $"vforce wants a mobile vnum, got `{vnumText}`");
                return;
            }
            // The registry is copied because the forced commands may change who is living. Mobiles
            // that are fighting, and the calling mobile itself, are skipped.
            foreach (Character c in new List<Character>(CharacterRegistry.Living))
                if (c != null && c.IsNpc && c.MobVnum == vnum && c != self && c.Fighting == null)
                    CommandDispatcher.Execute(c, "/" + command);
        }

        /// <summary>
        /// The spell is forced through the combat service, at a target in the
        /// room when one is named.
        /// </summary>
        static void Cast(Character self, string argument)
        {
            // SpellNameIn separates the spell name from whatever follows it and returns that
            // remainder as the target text.
            string spell = CommandDispatcher.SpellNameIn((argument ?? "").Trim(), out string target);
            if (spell.Length == 0)
            {
                Fault(self, "cast wants a spell");
                return;
            }
            if (!SkillLookup.IsSpell(spell))
            {
                Fault(self, $"cast names `{spell}`, which is not a spell");
                return;
            }
            // The target is looked up only among characters near the mobile. The raw target text
            // is still passed on even when no one matches, so the combat service can resolve it in
            // its own way.
            Character victim = target.Length > 0 ? InRoom(self, target) : null;
            CharacterView who = CharacterRegistry.ViewFor(self);
            // Both the caster's view and an active combat service are needed, or the cast is
            // logged and dropped.
            if (who == null || CombatService.Active == null)
            {
                Fault(self, "cast has no combat service to run through");
                return;
            }
            CombatService.Active.ForceSkill(who, spell, victim, target);
        }

        /// <summary>
        /// The named character, found anywhere in the world, becomes the
        /// program's remembered target.
        /// </summary>
        static void Remember(Character self, string argument)
        {
            // Only the first word is matched. A name that matches nobody sets the remembered
            // target to null, clearing any earlier one.
            Split(argument, out string match, out _);
            if (match.Length == 0)
            {
                Fault(self, "remember wants somebody");
                return;
            }
            self.MobProgTarget = WorldLocator.Find(match, CharacterRegistry.Living);
        }

        /// <summary>
        /// Sets the mobile's program delay to a number of pulses.
        /// </summary>
        static void Delay(Character self, string argument)
        {
            Split(argument, out string pulses, out _);
            // A non-number leaves the current delay as it was and logs the bad word.
            if (!int.TryParse(pulses, out int count))
            {
                Fault(self, $"delay wants a number of pulses, got `{pulses}`");
                return;
            }
            self.MobProgDelay = count;
        }

        /// <summary>
        /// Runs another program by vnum. For example, "call 1200 bob null null" runs program 1200
        /// with bob, if present, as its victim.
        /// </summary>
        static void Call(Character self, string argument)
        {
            Split(argument, out string vnumText, out string rest);
            if (!int.TryParse(vnumText, out int vnum))
            {
                Fault(self, $"call wants a program vnum, got `{vnumText}`");
                return;
            }
            // A null source means no program of that vnum was loaded. That is logged, and no
            // program is run.
            string source = MobProgLibrary.SourceOf(vnum);
            if (source == null)
            {
                Fault(self, $"call names program {vnum}, which no area defines");
                return;
            }
            // The words after the vnum: victim, then the objects.
            Split(rest, out string victimName, out string objects);
            // An empty word or the literal "null" gives no victim. Any other name must be near the
            // mobile, or the victim is null as well.
            Character victim = victimName.Length > 0 && !IsNull(victimName)
                ? InRoom(self, victimName)
                : null;

            // The objects are not carried in, so a program that names one is
            // told so instead of watching it do nothing.
            Split(objects, out string o1, out string o2);
            // A warning is logged if either object word names something other than "null". The
            // program still runs with only the victim.
            if (o1.Length > 0 && !IsNull(o1) || o2.Length > 0 && !IsNull(o2))
                Fault(self, "call's object arguments are not passed -- $p and $P are not answered");

            // The called program runs on the same mobile, with the chosen victim and its own vnum.
            MobProgService.RunProgram(self, source, victim, vnum);
        }

        /// <summary>
        /// Matches the placeholder word "null" in any case, for example "NULL" or "Null".
        /// </summary>
        static bool IsNull(string word)
        {
            return string.Equals(word, "null", StringComparison.OrdinalIgnoreCase);
        }

        // --------------------------------------------------------------- plumbing

        /// <summary>
        /// First space-separated word, and the rest of the line with both ends
        /// trimmed. Leading spaces are dropped first -- IndexOf(' ') is 0 on
        /// " lower lag" and first would come back empty.
        /// </summary>
        static void Split(string line, out string first, out string rest)
        {
            // A null line is treated as empty, so the out values are always non-null strings. For
            // example, "echoat bob hello there" gives "echoat" and "bob hello there".
            string text = (line ?? "").Trim();
            int space = text.IndexOf(' ');
            first = space < 0 ? text : text.Substring(0, space);
            rest = space < 0 ? "" : text.Substring(space + 1).Trim();
        }

        /// <summary>
        /// "Here" means whatever CommandDispatcher.Near returns for the character. Every
        /// room-scoped command in this class goes through it.
        /// </summary>
        static List<Character> Here(Character self)
        {
            return CommandDispatcher.Near(self);
        }

        static Character InRoom(Character self, string name)
        {
            // An empty name returns null straight away instead of asking the locator to match
            // nothing.
            return name.Length == 0 ? null : WorldLocator.Find(name, Here(self));
        }

        /// <summary>
        /// A destination is a room vnum, whose centre is used, or the name of a
        /// living character, whose position is used.
        /// </summary>
        static bool TryLocation(string word, out float x, out float y)
        {
            // Both coordinates are set to 0 first, so they are assigned on every return path,
            // including the failing ones.
            x = y = 0;
            if (word.Length == 0)
                return false;
            // A word that parses as an integer is always a room vnum. A character whose name is
            // all digits can never be chosen here.
            if (int.TryParse(word, out int vnum))
                return WorldRooms.TryCentreOf(vnum, out (float x, float y) at)
                    ? (x = at.x, y = at.y, true).Item3 : false;

            // Non-numeric words are matched against every living character in the world.
            Character target = WorldLocator.Find(word, CharacterRegistry.Living);
            if (target == null)
                return false;
            x = target.X;
            y = target.Y;
            return true;
        }

        /// <summary>
        /// What the mobile carries or wears first, then what lies within reach.
        /// </summary>
        static Item ItemHere(Character self, string name)
        {
            // Pack and worn items win over ground items, so a carried "sword" is chosen before one
            // lying nearby.
            Item carried = CommandDispatcher.InPackOrWorn(self, name);
            if (carried != null)
                return carried;

            // The first ground item within reach that matches the name is returned, in the order
            // WithinReach gives.
            foreach (GroundItem ground in Ground.WithinReach(self))
                if (Matches(ground.Item, name))
                    return ground.Item;
            return null;
        }

        static bool Matches(Item item, string word)
        {
            // A null item never matches, so callers need not check for null before asking
            // ItemVerbs.
            return item != null && ItemVerbs.Matches(item, word);
        }

        /// <summary>
        /// Takes an item out of wherever it is: off the body, out of the pack,
        /// or off the ground.
        /// </summary>
        static void Lift(Character self, Item item)
        {
            if (item == null)
                return;
            // A worn item is unequipped first, so it does not keep a wear slot after leaving the
            // character.
            if (item.IsWorn)
                item.WornAt = WearLocation.None;
            // If the pack held it, that is the only place it was. Otherwise it is assumed to be on
            // the ground and taken from there.
            if (self.Inventory.Remove(item))
                return;
            Ground.Take(item);
        }

        /// <summary>
        /// Takes an item off its holder, or off the ground, and drops it from
        /// the world. Nobody is notified.
        /// </summary>
        static void Discard(Character holder, Item item)
        {
            // Shares Lift's order: unequip, then pack, then ground. A null holder goes straight to
            // the ground.
            if (item == null)
                return;
            if (item.IsWorn)
                item.WornAt = WearLocation.None;
            if (holder != null && holder.Inventory.Remove(item))
                return;
            Ground.Take(item);
        }

        // ------------------------------------------------------------- moving through

        /// <summary>
        /// Removed from the world with no corpse, through the combat service.
        /// </summary>
        static void Extract(Character victim)
        {
            // Without a view or an active combat service, nothing is removed and no warning is
            // logged.
            CharacterView view = CharacterRegistry.ViewFor(victim);
            if (view != null && CombatService.Active != null)
                CombatService.Active.Purge(view);
        }

        /// <summary>CommandDispatcher.Relocate, once.</summary>
        static void MoveSilently(Character who, float x, float y)
        {
            // Moves with its last argument false. If the dispatcher refuses the relocation, or
            // there is no view, nothing happens and nothing is reported.
            CharacterView view = CharacterRegistry.ViewFor(who);
            if (view != null && CommandDispatcher.CanRelocate(view))
                CommandDispatcher.Relocate(view, x, y, false);
        }

        /// <summary>
        /// Ends the mover's fight, moves it, and pushes its projection so that
        /// listeners see it where it now stands.
        /// </summary>
        static void Move(Character who, float x, float y)
        {
            if (who == null)
                return;
            // Any fight is ended before moving, as Goto does.
            if (who.Fighting != null)  CombatState.StopFighting(who, who.Fighting);
            MoveSilently(who, x, y);
            // The projection is pushed after the move, so listeners see the new position.
            // MoveSilently alone does not push it.
            CharacterView view = CharacterRegistry.ViewFor(who);
            if (view != null)                  view.PushProjection();
        }

        // -------------------------------------------------------------- engaging

        /// <summary>
        /// Starts a fight through the combat service.
        /// </summary>
        static void Engage(Character self, Character victim)
        {
            // Both sides need a view and the combat service must be active. TryEngage may still
            // decline the fight.
            CharacterView who = CharacterRegistry.ViewFor(self);
            CharacterView target = CharacterRegistry.ViewFor(victim);
            if (who == null || target == null || CombatService.Active == null)
            {
                // Assist also reaches here, but its failure is logged under the kill wording.
                Fault(self, "kill has no combat service to run through");
                return;
            }
            CombatService.Active.TryEngage(who, target);
        }

        // ---------------------------------------------------------------- saying

        /// <summary>
        /// The line goes to Echoed when someone listens, otherwise it is sent
        /// to the recipient as a system message.
        /// </summary>
        static void Say(Character who, string text)
        {
            // Empty text is never sent, whichever path would carry it.
            if (who == null || text.Length == 0)
                return;
            // When a listener is attached to Echoed, it receives every line and the direct system
            // message is skipped.
            if (Echoed != null)
            {
                Echoed(who, text);
                return;
            }
            Messenger.Send(who, GameMessage.System(text));
        }

        static IRandomSource RandomFor(Character self)
        {
            return CombatService.Active != null
                ? CombatService.Active.Random
                : new SystemRandomSource();
        }

        static void Fault(Character self, string why)
        {
            // The warning carries the caller's mob vnum. For a player of divine trust, that is
            // whatever MobVnum holds on a player.
            Debug.LogWarning($"[SelroVan][mprog] mob command on mobile {self.MobVnum}: {why}");
        }
    }
}
