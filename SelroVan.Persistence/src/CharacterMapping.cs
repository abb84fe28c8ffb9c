/*
 * Converts a Character to and from its CharacterRecord table form. ToCharacter copies the scalar
 * columns, rebuilds affects, worn equipment, inventory with nested containers, skills, toolbar and
 * trophies, and then sets derived state: pools, stamina, race traits, kingdom, alignment and
 * equipment effects. ToRecord overwrites an existing record in place and flattens container trees
 * into one inventory list. In that list each row names its parent's Slot, and worn containers are
 * addressed as WornContainerBase plus their wear slot. Items the catalogue could not resolve on
 * load are kept aside and written back on save.
 */
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Items;
using SelroVan.Rules.Tables;

namespace SelroVan.Persistence
{
    /// <summary>Converts between the Rules <see cref="Character"/> and its table form.
    ///
    /// Columns are codes and conditions, never enums, and the display names are kept
    /// alongside so the file stays legible.
    ///
    /// Item *vnums* are stored, not copies of item rows; a vnum and a worn location is
    /// all there is to it.
    /// </summary>
    public static class CharacterMapping
    {
        // Contents of a worn container point at this base plus the wear slot, which keeps
        // them apart from the inventory row indices.
        public const int WornContainerBase = 1000;

        public static Character ToCharacter(CharacterRecord record)
        {
            // Unlike the bank mapping, a null record here is an error rather than an empty result.
            if (record == null) { throw new System.ArgumentNullException(nameof(record)); }

            // ConditionAt reads the Conditions array back by each Condition's integer value, so
            // the Drunk, Full, Thirst, Hunger order below has to match that enum. The default
            // title text is the same one ToRecord writes for an empty title.
            var c = new Character
            {
                Name = record.Name,
                Account = record.Account,
                ClassName = record.Class,
                RaceName = record.Race,
                Sex = (Sex)record.Sex,
                OriginalSex = (Sex)record.OriginalSex,
                X = record.X,
                Y = record.Y,
                Level = record.Level,
                Trust = record.Trust,
                Experience = record.Experience,

                PermHit = record.PermHit,
                PermMana = record.PermMana,
                PermMove = record.PermMove,

                Trains = record.Trains,
                Health = record.Health,
                Mana = record.Mana,
                Strategy = (Strategy)record.Strategy,
                Gold = record.Gold,
                Silver = record.Silver,

                WarPoints = record.WarPoints,
                EnemiesKilled = record.EnemiesKilled,
                LegendsKilled = record.LegendsKilled,
                PlayerKilled = record.PlayerKilled,
                FinalBlows = record.FinalBlows,
                Raids = record.Raids,

                PlayerFlags = (Rules.Flags.PlrFlags)record.PlayerFlags,
                InvisLevel = record.InvisLevel,
                Conditions = new[]
                {
                    record.ConditionDrunk, record.ConditionFull,
                    record.ConditionThirst, record.ConditionHunger,
                },

                Guild = record.Guild ?? "",
                Title = string.IsNullOrEmpty(record.Title)
                    ? "the newbie. <Please set title soon type 'help title'>"
                    : record.Title,
            };

            c.SetBaseStat(Stat.Strength, record.Strength);
            c.SetBaseStat(Stat.Intelligence, record.Intelligence);
            c.SetBaseStat(Stat.Wisdom, record.Wisdom);
            c.SetBaseStat(Stat.Dexterity, record.Dexterity);
            c.SetBaseStat(Stat.Constitution, record.Constitution);

            foreach (var row in record.Affects ?? new List<AffectRow>())
            {
                c.Affects.Add(new CharacterAffect
                {
                    Where = row.AffectWhere,
                    Type = row.Type,
                    Level = row.Level,
                    TimeRemaining = row.TimeRemaining,
                    Location = (ApplyLocation)row.Location,
                    Modifier = row.Modifier,
                    Bitvector = row.Bitvector,
                });
            }

            // Transfer the container identity as well as the item, after the location.
            var bySlot = new Dictionary<int, Item>();
            foreach (var row in record.Equipment ?? new List<ItemSlotRow>())
            {
                // Rows outside 0 to MaxWear-1 are skipped without being added to UnresolvedItems.
                if (row.Slot < 0 || row.Slot >= Carrying.MaxWear) { continue; }

                Item item = ResolveItem(row);
                // An unresolved row is remembered by vnum and name so that ToRecord can write it
                // back.
                if (item == null) { c.UnresolvedItems.Add(new UnresolvedItem(row.Vnum, row.Name)); continue; }

                item.WornAt = (WearLocation)row.Slot;
                item.Container = (Rules.Flags.ContainerFlags)row.ContainerFlags;
                c.SetWornAt(item.WornAt, item);
                // The key matches the ContainerSlot that ToRecord writes for worn contents. For
                // example, wear slot 3 becomes 1003.
                bySlot[WornContainerBase + row.Slot] = item;
            }

            // Inventory may come back out of order. Plant everything first, fix the
            // containers second.
            var pending = new List<(ItemSlotRow row, Item item)>();
            foreach (var row in record.Inventory ?? new List<ItemSlotRow>())
            {
                // An Amount of zero or less still yields one item. An Amount of 3 makes three
                // separate items from the same row.
                int n = row.Amount > 0 ? row.Amount : 1;
                for (int i = 0; i < n; i++)
                {
                    Item item = ResolveItem(row);
                    if (item == null) { c.UnresolvedItems.Add(new UnresolvedItem(row.Vnum, row.Name)); continue; }
                    item.Container = (Rules.Flags.ContainerFlags)row.ContainerFlags;

                    // Items with a parent are held back because the parent's row may come later in
                    // the list.
                    if (row.ContainerSlot >= 0) { pending.Add((row, item)); }
                    else { c.Inventory.Add(item); }
                    // Every copy from a multi-amount row overwrites the same key, so only the last
                    // copy can be found as a container.
                    bySlot[row.Slot] = item;
                }
            }

            foreach (var (row, item) in pending)
            {
                // The container != item test stops a row that names its own slot as its parent
                // from being put inside itself.
                if (bySlot.TryGetValue(row.ContainerSlot, out Item container) && container != item)
                {
                    Containers.PutIn(item, container);
                }
                else
                {
                    // Parent vanished. Rather than dropping the item, put it back on the top list.
                    c.Inventory.Add(item);
                }
            }

            // A level-0 row is a placeholder, not a known skill, and stays out.
            foreach (var row in record.Skills ?? new List<SkillRow>())
            {
                if (row.Level <= 0) { continue; }
                // Only the success rate reaches the character. The stored level is not kept, and
                // WriteSkills later writes every kept skill back with level 1.
                c.Skills.Set(row.Name, (int)row.SuccessRate);
            }

            c.ToolbarSet = record.ToolbarSet;
            foreach (var row in record.Toolbar ?? new List<ToolbarRow>())
            {
                // Slots outside the character's toolbar array, or with no id, are skipped. The
                // short label is recomputed from the id, not read from the row.
                if (row.Slot < 0 || row.Slot >= c.Toolbar.Length || string.IsNullOrEmpty(row.Id)) { continue; }
                c.Toolbar[row.Slot] = new Rules.Commands.ToolbarAction
                {
                    Id = row.Id,
                    Kind = (Rules.Commands.ToolbarActionKind)row.Kind,
                    ShortLabel = Rules.Commands.ToolbarLayout.ShortLabel(row.Id),
                };
            }

            CharacterCreation.ApplyBasePools(c);
            // No stamina value is read from the record. Stamina is set after ApplyBasePools, so
            // the character comes back at its maximum.
            c.Stamina = c.MaxStamina;                 // a reconnecting character rests
            CharacterCreation.ApplyRaceTraits(c);

            // A row without a kingdom falls back to the race's kingdom.
            c.Kingdom = (Kingdom)record.Side;
            PlayerRaceInfo pr = default;
            RaceInfo raceInfo = default;
            // The race lookup only runs when the stored side is None. A failed lookup leaves
            // None in place, and StartingAlignment below then gets None.
            if (c.Kingdom == Kingdom.None && RaceTable.TryGetPlayerRace(c.RaceName, out pr, out raceInfo))
            {
                c.Kingdom = pr.Kingdom;
            }

            // SHRT_MIN is "this row has no alignment yet".
            c.Alignment = record.Alignment == short.MinValue
                ? KingdomTable.StartingAlignment(c.Kingdom)
                : record.Alignment;

            // Clearing first means the trophy list ends up holding exactly the stored rows.
            c.Trophy.Clear();
            foreach (var row in record.Trophy ?? new List<TrophyRow>())
            {
                c.Trophy.Restore(row.Victim, row.Kills);
            }

            // This runs last so it sees the worn items, race traits and alignment already in
            // place.
            Equipment.Recompute(c);
            return c;
        }

