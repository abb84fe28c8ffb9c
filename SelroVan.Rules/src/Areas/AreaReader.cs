using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// Reads an ROM 2.4 area file into an <see cref="AreaFile"/>. The sections read are
    /// <c>#AREA</c>, <c>#AREADATA</c>, <c>#ROOMS</c>, <c>#RESETS</c>, <c>#MOBILES</c>,
    /// <c>#OBJECTS</c> and <c>#SHOPS</c>; everything else is skipped.
    ///
    /// <para>Sections are located by seeking ahead for <c>#KEYWORD</c> rather than
    /// walked in order, so a file that lacks a section, or holds them out of order,
    /// still loads.</para>
    ///
    /// <para>A keyword that is known but unwanted is recorded in
    /// <see cref="AreaFile.SkippedSections"/> rather than dropped silently.</para>
    /// </summary>
    public static class AreaReader
    {
        /// <summary>
        /// Every section keyword ROM defines. A word after <c>#</c> that is not here is
        /// not a section and is stepped over.
        /// </summary>
        private static readonly HashSet<string> KnownSections = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AREA", "AREADATA", "HELPS", "MOBILES", "MOBOLD", "OBJECTS", "OBJOLD",
            "RESETS", "ROOMS", "SHOPS", "SOCIALS", "SPECIALS", "MOBPROGS"
        };

        /// <summary>
        /// Reads an area from text already in memory.
        /// </summary>
        public static AreaFile Read(string text, string fileName = "")
        {
            if (text == null) throw new ArgumentNullException("text");

            AreaFile area = new AreaFile { FileName = fileName ?? "" };
            AreaTokenizer tokenizer = new AreaTokenizer(text);

            string keyword;
            while (SeekSection(tokenizer, out keyword))
            {
                // "$" is accepted by SeekSection alongside the known keywords and is the
                // end-of-file marker, so reading stops here even if more text follows.
                if (keyword == "$") break;

                // Upper-casing is needed because SeekSection matches keywords case-insensitively,
                // so "#rooms" reaches here as written.
                switch (keyword.ToUpperInvariant())
                {
                    case "AREA":     ReadAreaHeader(tokenizer, area); break;
                    case "AREADATA": ReadAreaData(tokenizer, area); break;
                    case "ROOMS":    ReadRooms(tokenizer, area, fileName); break;
                    case "RESETS":   ReadResets(tokenizer, area, fileName); break;
                    case "MOBILES":  ReadMobiles(tokenizer, area, fileName); break;
                    case "OBJECTS":  ReadObjects(tokenizer, area, fileName); break;
                    case "SHOPS":    ReadShops(tokenizer, area, fileName); break;
                    case "MOBPROGS": ReadMobPrograms(tokenizer, area, fileName); break;
                    default:
                        // Not read. Recorded all the same, so it is not silent.
                        area.SkippedSections.Add(keyword.ToUpperInvariant());
                        break;
                }
            }

            return area;
        }

        /// <summary>
        /// Advances until a <c>#</c> that begins a known section keyword. A false
        /// result means the end of the text was reached.
        /// </summary>
        private static bool SeekSection(AreaTokenizer tokenizer, out string keyword)
        {
            keyword = null;
            while (!tokenizer.AtEnd)
            {
                // Only a line whose first significant character is '#' is looked at; any other
                // line is dropped whole, which is how text between sections is passed over.
                if (tokenizer.Peek() != '#')
                {
                    tokenizer.SkipToEndOfLine();
                    continue;
                }

                // This consumes the '#'. If the word after it is not a section, the loop goes on
                // from just after that word, not from the next line.
                tokenizer.ReadLetter();
                string word = tokenizer.ReadWord();

                if (word == "$" || KnownSections.Contains(word))
                {
                    keyword = word;
                    return true;
                }

                // Not a section; step on.
            }

            return false;
        }

        private static void ReadAreaHeader(AreaTokenizer tokenizer, AreaFile area)
        {
            // The header is three '~' strings then two numbers, in this order. A #AREADATA read
            // later overwrites Name, Credits and the vnum range.
            area.DeclaredFileName = tokenizer.ReadString();
            area.Name = tokenizer.ReadString();
            area.Credits = tokenizer.ReadString();
            area.MinVnum = tokenizer.ReadNumber();
            area.MaxVnum = tokenizer.ReadNumber();
        }

        /// <summary>
        /// <c>#AREADATA</c>. Each field is only overridden when its line is present.
        /// </summary>
        private static void ReadAreaData(AreaTokenizer tokenizer, AreaFile area)
        {
            while (!tokenizer.AtEnd)
            {
                string word = tokenizer.ReadWord();
                // An empty word means the text ran out, so a #AREADATA with no End still returns
                // instead of looping.
                if (word.Length == 0) return;
                if (string.Equals(word, "End", StringComparison.OrdinalIgnoreCase)) return;

                if (string.Equals(word, "Name", StringComparison.OrdinalIgnoreCase))
                    area.Name = tokenizer.ReadString();
                else if (string.Equals(word, "Builders", StringComparison.OrdinalIgnoreCase))
                    area.Builders = tokenizer.ReadString();
                else if (string.Equals(word, "Credits", StringComparison.OrdinalIgnoreCase))
                    area.Credits = tokenizer.ReadString();
                else if (string.Equals(word, "VNUMs", StringComparison.OrdinalIgnoreCase))
                {
                    area.MinVnum = tokenizer.ReadNumber();
                    area.MaxVnum = tokenizer.ReadNumber();
                }
                else if (string.Equals(word, "Security", StringComparison.OrdinalIgnoreCase))
                    area.Security = tokenizer.ReadNumber();
                else
                    // A word that is not taken - the rest of that line belongs to it.
                    tokenizer.SkipToEndOfLine();
            }
        }

        /// <summary>
        /// <c>#ROOMS</c>. A header follows each <c>#VNUM</c>; vnum 0 ends the section.
        /// </summary>
        private static void ReadRooms(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                // Each room must open with '#'. Anything else means the previous room's fields did
                // not end cleanly at 'S'.
                char hash = tokenizer.ReadLetter();
                if (hash != '#')
                    throw new AreaFormatException(string.Format(
                        "{0}#ROOMS: expected '#' at line {1}, found '{2}'.", Where(fileName), tokenizer.Line, hash));

                int vnum = tokenizer.ReadNumber();
                // "#0" is the section terminator, so no room can have vnum 0.
                if (vnum == 0) break;

                RoomData room = new RoomData { Vnum = vnum };
                room.Name = tokenizer.ReadString();
                room.Description = tokenizer.ReadString();
                // This number is read only to keep the stream aligned; its value is thrown away.
                tokenizer.ReadNumber(); // area number, unused
                room.RoomFlags = tokenizer.ReadFlag();
                room.Sector = tokenizer.ReadNumber();

                ReadRoomFields(tokenizer, room, area, fileName);

                area.Rooms.Add(room);
            }
        }

        /// <summary>
        /// The <c>D</c>, <c>E</c>, <c>H</c>, <c>M</c>, <c>C</c> and <c>O</c> lines that
        /// may follow a room header, in any order, ended by <c>S</c>.
        /// </summary>
        private static void ReadRoomFields(AreaTokenizer tokenizer, RoomData room, AreaFile area, string fileName)
        {
            while (true)
            {
                char letter = tokenizer.ReadLetter();

                switch (letter)
                {
                    case 'S':
                        return;

                    case 'H':
                        room.HealRate = tokenizer.ReadNumber();
                        break;

                    case 'M':
                        room.ManaRate = tokenizer.ReadNumber();
                        break;

                    case 'C':
                        room.Clan = tokenizer.ReadString();
                        break;

                    case 'O':
                        room.Owner = tokenizer.ReadString();
                        break;

                    case 'D':
                    {
                        // The door indexes Exits directly, so it is range-checked before use. A
                        // second D line for the same door replaces the first.
                        int door = tokenizer.ReadNumber();
                        if (door < 0 || door > 5)
                            throw new AreaFormatException(string.Format(
                                "{0}room {1} has door {2}, which is not 0-5.", Where(fileName), room.Vnum, door));

                        ExitData exit = new ExitData { Door = door };
                        exit.Description = tokenizer.ReadString();
                        exit.Keyword = tokenizer.ReadString();
                        exit.Locks = tokenizer.ReadNumber();
                        exit.Key = tokenizer.ReadNumber();
                        exit.ToVnum = tokenizer.ReadNumber();
                        room.Exits[door] = exit;
                        break;
                    }

                    case 'E':
                        room.ExtraDescriptions.Add(new ExtraDescription
                        {
                            Keyword = tokenizer.ReadString(),
                            Description = tokenizer.ReadString()
                        });
                        break;

                    default:
                        throw new AreaFormatException(string.Format(
                            "{0}room {1} has field '{2}' at line {3}; expected one of D E S H M C O.",
                            Where(fileName), room.Vnum, letter, tokenizer.Line));
                }
            }
        }

        /// <summary>
        /// <c>#SHOPS</c>. One line per shop, beginning with the keeper's vnum; a keeper
        /// of 0 ends the section.
        /// </summary>
        private static void ReadShops(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                int keeper = tokenizer.ReadNumber();
                if (keeper == 0) break;

                ShopData shop = new ShopData { Keeper = keeper };
                // A shop line always has five buy types. A type of 0 is still stored, not skipped.
                for (int i = 0; i < 5; i++)
                    shop.BuyTypes[i] = tokenizer.ReadNumber();
                shop.ProfitBuy = tokenizer.ReadNumber();
                shop.ProfitSell = tokenizer.ReadNumber();
                shop.OpenHour = tokenizer.ReadNumber();
                shop.CloseHour = tokenizer.ReadNumber();
                // Anything after the close hour on the line, such as a trailing comment, is
                // dropped.
                tokenizer.SkipToEndOfLine();

                area.Shops.Add(shop);
            }
        }

        /// <summary>
        /// <c>#MOBPROGS</c>: each program is <c>#vnum</c> and then its code as one
        /// <c>~</c> string; <c>#0</c> ends the section.
        /// </summary>
        private static void ReadMobPrograms(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                char hash = tokenizer.ReadLetter();
                if (hash != '#')
                    throw new AreaFormatException(string.Format(
                        "{0}#MOBPROGS: expected '#' at line {1}, found '{2}'.", Where(fileName), tokenizer.Line, hash));

                int vnum = tokenizer.ReadNumber();
                if (vnum == 0) break;

                area.MobPrograms[vnum] = tokenizer.ReadString();
            }
        }

        /// <summary>
        /// <c>#RESETS</c>. A line starting with <c>*</c> is a comment; <c>S</c> ends the
        /// section.
        /// </summary>
        private static void ReadResets(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                char command = tokenizer.ReadLetter();

                // 'S' is checked before the command check below, so it ends the section instead of
                // being rejected as a bad command.
                if (command == 'S') return;
                if (command == '*')
                {
                    tokenizer.SkipToEndOfLine();
                    continue;
                }

                switch (command)
                {
                    case 'M': case 'O': case 'P': case 'G': case 'E': case 'D': case 'R':
                        break;
                    default:
                        throw new AreaFormatException(string.Format(
                            "{0}#RESETS: bad command '{1}' at line {2}.", Where(fileName), command, tokenizer.Line));
                }

                ResetData reset = new ResetData { Command = command };
                // Every reset carries this leading number. It is consumed so the arguments that
                // follow line up.
                tokenizer.ReadNumber(); // "if flag", unused
                reset.Arg1 = tokenizer.ReadNumber();
                reset.Arg2 = tokenizer.ReadNumber();
                // G and R lines have only two arguments after the flag and P and M have four, so
                // reading a fixed count would eat the next line. For example, "G 1 3005 0" gives
                // Arg1 3005, Arg2 0 and Arg3 0.
                reset.Arg3 = (command == 'G' || command == 'R') ? 0 : tokenizer.ReadNumber();
                reset.Arg4 = (command == 'P' || command == 'M') ? tokenizer.ReadNumber() : 0;
                // This drops the trailing comment text that resets often carry.
                tokenizer.SkipToEndOfLine();

                area.Resets.Add(reset);
            }
        }

        /// <summary>
        /// <c>#MOBILES</c>. A header follows each <c>#VNUM</c>; vnum 0 ends the
        /// section.
        /// </summary>
        private static void ReadMobiles(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                char hash = tokenizer.ReadLetter();
                if (hash != '#')
                    throw new AreaFormatException(string.Format(
                        "{0}#MOBILES: expected '#' at line {1}, found '{2}'.", Where(fileName), tokenizer.Line, hash));

                int vnum = tokenizer.ReadNumber();
                if (vnum == 0) break;

                MobileData mob = new MobileData { Vnum = vnum };
                mob.Name = tokenizer.ReadString();
                mob.ShortDescription = tokenizer.ReadString();
                mob.LongDescription = tokenizer.ReadString();
                mob.Description = tokenizer.ReadString();
                mob.Race = tokenizer.ReadString();
                mob.Act = tokenizer.ReadFlag();
                mob.AffectedBy = tokenizer.ReadFlag();
                mob.Alignment = tokenizer.ReadNumber();

                // group, level, hitroll, hit dice, mana dice, damage dice, then the
                // damage type, which is kept as a word.
                mob.Group = tokenizer.ReadNumber();
                mob.Level = tokenizer.ReadNumber();
                mob.HitRoll = tokenizer.ReadNumber();
                mob.Hit = ReadDice(tokenizer);
                mob.Mana = ReadDice(tokenizer);
                mob.Damage = ReadDice(tokenizer);
                mob.DamageType = tokenizer.ReadWord();

                for (int i = 0; i < 4; i++)
                    mob.Armour[i] = tokenizer.ReadNumber() * 10;

                mob.OffenceFlags = tokenizer.ReadFlag();
                mob.ImmuneFlags = tokenizer.ReadFlag();
                mob.ResistFlags = tokenizer.ReadFlag();
                mob.VulnerableFlags = tokenizer.ReadFlag();

                mob.StartPosition = tokenizer.ReadWord();
                mob.DefaultPosition = tokenizer.ReadWord();
                mob.Sex = tokenizer.ReadWord();
                mob.Wealth = tokenizer.ReadNumber();
                mob.Form = tokenizer.ReadFlag();
                mob.Parts = tokenizer.ReadFlag();
                mob.Size = tokenizer.ReadWord();
                mob.Material = tokenizer.ReadWord();

                // This must come right after Material. The loop stops at the first letter that is
                // not F or M and rewinds, leaving the next '#' for the loop above.
                ReadMobileFields(tokenizer, mob);

                area.Mobiles.Add(mob);
            }
        }

        /// <summary>
        /// The <c>F</c> and <c>M</c> lines that may follow a mobile's header, in any
        /// order and zero or more times, ended by an unrecognised letter which is left
        /// in the stream.
        /// </summary>
        private static void ReadMobileFields(AreaTokenizer tokenizer, MobileData mob)
        {
            int mark;
            while (true)
            {
                // The position is saved before each letter so the letter that ends the loop can be
                // put back.
                mark = tokenizer.Position;
                char letter = tokenizer.ReadLetter();

                if (letter == 'F')
                {
                    mob.FlagRemovals.Add(new FlagRemoval
                    {
                        Field = tokenizer.ReadWord(),
                        Bits = tokenizer.ReadFlag()
                    });
                }
                else if (letter == 'M')
                {
                    mob.Programs.Add(new MobProgram
                    {
                        Trigger = tokenizer.ReadWord(),
                        Vnum = tokenizer.ReadNumber(),
                        Phrase = tokenizer.ReadString()
                    });
                }
                else
                    break;
            }

            // The letter that ended this belongs to whoever reads next.
            tokenizer.Rewind(mark);
        }

        private static DiceData ReadDice(AreaTokenizer tokenizer)
        {
            DiceData dice = new DiceData();
            dice.Number = tokenizer.ReadNumber();
            // These read and discard the 'd' and '+' separators. A negative bonus written as
            // "1d8-2" is not handled, because the '-' is taken as the separator and the 2 is read
            // as positive.
            tokenizer.ReadLetter();
            dice.Type = tokenizer.ReadNumber();
            tokenizer.ReadLetter();
            dice.Bonus = tokenizer.ReadNumber();
            return dice;
        }

        /// <summary>
        /// <c>#OBJECTS</c>. Each object is a header, then five value fields whose
        /// reading depends on its item type, then level, weight, cost and condition.
        /// </summary>
        private static void ReadObjects(AreaTokenizer tokenizer, AreaFile area, string fileName)
        {
            while (true)
            {
                char hash = tokenizer.ReadLetter();
                if (hash != '#')
                    throw new AreaFormatException(string.Format(
                        "{0}#OBJECTS: expected '#' at line {1}, found '{2}'.", Where(fileName), tokenizer.Line, hash));

                int vnum = tokenizer.ReadNumber();
                if (vnum == 0) break;

                ObjectData obj = new ObjectData { Vnum = vnum };
                obj.Name = tokenizer.ReadString();
                obj.ShortDescription = tokenizer.ReadString();
                obj.Description = tokenizer.ReadString();
                obj.Material = tokenizer.ReadString();
                obj.ItemType = tokenizer.ReadWord();
                obj.ExtraFlags = tokenizer.ReadFlag();
                obj.WearFlags = tokenizer.ReadFlag();

                ReadObjectValues(tokenizer, obj);

                obj.Level = tokenizer.ReadNumber();
                obj.Weight = tokenizer.ReadNumber();
                obj.Cost = tokenizer.ReadNumber();
                obj.ConditionLetter = tokenizer.ReadLetter();
                // An unknown condition letter gives 100 rather than an error.
                obj.Condition = ConditionOf(obj.ConditionLetter);

                ReadObjectFields(tokenizer, obj, fileName);

                area.Objects.Add(obj);
            }
        }

        /// <summary>
        /// The five value slots, in order. Which slot is a word, a number or a flag is
        /// decided from the item type.
        /// </summary>
        private static void ReadObjectValues(AreaTokenizer tokenizer, ObjectData obj)
        {
            // The layout depends on the item type word. For example, "weapon" reads "sword 3 6
            // slash 0" as Word, Number, Number, Word, Flag.
            switch (obj.ItemType.ToLowerInvariant())
            {
                case "weapon":
                    // weapon class, dice count, dice sides, damage type, flags
                    Word(tokenizer, obj, 0);
                    Number(tokenizer, obj, 1);
                    Number(tokenizer, obj, 2);
                    Word(tokenizer, obj, 3);
                    Flag(tokenizer, obj, 4);
                    break;

                case "container":
                    Number(tokenizer, obj, 0);
                    Flag(tokenizer, obj, 1);
                    Number(tokenizer, obj, 2);
                    Number(tokenizer, obj, 3);
                    Number(tokenizer, obj, 4);
                    break;

                case "drink":
                case "fountain":
                    Number(tokenizer, obj, 0);
                    Number(tokenizer, obj, 1);
                    Word(tokenizer, obj, 2);
                    Number(tokenizer, obj, 3);
                    Number(tokenizer, obj, 4);
                    break;

                case "staff":
                case "wand":
                    Number(tokenizer, obj, 0);
                    Number(tokenizer, obj, 1);
                    Number(tokenizer, obj, 2);
                    Word(tokenizer, obj, 3);
                    Number(tokenizer, obj, 4);
                    break;

                case "potion":
                case "scroll":
                case "pill":
                    // level then up to four spell names
                    Number(tokenizer, obj, 0);
                    for (int i = 1; i < 5; i++) Word(tokenizer, obj, i);
                    break;

                default:
                    // Any other type: five flags.
                    for (int i = 0; i < 5; i++) Flag(tokenizer, obj, i);
                    break;
            }
        }

        private static void Number(AreaTokenizer tokenizer, ObjectData obj, int slot)
        {
            obj.Values[slot] = tokenizer.ReadNumber();
        }

        private static void Flag(AreaTokenizer tokenizer, ObjectData obj, int slot)
        {
            obj.Values[slot] = tokenizer.ReadFlag();
        }

        private static void Word(AreaTokenizer tokenizer, ObjectData obj, int slot)
        {
            obj.ValueWords[slot] = tokenizer.ReadWord();
            // When a slot holds a word, Values keeps 0 at that slot, so ValueIsWord tells a real 0
            // apart from a word.
            obj.ValueIsWord[slot] = true;
        }

        /// <summary>The single condition letter, as a 0..100 percentage; 100 for a letter not known.</summary>
        private static int ConditionOf(char letter)
        {
            switch (letter)
            {
                case 'P': return 100;
                case 'G': return 90;
                case 'A': return 75;
                case 'W': return 50;
                case 'D': return 25;
                case 'B': return 10;
                case 'R': return 0;
                default:  return 100;
            }
        }

        /// <summary>
        /// The <c>A</c>, <c>F</c> and <c>E</c> records that may follow an object,
        /// repeating, ended by an unrecognised letter which is left in the stream.
        /// </summary>
        /// <remarks>
        /// An <c>F</c>'s where-letter is <c>A</c>ffect, <c>I</c>mmunity, <c>R</c>esist
        /// or <c>V</c>ulnerable.
        /// </remarks>
        private static void ReadObjectFields(AreaTokenizer tokenizer, ObjectData obj, string fileName)
        {
            int mark;
            while (true)
            {
                mark = tokenizer.Position;
                char letter = tokenizer.ReadLetter();

                if (letter == 'A')
                {
                    obj.Affects.Add(new ObjectAffect
                    {
                        Where = '\0',
                        Location = tokenizer.ReadNumber(),
                        Modifier = tokenizer.ReadNumber()
                    });
                }
                else if (letter == 'F')
                {
                    char where = tokenizer.ReadLetter();
                    if (where != 'A' && where != 'I' && where != 'R' && where != 'V')
                        throw new AreaFormatException(string.Format(
                            "{0}object {1}: bad 'where' letter '{2}' on an F line at line {3}; expected A, I, R or V.",
                            Where(fileName), obj.Vnum, where, tokenizer.Line));

                    obj.Affects.Add(new ObjectAffect
                    {
                        Where = where,
                        Location = tokenizer.ReadNumber(),
                        Modifier = tokenizer.ReadNumber(),
                        BitVector = tokenizer.ReadFlag()
                    });
                }
                else if (letter == 'E')
                {
                    obj.ExtraDescriptions.Add(new ExtraDescription
                    {
                        Keyword = tokenizer.ReadString(),
                        Description = tokenizer.ReadString()
                    });
                }
                else
                    break;
            }

            // This puts back the letter that was not A, F or E, normally the next object's '#'.
            tokenizer.Rewind(mark);
        }

        private static string Where(string fileName)
        {
            // This adds a "name: " prefix to error messages, or nothing when no file name was
            // given.
            return string.IsNullOrEmpty(fileName) ? "" : fileName + ": ";
        }
    }
}
