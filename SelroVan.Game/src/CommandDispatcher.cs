using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Rules;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Movement;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Reports;
using SelroVan.Rules.War;
using SelroVan.Rules.Flags;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// The one place gameplay commands are implemented.
    ///
    /// The proxy only forwards text; on the server it is handed to the parser in
    /// SelroVan.Rules and this class supplies every effect that parser cannot reach
    /// from pure code. Every command is routed through
    /// <see cref="Interpreter.Resolve"/> so its minimum position, standing, flags
    /// and the refusal messages are the ones the original game used, whether they
    /// were typed or issued as a macro.
    /// </summary>
    public static class CommandDispatcher
    {
        public const string NotImplemented = "That command is not implemented yet.";
        public const string MovementIsOnTheKeys = "Movement is on the keys -- W, A, S and D.";

        public const string CastWhat = "Cast what?";
        public const string NoSuchSpell = "You don't know any spells of that name.";
        public const string CastAtWhat = "Cast it on what?";
        public const string YouDoNotHaveThat = "You don't have that.";

        // Movement is driven from the keys on the proxy; a movement word that
        // reaches the server is answered with that, not reported as unimplemented.
        static readonly HashSet<string> HandledByTheClient =
            new HashSet<string>(StringComparer.Ordinal) { "north", "east", "south", "west" };

        static readonly Dictionary<string, Action<Character, string>> Handlers =
            new Dictionary<string, Action<Character, string>>(StringComparer.Ordinal)
            {
                { "stand",      (ch, arg) => Say(ch, PositionVerbs.Stand(ch)) },
                { "sit",        (ch, arg) => Say(ch, PositionVerbs.Sit(ch)) },
                { "rest",       (ch, arg) => Say(ch, PositionVerbs.Rest(ch)) },
                { "sleep",      (ch, arg) => Say(ch, PositionVerbs.Sleep(ch)) },
                { "wake",       (ch, arg) => Say(ch, PositionVerbs.Wake(ch, arg)) },

                { "gossip",     (ch, arg) => Channel(ch, "gossip", arg) },
                { "bellow",     (ch, arg) => Channel(ch, "bellow", arg) },
                { "snarl",      (ch, arg) => Channel(ch, "snarl", arg) },
                { "who",        (ch, arg) => Who(ch) },

                { "inventory",  (ch, arg) => Tell(ch, ItemListing.Inventory(ch)) },
                { "equipment",  (ch, arg) => Tell(ch, ItemListing.Equipment(ch)) },
                { "skills",    (ch, arg) => Tell(ch, SkillListing.Skills(ch, arg)) },
                { "spells",    (ch, arg) => Tell(ch, SkillListing.Spells(ch, arg)) },
                { "affects",   (ch, arg) => Tell(ch, AffectListing.List(ch)) },
                { "attribute", (ch, arg) => Tell(ch, AttributeListing.List(ch)) },
                { "train",     (ch, arg) => Tell(ch, TrainVerb.Train(ch, arg, Near(ch))) },
                { "score",     (ch, arg) => Tell(ch, ScoreListing.List(ch)) },
                { "warscore",  (ch, arg) => Tell(ch, WarReports.ListLedger()) },
                { "topplayers", (ch, arg) => Tell(ch, TopPlayerLines()) },
                { "warwipe",   (ch, arg) => WipeTheWar(ch, arg) },
                { "resetui",   (ch, arg) => PutTheWindowsBack(ch) },
                // Shopping: the listing and the verbs come from SelroVan.Rules intact,
                // against whoever is near and the hour of the world clock.
                { "list",      (ch, arg) => Tell(ch, ShopVerbs.List(ch, Near(ch), WorldClock.Hour)) },
                { "buy",       (ch, arg) => Tell(ch, ShopVerbs.Buy(ch, arg, Near(ch), WorldClock.Hour, RandomFor(ch), null)) },
                { "sell",      (ch, arg) => Tell(ch, ShopVerbs.Sell(ch, arg, Near(ch), WorldClock.Hour, RandomFor(ch), null)) },
                { "value",     (ch, arg) => Tell(ch, ShopVerbs.Value(ch, arg, Near(ch), WorldClock.Hour)) },
                { "repair",    (ch, arg) => Tell(ch, ShopVerbs.Repair(ch, arg, Near(ch), WorldClock.Hour, RandomFor(ch), null)) },

                { "deposit",  (ch, arg) => Tell(ch, BankVerbs.Deposit(ch, Banks.For(ch), arg)) },
                { "withdraw", (ch, arg) => Tell(ch, BankVerbs.Withdraw(ch, Banks.For(ch), arg)) },
                { "balance",  (ch, arg) => Tell(ch, BankVerbs.Balance(ch, Banks.For(ch))) },

                { "eat",      (ch, arg) => Consume(ch, ConsumeVerbs.Eat(ch, arg, ch.Inventory, RandomFor(ch))) },
                { "drink",    (ch, arg) => Drink(ch, arg) },

                // Bug, typo and idea: one body under three command words, so
                // they cannot drift.
                { "bug",      (ch, arg) => Report(ch, ReportKind.Bug, arg) },
                { "typo",     (ch, arg) => Report(ch, ReportKind.Typo, arg) },
                { "idea",     (ch, arg) => Report(ch, ReportKind.Idea, arg) },
                { "reports",  (ch, arg) => Tell(ch, ReportListing(ch, arg)) },

                // goto/transfer/teleport: the staff reports are computed in
                // SelroVan.Rules; moving and the lines to the room and to the
                // character who was moved are done here.
                { "goto",     (ch, arg) => Travel(ch, arg, false) },
                { "transfer", (ch, arg) => Travel(ch, arg, true) },
                { "teleport", (ch, arg) => Travel(ch, arg, true) },

                // Staff commands. The reports are computed in SelroVan.Rules; what has
                // to reach past them — who can see the invisible, the
                // connection, the hit that kills — lives here.
                { "deny",       (ch, arg) => Deny(ch, arg) },
                { "wizinvis",   (ch, arg) => Staff(ch, StaffVerbs.Invis(ch, arg)) },
                { "invis",      (ch, arg) => Staff(ch, StaffVerbs.Invis(ch, arg)) },
                { "holylight",  (ch, arg) => Staff(ch, StaffVerbs.HolyLight(ch)) },
                { "freeze",     (ch, arg) => Punish(ch, StaffVerbs.Freeze(ch, arg, Everyone())) },
                { "disconnect", (ch, arg) => Punish(ch, StaffVerbs.Disconnect(ch, arg, Everyone())) },
                { "slay",       (ch, arg) => Punish(ch, StaffVerbs.Slay(ch, arg, Near(ch))) },
                { "wizlock",    (ch, arg) => Lock(ch, ServerLocks.ToggleWizlock()) },
                { "newlock",    (ch, arg) => Lock(ch, ServerLocks.ToggleNewlock()) },
                { "ban",        (ch, arg) => Ban(ch, arg, false) },
                { "permban",    (ch, arg) => Ban(ch, arg, true) },
                { "allow",      (ch, arg) => Allow(ch, arg) },

                { "get",        (ch, arg) => Tell(ch, ItemVerbs.Get(ch, arg)) },
                { "take",       (ch, arg) => Tell(ch, ItemVerbs.Get(ch, arg)) },
                { "drop",       (ch, arg) => Tell(ch, ItemVerbs.Drop(ch, arg)) },
                { "look",       (ch, arg) => Tell(ch, LookOrNothing(ch, arg)) },
                { "put",        (ch, arg) => Tell(ch, ItemVerbs.Put(ch, arg)) },
                { "open",       (ch, arg) => Tell(ch, ItemVerbs.Open(ch, arg)) },
                { "close",      (ch, arg) => Tell(ch, ItemVerbs.Close(ch, arg)) },
                { "lock",       (ch, arg) => Tell(ch, ItemVerbs.Lock(ch, arg)) },
                { "unlock",     (ch, arg) => Tell(ch, ItemVerbs.Unlock(ch, arg)) },
                { "wear",       (ch, arg) => Tell(ch, ItemVerbs.Wear(ch, arg)) },
                { "wield",      (ch, arg) => Tell(ch, ItemVerbs.Wear(ch, arg)) },
                { "hold",       (ch, arg) => Tell(ch, ItemVerbs.Wear(ch, arg)) },
                { "remove",     (ch, arg) => Tell(ch, ItemVerbs.Remove(ch, arg)) },

                { "load",       (ch, arg) => Tell(ch, LoadVerb.Load(ch, arg, RandomFor(ch))) },

                { "advance",    (ch, arg) => Advance(ch, arg) },
                { "set",        (ch, arg) => SetField(ch, arg) },
                { "strategy",   (ch, arg) => ChooseStrategy(ch, arg) },
                { "trust",      (ch, arg) => GrantTrust(ch, arg) },

                { "cast",       (ch, arg) => Cast(ch, arg) },

                { "skillrange", (ch, arg) => Tell(ch, SkillRangeVerb.SkillRangeCommand(ch, arg)) },

                { "time",       (ch, arg) => Tell(ch, TimeVerb.Time()) },

                { "quit",       (ch, arg) => Quit(ch) },

                { "group",      Group },

                // A mobile program's own commands (and staff of trust 75 and up).
                { "mob",        (ch, arg) => MobCommandService.Run(ch, arg) },
            };

        public static bool IsHandledByTheClient(string commandName)
        {
            return commandName != null && HandledByTheClient.Contains(commandName);
        }

        public static void Execute(Character actor, string input)
        {
            if (actor == null) return;

            // classified and resolved by the rules layer, so a typed command
            // and a queued one are read alike.
            PlayerInput player = CommandInput.Classify(input);
            if (player.Kind == InputKind.Empty) return;

            // Plain channel text bypasses the interpreter entirely; the channel comes from the
            // speaker's kingdom, not from a command word.
            if (player.Kind == InputKind.Chat)
            {
                Channel(actor, ChannelVerbs.VerbFor(actor.Kingdom), player.Text);
                return;
            }

            CommandResolution found = Interpreter.Resolve(actor, player.Text);
            // Text that names no command is dropped without a reply.
            if (found.Outcome == CommandOutcome.NotFound) return;

            if (!found.ShouldRun)
            {
                // refused with the rules layer's own words.
                Tell(actor, found.Refusal);
                return;
            }

            // Checked after the refusal so a movement word the actor may not use is answered with
            // the rules layer's refusal, and before the handler lookup so it never reads as
            // unimplemented.
            if (HandledByTheClient.Contains(found.Command.Name))
            {
                Tell(actor, MovementIsOnTheKeys);
                return;
            }

            // A command the rules layer knows but this table lacks gets NotImplemented, not
            // silence.
            if (!Handlers.TryGetValue(found.Command.Name, out var handler))
            {
                Tell(actor, NotImplemented);
                return;
            }

            handler(actor, found.Argument);
        }

        public static bool IsImplemented(string commandName)
        {
            return commandName != null && Handlers.ContainsKey(commandName);
        }

        public static IEnumerable<string> Implemented => Handlers.Keys;

        static readonly IRandomSource DefaultRandom = new SystemRandomSource();

        public const int TopPlayerLimit = 25;

        // The hooks the server attaches its store and connections through.
        public static Action<Mirror.NetworkConnectionToClient> LeaveWorld;
        public static Func<int, List<TopPlayerEntry>> TopPlayers;
        public static Action<WarWipeTarget> WipeWar;
        public static Action<BanEntry> SetBan;
        public static Action<BanSubject, string> LiftBan;
        public static Action<Character> ResetWindows;
        public static Func<PlayerReport, long> FileReport;
        public static Func<IReadOnlyList<PlayerReport>> ReadReports;
        public static string BuildStamp = "";

        /// <summary>
        /// What dice a command uses — the combat service's source when there is
        /// one, so a run is reproducible, and a shared one otherwise.
        /// </summary>
        static IRandomSource RandomFor(Character actor)
        {
            // Both the service and its source must be present; otherwise every command shares one
            // default source.
            return CombatService.Active != null && CombatService.Active.Random != null
                ? CombatService.Active.Random
                : DefaultRandom;
        }

        /// <summary>
        /// A walkable spot beside a character, so nothing is put down inside
        /// them. Falls back to where they are when the terrain has nowhere to
        /// put it.
        /// </summary>
        public static Vector2 PlaceBeside(Character loader)
        {
            Vector2 standing = new Vector2(loader.X, loader.Y);
            if (WorldGrid.Active == null) return standing;

            for (int tried = 0; tried < 8; tried++)
            {
                // Eight bearings 45 degrees apart, each 1.5 units out; the first walkable one
                // wins, starting east and going counterclockwise.
                float bearing = tried * (Mathf.PI / 4f);
                Vector2 candidate = new Vector2(
                    loader.X + Mathf.Cos(bearing) * 1.5f,
                    loader.Y + Mathf.Sin(bearing) * 1.5f);

                if (WorldGrid.Active.Grid.IsWalkable(candidate.x, candidate.y)) return candidate;
            }

            return standing;
        }

        static void Say(Character actor, PositionResult result)
        {
            Tell(actor, result.Actor);

            // The posture is pushed out, so the body's own pose bar follows it at once.
            var view = CharacterRegistry.ViewFor(actor);
            if (view != null) view.PushProjection();
        }

        /// <summary>
        /// Speaks on the channel a command names, as the rules layer words it
        /// for this speaker.
        /// </summary>
        static void Channel(Character speaker, string commandName, string argument)
        {
            Kingdom channel = ChannelVerbs.ChannelFor(commandName);
            if (channel == Kingdom.None)
            {
                Tell(speaker, "You have no channel to speak on.");
                return;
            }

            ChannelResult spoken = ChannelVerbs.Speak(speaker, channel, argument, RandomFor(speaker));
            if (!spoken.ShouldSpeak)
            {
                Tell(speaker, spoken.Actor);
                return;
            }

            Messenger.SayOnKingdomChannel(speaker, spoken.Channel, spoken.Text);
            // Mobiles within hearing try their speech programs against the words.
            MobSpeech.Heard(speaker, spoken.Text);
        }

        static void Group(Character character, string argument)
        {
            // a name begins an invitation, and there is nothing yet to answer
            // one with; the line is refused here rather than sending a knock
            // nobody is listening for.
            if (!string.IsNullOrWhiteSpace(argument))
            {
                // Any argument is refused, so only the bare command lists the group.
                Tell(character, "Inviting is not implemented yet -- there would be " +
                                "no way to answer.");
                return;
            }

            // listing
            var members = Grouping.MembersWith(character);
            // A character with no group is listed as leading a group of their own.
            Character leader = character.Group != null ? character.Group.Leader : character;
            Tell(character, Identity.Describe(character, leader).Text + "'s group:");
            foreach (var member in members) Tell(character, GroupLine(character, member));
        }

        /// <summary>
        /// A group listing line: "[26 War]" with the level right-justified to two
        /// columns, then the name padded to sixteen and the hit points, mana and
        /// moves.
        /// </summary>
        static string GroupLine(Character viewer, Character member)
        {
            var line = new StringBuilder();
            // For example level 7 renders as "[ 7 War] " followed by the name padded to sixteen; a
            // level of three digits or more widens the column.
            line.Append('[')
                .Append(member.Level.ToString().PadLeft(2))
                .Append(' ')
                .Append(member.IsNpc ? "Mob" : member.ClassName)
                .Append("] ")
                .Append(Identity.Describe(viewer, member).Text.PadRight(16))
                .Append(' ')
                .Append(member.Health).Append('/').Append(member.MaxHealth).Append(" hp")
                .Append(' ')
                .Append(member.Mana).Append('/').Append(member.MaxMana).Append(" mana")
                .Append(' ')
                .Append(member.Stamina).Append('/').Append(member.MaxStamina).Append(" mv");
            return line.ToString();
        }

        /// <summary>
        /// quit — refused while fighting, just after engaging another player, or
        /// while still incapacitated.
        /// </summary>
        static void Quit(Character actor)
        {
            if (actor == null || actor.IsNpc) return;

            if (actor.Position == Position.Fighting)
            {
                Tell(actor, "No way! You are fighting.");
                return;
            }

            // a player who has just engaged another player is refused until the
            // flag runs out.
            if (actor.IsAffectedBy(AffFlags.NoQuit))
            {
                Tell(actor, "You have recently engaged in combat with players.\nYou cannot quit yet.");
                return;
            }

            // Relies on Position ordering, with everything below Stunned meaning worse off.
            if (actor.Position < Position.Stunned)
            {
                // a character still incapacitated cannot pack up and go.
                Tell(actor, "You're not DEAD yet.");
                return;
            }

            Tell(actor, "Thanks for playing Act of War, Cya again soon!!.");
            Debug.Log("[SelroVan] " + actor.Name + " has quit.");

            var view = CharacterRegistry.ViewFor(actor);
            // No body or connection means the goodbye was said but nobody is disconnected.
            if (view == null || view.connectionToClient == null) return;

            // The server's own leave-world path when it is wired, after the
            // goodbye line above; otherwise a plain disconnect.
            if (LeaveWorld != null)
            {
                LeaveWorld(view.connectionToClient);
                return;
            }

            view.connectionToClient.Disconnect();
        }

        /// <summary>
        /// The player leaderboard: up to <see cref="TopPlayerLimit"/> ranks, taken
        /// from whichever store is attached and formatted in SelroVan.Rules.War.
        /// </summary>
        static List<string> TopPlayerLines()
        {
            // unwired, say that rather than printing nobody.
            if (TopPlayers == null)
            {
                return new List<string>(new[] { "The leaderboard is unavailable." });
            }

            return SelroVan.Rules.War.WarReports.ListTopPlayers(TopPlayers(TopPlayerLimit));
        }

        /// <summary>
        /// A change to the war reads the store the server owns, so the command
        /// names the subject and hands it across rather than reaching into the
        /// store from inside SelroVan.Rules.
        /// </summary>
        static void WipeTheWar(Character actor, string argument)
        {
            var target = SelroVan.Rules.War.WarWipeVerb.Parse(argument);

            // Naming nothing is answered before the store is asked.
            if (target == SelroVan.Rules.War.WarWipeTarget.None)
            {
                Tell(actor, SelroVan.Rules.War.WarWipeVerb.Describe(target));
                return;
            }

            if (WipeWar == null)
            {
                Tell(actor, "The war cannot be wiped -- no store is attached.");
                return;
            }

            WipeWar(target);
            Tell(actor, SelroVan.Rules.War.WarWipeVerb.Describe(target));
        }

        /// <summary>
        /// Puts the interface back the way it started, through whichever store
        /// is attached.
        /// </summary>
        static void PutTheWindowsBack(Character actor)
        {
            if (ResetWindows == null)
            {
                Tell(actor, "The interface cannot be reset -- no store is attached.");
                return;
            }

            ResetWindows(actor);
            Tell(actor, "Your windows are back where they started.");
        }

        /// <summary>
        /// goto/transfer/teleport. The rules layer decides who moves where; the
        /// move itself is done on whichever walking component the body carries.
        /// </summary>
        static void Travel(Character actor, string argument, bool transferring)
        {
            var candidates = Everyone();
            var result = transferring
                ? TravelVerb.Transfer(actor, argument, candidates)
                : TravelVerb.Goto(actor, argument, candidates);

            if (result.Outcome != TravelOutcome.Move)
            {
                // a refusal is said only to the person who asked.
                Tell(actor, result.Said);
                return;
            }

            var moved = CharacterRegistry.ViewFor(result.Mover);
            var destination = CharacterRegistry.ViewFor(result.Destination);

            // The rules layer has already approved the move, but a mover or destination with no
            // registered body, or a body without a walking component, cannot be placed, so the
            // move is refused here.
            if (moved == null || destination == null || !CanRelocate(moved))
            {
                Tell(actor, string.Format("{0} cannot be moved from here.", result.Mover.Name));
                return;
            }

            // a moved character stops fighting first.
            if (result.Mover.Fighting != null)
            {
                // Fighting stops before the body leaves, so no fight spans two places.
                SelroVan.Rules.Combat.CombatState.StopFighting(result.Mover, result.Mover.Fighting);
            }

            // The departing line is said in the old room, the arriving one in the
            // new, and neither to the person being moved. Said on both sides of
            // the move, to whoever is near.
            string leaving = transferring
                ? "{0} disappears in a mushroom cloud."
                : "{0} leaves in a swirling mist.";
            string arriving = transferring
                ? "{0} arrives from a puff of smoke."
                : "{0} appears in a swirling mist.";

            // The leaving line is sent before Relocate and the arriving one after it, because Near
            // reads the mover's current position; swapping them would tell the new room both
            // lines.
            Announce(Near(result.Mover), result.Mover, string.Format(leaving, result.Mover.Name));

            // beside the destination's body.
            Vector3 to = destination.transform.position;
            // One unit to the side of the destination's body so the two are not stacked on the
            // same spot; Relocate finds the clear spot nearest to it.
            Relocate(moved, to.x + 1f, to.y, foundTile: false);
            Announce(Near(result.Mover), result.Mover, string.Format(arriving, result.Mover.Name));

            // Only transfer and teleport tell the one moved who did it; goto moves the actor, who
            // gets result.Said below instead.
            if (transferring) Tell(result.Mover, string.Format("{0} has transferred you.", actor.Name));

            Tell(actor, result.Said);
        }

        /// <summary>
        /// Whether the body carries a walking component that can be moved.
        /// </summary>
        public static bool CanRelocate(CharacterView view)
        {
            return view != null
                && (view.GetComponent<CharacterMovement>() != null
                    || view.GetComponent<NpcBehaviour>() != null);
        }

        /// <summary>
        /// Moves whichever walking component the body carries. A spot that was not
        /// found on the walk grid (<paramref name="foundTile"/> false) is first moved to
        /// the nearest place the body fits, when there is a grid.
        /// </summary>
        public static void Relocate(CharacterView view, float x, float y, bool foundTile = true)
        {
            if (!foundTile && WorldGrid.Active != null && view.Character != null)
                Placement.TryClearNear(WorldGrid.Active.Grid, x, y, out x, out y,
                    Footprint.RadiusOf(view.Character));

            var movement = view.GetComponent<CharacterMovement>();
            if (movement != null)
            {
                movement.Teleport(x, y);
                return;
            }

            var npc = view.GetComponent<NpcBehaviour>();
            if (npc != null)
            {
                npc.Teleport(x, y);
            }
        }

        /// <summary>
        /// Tells the characters near one a line, skipping the one the line is
        /// about.
        /// </summary>
        public static void Announce(List<Character> here, Character about, string text)
        {
            foreach (Character character in here)
            {
                if (character != null && character != about) Tell(character, text);
            }
        }

        /// <summary>
        /// The staff commands that change nothing in the world — invisibility,
        /// holylight — and so need no body handed in: the observers are rebuilt
        /// here because the reveal is Mirror's word and not the rules layer's.
        /// </summary>
        static void Staff(Character actor, StaffResult result)
        {
            // Observers are rebuilt only when the change was reported, so a refusal republishes
            // nothing.
            if (result.Outcome == StaffOutcome.Done) Reveal(actor);
            Tell(actor, result.Said);
        }

        /// <summary>
        /// The commands that alter the target: deny, freeze, disconnect, slay. The
        /// report is computed in SelroVan.Rules and said to the one who is acting;
        /// everything that reaches a body or a connection is done here.
        /// </summary>
        static void Punish(Character actor, StaffResult result)
        {
            if (result.Outcome == StaffOutcome.Refused)
            {
                Tell(actor, result.Said);
                return;
            }

            // Told before Eject so the target's connection is still there to hear the line.
            if (!string.IsNullOrEmpty(result.ToldTarget)) Tell(result.Target, result.ToldTarget);

            switch (result.Outcome)
            {
                case StaffOutcome.Eject:     Eject(result.Target);       break;
                // Any other non-refused outcome only sends the report lines; nothing reaches the
                // body.
                case StaffOutcome.Kill:      Kill(actor, result.Target); break;
            }

            Tell(actor, result.Said);
        }

        /// <summary>
        /// Takes a character out of any fight and off the wire, on the server's
        /// own leave-world path.
        /// </summary>
        static void Eject(Character who)
        {
            if (who == null) return;

            if (who.Fighting != null) SelroVan.Rules.Combat.CombatState.StopFighting(who, who.Fighting);

            var view = CharacterRegistry.ViewFor(who);
            // Without the leave-world hook the target is taken out of the fight but stays
            // connected; unlike quit there is no plain disconnect fallback.
            if (view != null && view.connectionToClient != null && LeaveWorld != null)
            {
                LeaveWorld(view.connectionToClient);
            }
        }

        /// <summary>
        /// slay: the room around the victim is told, then the combat service
        /// finishes the target.
        /// </summary>
        static void Kill(Character actor, Character victim)
        {
            var attacker = CharacterRegistry.ViewFor(actor);
            var target = CharacterRegistry.ViewFor(victim);
            // Without both bodies nothing is announced and no blow lands, yet Punish still reports
            // success to the actor.
            if (attacker == null || target == null) return;

            foreach (SelroVan.Rules.Character room in Near(victim))
            {
                // The slayer and the victim are left out of the room line; the slayer hears
                // result.Said from Punish.
                if (room != null && room != actor && room != victim)
                {
                    Tell(room, string.Format("{0} slays {1} in cold blood!", actor.Name, victim.Name));
                }
            }

            if (CombatService.Active != null) CombatService.Active.Slay(attacker, target);
        }

        /// <summary>
        /// wizlock and newlock: flip the flag in SelroVan.Rules and answer with the
        /// matching line.
        /// </summary>
        static void Lock(Character actor, string said)
        {
            Tell(actor, said);
        }

        /// <summary>
        /// Republishes one character's observers so the invisibility keeps its word
        /// after it is switched: Mirror decides who can see a body from a rebuild of
        /// that body's visibility, not from the character's sheet.
        /// </summary>
        static void Reveal(Character who)
        {
            var view = CharacterRegistry.ViewFor(who);
            if (view == null || view.netIdentity == null) return;

            // A normal rebuild, not the initial one: that keeps every connection that
            // can still see the body subscribed, and drops the ones that cannot.
            Mirror.NetworkServer.RebuildObservers(view.netIdentity, false);
        }

        /// <summary>
        /// deny, through the same path as the other punishments.
        /// </summary>
        static void Deny(Character actor, string argument)
        {
            Punish(actor, StaffVerbs.Deny(actor, argument, Everyone()));
        }

        /// <summary>
        /// ban and permban, which differ only in whether the rule is permanent.
        /// </summary>
        static void Ban(Character actor, string argument, bool permanent)
        {
            var result = BanVerb.Parse(actor, argument, permanent, System.DateTime.UtcNow);

            if (result.Outcome == BanOutcome.Set)
            {
                // Without a store the ban could not survive a reboot, so it is
                // refused.
                if (SetBan == null)
                {
                    Tell(actor, "Bans cannot be set -- no store is attached.");
                    return;
                }

                SetBan(result.Entry);
            }

            Tell(actor, result.Said);
        }

        static void Allow(Character actor, string argument)
        {
            var result = BanVerb.Lift(actor, argument, System.DateTime.UtcNow);

            if (result.Outcome == BanOutcome.Lifted)
            {
                // Lifting is refused the same way when there is no store, so the lists the store
                // holds and the lines said stay in step.
                if (LiftBan == null)
                {
                    Tell(actor, "Bans cannot be lifted -- no store is attached.");
                    return;
                }

                LiftBan(result.Kind, result.Subject);
            }

            Tell(actor, result.Said);
        }

        /// <summary>
        /// Speaks what eating or drinking said, to the one doing it and then the
        /// characters near them.
        /// </summary>
        static void Consume(Character actor, ConsumeResult result)
        {
            Tell(actor, result.Said);

            if (!string.IsNullOrEmpty(result.Room))
            {
                foreach (var nearby in Near(actor))
                {
                    if (nearby != null && nearby != actor) Tell(nearby, result.Room);
                }
            }

            // only what the verb says was used up leaves the inventory.
            if (result.Consumed && result.Item != null) actor.Inventory.Remove(result.Item);
        }

        /// <summary>
        /// drink, from what is carried or what lies within reach.
        /// </summary>
        static void Drink(Character actor, string argument)
        {
            var atFeet = new List<Item>();
            // Drinking may draw from ground items within reach as well as the inventory; eating
            // only uses the inventory.
            foreach (GroundItem found in Ground.WithinReach(actor)) atFeet.Add(found.Item);

            Consume(actor, ConsumeVerbs.Drink(actor, argument, actor.Inventory, atFeet, RandomFor(actor)));
        }

        /// <summary>
        /// bug, typo and idea. The rules layer builds the record; the server
        /// passes its build stamp in and keeps it through the attached store.
        /// </summary>
        static void Report(Character actor, ReportKind kind, string argument)
        {
            var result = ReportVerbs.File(actor, kind, argument, System.DateTime.UtcNow.ToString("o"), BuildStamp);

            if (!result.Filed)
            {
                Tell(actor, result.Said);
                return;
            }

            if (FileReport == null)
            {
                Tell(actor, "Reports are not being recorded on this server.");
                return;
            }

            long assigned = FileReport(result.Report);
            // A store that returns zero or a negative number gives no report number, and the line
            // is said without "(#n)".
            Tell(actor, assigned > 0 ? string.Format("{0}  (#{1})", result.Said, assigned) : result.Said);
        }

        /// <summary>
        /// reports — the last twenty filed this run, optionally of one kind; an
        /// unwired server answers with what it lacks.
        /// </summary>
        static List<string> ReportListing(Character actor, string argument)
        {
            var lines = new List<string>();

            if (ReadReports == null)
            {
                lines.Add("Reports are not being recorded on this server.");
                return lines;
            }

            var all = ReadReports();
            // A null kind means no filter was named and every kind is listed.
            ReportKind? wanted = ReportVerbs.KindOf(argument);

            var held = new List<PlayerReport>();
            if (all != null)
            {
                foreach (PlayerReport report in all)
                {
                    // Null entries from the store are skipped; a null list counts as empty.
                    if (report == null) continue;
                    if (wanted == null || report.Kind == wanted.Value) held.Add(report);
                }
            }

            if (held.Count == 0)
            {
                lines.Add("Nothing has been reported this run.");
                return lines;
            }

            lines.Add("  ID  Kind Who             Where  What");
            // Only the newest twenty are listed; with 27 held, shown is 7, the header notes seven
            // older ones, and entries 7 through 26 are printed in stored order.
            int shown = held.Count > 20 ? held.Count - 20 : 0;
            if (shown > 0) lines.Add(string.Format("  ... {0} older, all of them in the shutdown report.", shown));
            for (int index = shown; index < held.Count; index++) lines.Add(ReportVerbs.Line(held[index]));

            return lines;
        }

        // The proximity test the commands that speak to a room use.
        public const float NearRange = 6f;

        /// <summary>
        /// The characters in the same place as a given one — the people who could
        /// hear them. Server-only, because "in the same place" is a fact about the
        /// bodies on the map and this is where that map is consulted.
        /// </summary>
        public static List<Character> Near(Character who)
        {
            var heard = new List<Character>();
            // Null or unregistered characters hear nobody, so the announcing commands say nothing
            // to a room.
            if (who == null) return heard;

            var view = CharacterRegistry.ViewFor(who);
            if (view == null) return heard;

            // Only the bodies within range are heard.
            foreach (var other in CharacterRegistry.All)
            {
                if (other == null || other.Character == null) continue;

                // Range is measured between the transforms in 3D; the speaker is within zero of
                // itself and is included, which is why callers skip them.
                if (Vector3.Distance(other.transform.position, view.transform.position)
                    > NearRange) continue;

                heard.Add(other.Character);
            }

            return heard;
        }

        /// <summary>
        /// Every character the registry currently carries — what the staff
        /// commands search within.
        /// </summary>
        static IEnumerable<Character> Everyone()
        {
            foreach (var view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null) continue;
                yield return view.Character;
            }
        }

        static void Who(Character viewer)
        {
            var on = new List<Character>();
            foreach (var view in CharacterRegistry.All)
            {
                if (view != null && view.Character != null) on.Add(view.Character);
            }

            var listing = WhoList.Build(viewer, on);

            // staff see each entry's kingdom.
            bool staff = WhoList.IsStaff(viewer);

            foreach (var entry in listing.Entries) Tell(viewer, Line(entry, staff));

            Tell(viewer, "Players found in your kingdom: " + listing.Allies);
            Tell(viewer, "Total enemy players playing: " + listing.Enemies);
            Tell(viewer, "TOTAL players playing right now: " + listing.TotalOnline);
            // The peak is kept in a static field, so it lasts for the process and is only raised
            // when someone runs who.
            if (listing.TotalOnline > maxOn) maxOn = listing.TotalOnline;
            Tell(viewer, "Max players on since last reboot: " + maxOn);
        }

        static int maxOn;

        /// <summary>
        /// An entry as the rules-layer WhoList built it. The title sits after the
        /// name.
        /// </summary>
        static string Line(WhoEntry entry, bool showKingdom)
        {
            var line = new StringBuilder();
            if (showKingdom) line.Append('[').Append(entry.Kingdom.ToString().PadRight(13)).Append(']');
            line.Append('[')
                .Append((entry.RaceLabel ?? "").PadRight(3))
                .Append(' ')
                .Append((entry.ClassLabel ?? "").PadRight(3))
                .Append("] ")
                .Append(entry.Name);

            if (!string.IsNullOrEmpty(entry.Title)) line.Append(' ').Append(entry.Title);

            return line.ToString();
        }

        /// <summary>
        /// look alone, "look in", and the not-implemented answer for any other
        /// word.
        /// </summary>
        static IEnumerable<string> LookOrNothing(Character actor, string argument)
        {
            string[] words = string.IsNullOrWhiteSpace(argument)
                ? new string[0]
                : argument.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (words.Length == 0)
            {
                return LookVerb.Look(actor, Everyone(), WhoList.IsStaff(actor));
            }

            // "in" is matched case-insensitively and the remaining words become the container
            // name; "look in" alone passes an empty name.
            if (string.Equals(words[0], "in", StringComparison.OrdinalIgnoreCase))
            {
                return SelroVan.Rules.Items.ItemVerbs.LookIn(actor, String.Join(" ", words, 1, words.Length - 1));
            }

            return new [] { NotImplemented };
        }

        /// <summary>
        /// cast &lt;spell&gt; [&lt;target&gt;] through CombatService.UseSkill — the
        /// one path every spell shares.
        /// </summary>
        static void Cast(Character actor, string argument)
        {
            string line = (argument ?? "").Trim();
            if (line.Length == 0)
            {
                Tell(actor, CastWhat);
                return;
            }

            // The quoted part, or the longest known name at the start of the
            // line, is the spell; what is left is the target.
            string name = SpellNameIn(line, out string rest);

            if (!SkillLookup.IsSpell(name))
            {
                Tell(actor, NoSuchSpell);
                return;
            }

            var view = CharacterRegistry.ViewFor(actor);
            if (view == null || CombatService.Active == null)
            {
                Tell(actor, NotImplemented);
                return;
            }

            // a spell that needs an item is cast on one the caster carries.
            Item component = null;
            if (SkillUse.NeedsItem(name))
            {
                // Item spells need a named target; the search below only covers unworn carried
                // items.
                if (rest.Length == 0)
                {
                    Tell(actor, CastAtWhat);
                    return;
                }

                component = InPack(actor, rest);
                if (component == null)
                {
                    Tell(actor, YouDoNotHaveThat);
                    return;
                }
            }

            CombatService.Active.UseSkill(view, name, component, rest);
        }

        /// <summary>
        /// The spell and what it is done on. Quoted, the quotation is the name and
        /// the rest is the target. Unquoted, the longest run of leading words that
        /// names a skill or a spell is the name; a line naming none is given back
        /// whole, its quotes trimmed.
        /// </summary>
        public static string SpellNameIn(string line, out string rest)
        {
            rest = "";

            // A quote with no closing partner falls through to the word search, so "'fireball" is
            // matched as unquoted and its quote is only trimmed at the very end.
            if (line.Length > 0 && (line[0] == '\'' || line[0] == '"'))
            {
                char quote = line[0];
                int close = line.IndexOf(quote, 1);
                if (close > 0)
                {
                    rest = line.Substring(close + 1).Trim();
                    return line.Substring(1, close - 1).Trim();
                }
            }

            // longest-first
            string[] words = line.Split(' ');
            for (int cut = words.Length; cut > 0; cut--)
            {
                string name = string.Join(" ", words, 0, cut).Trim();
                if (name.Length == 0) continue;
                if (!(SkillEffects.Has(name) || SkillLookup.IsSpell(name))) continue;

                rest = string.Join(" ", words, cut, words.Length - cut).Trim();
                return name;
            }

            // Nothing matched: the whole line comes back as the name with rest left empty, and the
            // caller then refuses it with NoSuchSpell.
            return line.Trim(new[] { '\'', '"' }).Trim();
        }

        /// <summary>
        /// A named thing the caster is carrying, by the same matching rule every
        /// other item command uses. Worn gear is not in reach of a cast.
        /// </summary>
        static Item InPack(Character who, string word)
        {
            foreach (Item held in who.Inventory)
            {
                // The first match in inventory order wins, so two items sharing a word resolve to
                // the earlier one.
                if (held != null && !held.IsWorn && ItemVerbs.Matches(held, word)) return held;
            }

            return null;
        }

        /// <summary>
        /// A named thing the character carries, or failing that wears: the pack is
        /// searched first, by the same matching rule.
        /// </summary>
        public static Item InPackOrWorn(Character who, string word)
        {
            Item carried = InPack(who, word);
            if (carried != null) return carried;

            foreach (Item held in who.Inventory)
            {
                if (held != null && held.IsWorn && ItemVerbs.Matches(held, word)) return held;
            }

            return null;
        }

        /// <summary>
        /// `trust`, the staff command. The rule and messages are in
        /// <see cref="SelroVan.Rules.Admin.TrustVerb"/>; this only hands it everyone.
        /// </summary>
        static void GrantTrust(Character actor, string argument)
        {
            Tell(actor, SelroVan.Rules.Admin.TrustVerb.Trust(actor, argument, Everyone()));
        }

        /// <summary>
        /// strategy — chosen through the rules layer, then pushed back out so the
        /// character's own view shows it.
        /// </summary>
        static void ChooseStrategy(Character actor, string argument)
        {
            Tell(actor, SelroVan.Rules.Commands.StrategyVerb.Choose(actor, argument));

            var view = CharacterRegistry.ViewFor(actor);
            // Pushed even when the choice was refused; that only resends the current state.
            if (view != null) view.PushProjection();
        }

        /// <summary>
        /// advance: the rules layer answers the one who asked and names whoever
        /// else is told; each of those gets their line, their view republished and
        /// their toolbar re-sent.
        /// </summary>
        static void Advance(Character actor, string argument)
        {
            var messages = new List<SelroVan.Rules.Commands.AdvanceVerb.Told>();
            Tell(actor, SelroVan.Rules.Commands.AdvanceVerb.Advance(actor, argument, Everyone(), RandomFor(actor), messages));

            foreach (var told in messages)
            {
                Tell(told.Who, told.Line);

                var view = CharacterRegistry.ViewFor(told.Who);
                if (view == null) continue;

                view.PushProjection();

                // Only bodies with combat input get a toolbar; others just have their view
                // republished.
                var input = view.GetComponent<PlayerCombatInput>();
                if (input != null) input.SendToolbar();
            }
        }

        static void SetField(Character actor, string argument)
        {
            var messages = new List<SelroVan.Rules.Admin.SetVerb.Told>();
            Tell(actor, SelroVan.Rules.Admin.SetVerb.Set(actor, argument, Everyone(), messages));

            foreach (var told in messages) Tell(told.Who, told.Line);

            // Runs even when the set was refused, so a named body may be republished with no
            // change; that only resends its current state.
            RefreshTarget(argument);
        }

        /// <summary>
        /// Republishes whichever body the command named, so the character's own
        /// status window and the room's line both show the edit without waiting
        /// for them to move. Read the same way the verb read its target.
        /// </summary>
        static void RefreshTarget(string argument)
        {
            // This re-reads the argument as "<field> <target> ...": the second word is the target.
            // With a single word there is no target, so nothing is republished.
            string line = (argument ?? "").Trim();
            int split = line.IndexOf(' ');
            if (split < 0) return;

            line = line.Substring(split + 1).TrimStart();
            split = line.IndexOf(' ');
            if (split >= 0) line = line.Substring(0, split);
            if (line.Length == 0) return;

            var target = SelroVan.Rules.Admin.WorldLocator.Find(line, Everyone());
            if (target == null) return;

            var view = CharacterRegistry.ViewFor(target);
            if (view != null) view.PushProjection();
        }

        static void Tell(Character actor, string text)
        {
            // Null or empty lines are dropped, so callers may pass through an empty result without
            // a check.
            if (string.IsNullOrEmpty(text)) return;

            Messenger.Send(actor, GameMessage.System(text));
        }

        static void Tell(Character actor, IEnumerable<string> lines)
        {
            // A null list sends nothing; null lines inside it are dropped by the single-line Tell.
            if (lines == null) return;

            foreach (string line in lines) Tell(actor, line);
        }
    }
}