        public static void ToRecord(Character c, CharacterRecord record)
        {
            if (c == null) { throw new System.ArgumentNullException(nameof(c)); }
            if (record == null) { throw new System.ArgumentNullException(nameof(record)); }

            // ToRecord updates in place, so a record that belongs to another character is refused.
            if (!string.IsNullOrEmpty(record.Name)
                && !string.Equals(record.Name, c.Name, System.StringComparison.Ordinal))
            {
                throw new System.InvalidOperationException(
                    "Refusing to write character '" + c.Name + "' over the record for '"
                    + record.Name + "'. ToRecord updates in place and the record carries "
                    + "collections the character does not model yet, so the wrong record "
                    + "here silently corrupts both.");
            }

            // A record with an empty Name counts as unclaimed and passes the ownership check
            // above.
            record.Name = c.Name;
            record.Account = c.Account;
            record.Class = c.ClassName;
            // A null race is stored as an empty string; other string columns such as Name and
            // Class are copied as they are.
            record.Race = c.RaceName ?? "";
            record.Side = (int)c.Kingdom;
            record.Alignment = c.Alignment;
            record.Sex = (int)c.Sex;
            record.OriginalSex = (int)c.OriginalSex;
            record.X = c.X;
            record.Y = c.Y;
            record.Level = c.Level;
            record.Trust = c.Trust;
            record.Experience = c.Experience;
            record.PermHit = c.PermHit;
            record.PermMana = c.PermMana;
            record.PermMove = c.PermMove;
            record.Trains = c.Trains;
            record.Health = c.Health;
            record.Mana = c.Mana;
            record.Strength = c.BaseStat(Stat.Strength);
            record.Intelligence = c.BaseStat(Stat.Intelligence);
            record.Wisdom = c.BaseStat(Stat.Wisdom);
            record.Dexterity = c.BaseStat(Stat.Dexterity);
            record.Constitution = c.BaseStat(Stat.Constitution);
            record.Strategy = (int)c.Strategy;
            record.Gold = c.Gold;
            record.Silver = c.Silver;
            record.WarPoints = c.WarPoints;
            record.EnemiesKilled = c.EnemiesKilled;
            record.LegendsKilled = c.LegendsKilled;
            record.PlayerKilled = c.PlayerKilled;
            record.FinalBlows = c.FinalBlows;
            record.Raids = c.Raids;
            record.PlayerFlags = (int)c.PlayerFlags;
            record.InvisLevel = c.InvisLevel;
            // ConditionAt supplies defaults when the array is missing or too short for an index.
            record.ConditionDrunk = ConditionAt(c, Condition.Drunk);
            record.ConditionFull = ConditionAt(c, Condition.Full);
            record.ConditionThirst = ConditionAt(c, Condition.Thirst);
            record.ConditionHunger = ConditionAt(c, Condition.Hunger);
            // Trophies are replaced, not merged, so the record ends up matching the character's
            // current entries.
            record.Trophy = new List<TrophyRow>();
            foreach (var entry in c.Trophy.Entries)
            {
                record.Trophy.Add(new TrophyRow { Victim = entry.Name, Kills = entry.Kills });
            }

            record.Guild = c.Guild ?? "";
            record.Title = string.IsNullOrEmpty(c.Title)
                ? "the newbie. <Please set title soon type 'help title'>"
                : c.Title;

            // Affect rows are rebuilt from scratch, with Slot set to each affect's list position.
            // Any affect rows already on the record are discarded.
            record.Affects = new List<AffectRow>(c.Affects.Count);
            for (int i = 0; i < c.Affects.Count; i++)
            {
                var a = c.Affects[i];
                record.Affects.Add(new AffectRow
                {
                    Slot = i,
                    AffectWhere = a.Where,
                    Type = a.Type,
                    Level = a.Level,
                    TimeRemaining = a.TimeRemaining,
                    Location = (int)a.Location,
                    Modifier = a.Modifier,
                    Bitvector = a.Bitvector,
                });
            }

            record.Equipment = new List<ItemSlotRow>();
            record.Inventory = new List<ItemSlotRow>();

            // The next counter numbers every row in the inventory list, contents of worn items
            // included. Worn items do not use it themselves. Example: a bag worn at slot 2 holding
            // a potion, then a loose sword, gives the potion Slot 0 with ContainerSlot 1002, and
            // the sword Slot 1.
            int next = 0;
            for (int i = 0; i < Carrying.MaxWear; i++)
            {
                Item item = c.WornAt((WearLocation)i);
                if (item == null) { continue; }

                record.Equipment.Add(new ItemSlotRow
                {
                    Slot = i,
                    Vnum = item.Template.Vnum,
                    Name = item.Name,
                    Amount = 1,
                    ContainerFlags = (int)item.Container,
                });
                WriteContents(item, WornContainerBase + i, record.Inventory, ref next);
            }

            foreach (Item item in c.Inventory)
            {
                int slot = next++;
                record.Inventory.Add(new ItemSlotRow
                {
                    Slot = slot,
                    Vnum = item.Template.Vnum,
                    Name = item.Name,
                    Amount = 1,
                    ContainerFlags = (int)item.Container,
                });
                // Contents are written immediately after their container, depth first, each taking
                // the next slot number.
                WriteContents(item, slot, record.Inventory, ref next);
            }

            // --- Round-trip the items the loader could not resolve -----------

            foreach (UnresolvedItem u in c.UnresolvedItems)
            {
                // No container link: the old one points at a row index that this
                // save reassigned, so the item is written loose.
                record.Inventory.Add(new ItemSlotRow
                {
                    Slot = next++,
                    Vnum = u.Vnum,
                    Name = u.Name,
                    Amount = 1,
                });
            }

            // Skills and toolbar are written after the items.
            WriteSkills(c, record);
            WriteToolbar(c, record);


            // The save time is recorded in UTC.
            record.LastSaved = System.DateTime.UtcNow;
        }

        // ---------------------------------------------------------------------

        private static void WriteContents(Item container, int containerSlot,
            List<ItemSlotRow> rows, ref int next)
        {
            // A null or empty container returns without consuming a slot number.
            if (container == null || container.Contents.Count == 0) { return; }

            foreach (Item item in container.Contents)
            {
                int slot = next++;
                rows.Add(new ItemSlotRow
                {
                    Slot = slot,
                    Vnum = item.Template.Vnum,
                    Name = item.Name,
                    Amount = 1,
                    ContainerSlot = containerSlot,
                    ContainerFlags = (int)item.Container,
                });
                // Passing the item's own slot chains nested parents. A bag at slot 0 holding a
                // pouch at slot 1 holding a gem gives the pouch ContainerSlot 0 and the gem
                // ContainerSlot 1.
                WriteContents(item, slot, rows, ref next);
            }
        }

        /// <summary>Resolve a row's item. A positive vnum goes to the catalogue; otherwise
        /// the recorded name is looked up.</summary>
        private static Item ResolveItem(ItemSlotRow row)
        {
            if (row.Vnum > 0)
            {
                return ItemCatalog.Create(row.Vnum);
            }

            // An unknown name gives null, which ToCharacter records in UnresolvedItems.
            if (!ItemCatalog.TryGetByName(row.Name, out ItemTemplate template))
            {
                return null;
            }
            return new Item(template);
        }

        private static void WriteToolbar(Character c, CharacterRecord record)
        {
            record.ToolbarSet = c.ToolbarSet;
            // An existing toolbar list is reused and emptied rather than replaced.
            record.Toolbar ??= new List<ToolbarRow>();
            record.Toolbar.Clear();
            for (int i = 0; i < c.Toolbar.Length; i++)
            {
                var a = c.Toolbar[i];
                // Empty slots are not written, so on load they keep whatever a new Character holds
                // there.
                if (a.IsEmpty) { continue; }
                record.Toolbar.Add(new ToolbarRow { Slot = i, Kind = (int)a.Kind, Id = a.Id });
            }
        }

        // Every known skill is written down as a row; rows already on the record are reused.
        private static void WriteSkills(Character c, CharacterRecord record)
        {
            record.Skills ??= new List<SkillRow>();
            // Stored rows are matched ignoring case, so a stored "Parry" row is reused for a
            // "parry" skill. If two stored rows differ only by case, the later one wins.
            var byName = new Dictionary<string, SkillRow>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var row in record.Skills) { byName[row.Name] = row; }

            var rows = new List<SkillRow>(c.Skills.All.Count);
            foreach (var kv in c.Skills.All)
            {
                // Skills at zero or below are dropped. Because record.Skills is replaced at the
                // end, stored rows for skills the character no longer has are dropped too.
                if (kv.Value <= 0) { continue; }
                if (byName.TryGetValue(kv.Key, out var existing))
                {
                    existing.SuccessRate = kv.Value;
                    // Level 1 keeps the row above the loader's level-zero cutoff, so the skill
                    // loads back.
                    existing.Level = 1;
                    rows.Add(existing);
                }
                else
                {
                    rows.Add(new SkillRow { Name = kv.Key, Level = 1, SuccessRate = kv.Value });
                }
            }
            record.Skills = rows;
        }

        private static int ConditionAt(Character c, Condition which)
        {
            int i = (int)which;
            // The fallback values are 0 for Drunk and 48 for Full, Thirst and Hunger.
            if (c.Conditions == null || i < 0 || i >= c.Conditions.Length)
            {
                return which == Condition.Drunk ? 0 : 48;  // nothing drunk, otherwise well fed
            }
            return c.Conditions[i];
        }

        /// <summary>For characters that have never been saved.</summary>
        public static CharacterRecord NewRecord(Character c)
        {
            if (c == null) { throw new System.ArgumentNullException(nameof(c)); }
            var record = new CharacterRecord();
            // A fresh record has an empty Name, so it passes ToRecord's ownership check and is
            // filled completely.
            ToRecord(c, record);
            return record;
        }
    }
}
