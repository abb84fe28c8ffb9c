/*
 * Maps a named character, and the child tables linked to it by their character column, between
 * SQLite rows and a CharacterRecord through sqlite-net. TryLoad reads the characters row and then
 * each child table in turn. Save upserts the characters row and every child table inside one
 * transaction. Each child save upserts rows by key, collects the keys it wrote and hands them to
 * DeleteRowsNotIn, so rows the record no longer carries are removed; the trophy table is cleared
 * and rewritten instead. Deletion sets a tombstone flag, and Timestamps converts the last_saved
 * column to and from round-trip UTC text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SQLite;

namespace SelroVan.Persistence.Sqlite
{
    // SqliteCharacterStore keeps characters and their collections through
    // sqlite-net. Collection rows are upserted by key and whatever the
    // live character no longer has is removed; the trophy alone is
    // replaced wholesale.
    internal sealed class SqliteCharacterStore : ICharacterStore
    {
        /// <summary>
        /// The one connection every query and transaction here runs on; this class receives it
        /// ready-made and never opens or closes it.
        /// </summary>
        private readonly SQLiteConnection connection;

        internal SqliteCharacterStore(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Returns false with a null record when no live row has this name; because of the deleted
        /// = 0 filter, a tombstoned row reads the same as a missing one.
        /// </summary>
        public bool TryLoad(string name, out CharacterRecord character)
        {
            // Each column is aliased to a CharacterRow property name so that sqlite-net can fill
            // the row by name; a column left unaliased or misspelt stays at its default value.
            List<CharacterRow> rows = connection.Query<CharacterRow>(
                "SELECT name AS Name, account AS Account, class AS Class, race AS Race, "
                + "       side AS Side, alignment AS Alignment, "
                + "       sex AS Sex, original_sex AS OriginalSex, x AS X, y AS Y, "
                + "       level AS Level, trust AS Trust, experience AS Experience, perm_hit AS PermHit, "
                + "       perm_mana AS PermMana, perm_move AS PermMove, trains AS Trains, health AS Health, mana AS Mana, "
                + "       strength AS Strength, intelligence AS Intelligence, wisdom AS Wisdom, "
                + "       dexterity AS Dexterity, constitution AS Constitution, "
                + "       strategy AS Strategy, gold AS Gold, silver AS Silver, guild AS Guild, title AS Title, toolbar_set AS ToolbarSet, "
                + "       warpoints AS WarPoints, enemies_killed AS EnemiesKilled, legends_killed AS LegendsKilled, "
                + "       player_killed AS PlayerKilled, final_blows AS FinalBlows, raids AS Raids, "
                + "       player_flags AS PlayerFlags, invis_level AS InvisLevel, "
                + "       cond_drunk AS ConditionDrunk, cond_full AS ConditionFull, "
                + "       cond_thirst AS ConditionThirst, cond_hunger AS ConditionHunger, "
                + "       online AS Online, last_saved AS LastSaved FROM characters WHERE name = ? AND deleted = 0",
                name);

            if (rows.Count == 0)
            {
                character = null;
                return false;
            }

            // Save's upsert uses name as its conflict target, which SQLite only accepts on a
            // unique column, so at most one row can match here.
            CharacterRow row = rows[0];

            // Integer flags become booleans with != 0, matching the 1 or 0 that Save writes. An
            // empty or null last_saved becomes default(DateTime) through Timestamps.Parse.
            character = new CharacterRecord
            {
                Name = row.Name,
                Account = row.Account,
                Class = row.Class,
                Race = row.Race,
                Side = row.Side,
                Alignment = row.Alignment,
                Sex = row.Sex,
                OriginalSex = row.OriginalSex,
                X = row.X,
                Y = row.Y,
                Level = row.Level,
                Trust = row.Trust,
                Experience = row.Experience,
                PermHit = row.PermHit,
                PermMana = row.PermMana,
                PermMove = row.PermMove,
                Trains = row.Trains,
                Health = row.Health,
                Mana = row.Mana,
                Strength = row.Strength,
                Intelligence = row.Intelligence,
                Wisdom = row.Wisdom,
                Dexterity = row.Dexterity,
                Constitution = row.Constitution,
                Strategy = row.Strategy,
                Gold = row.Gold,
                Silver = row.Silver,
                WarPoints = row.WarPoints,
                EnemiesKilled = row.EnemiesKilled,
                LegendsKilled = row.LegendsKilled,
                PlayerKilled = row.PlayerKilled,
                FinalBlows = row.FinalBlows,
                Raids = row.Raids,
                PlayerFlags = row.PlayerFlags,
                InvisLevel = row.InvisLevel,
                ConditionDrunk = row.ConditionDrunk,
                ConditionFull = row.ConditionFull,
                ConditionThirst = row.ConditionThirst,
                ConditionHunger = row.ConditionHunger,
                Guild = row.Guild,
                Title = row.Title,
                ToolbarSet = row.ToolbarSet != 0,
                Online = row.Online != 0,
                LastSaved = Timestamps.Parse(row.LastSaved),
            };

            // Inventory and equipment share one row shape and one query; they differ only in the
            // table name handed to LoadItemSlots.
            character.Inventory = LoadItemSlots("character_inventory", name);
            character.Equipment = LoadItemSlots("character_equipment", name);

            // Child lists are ordered by their key so that a loaded record lists slots, names and
            // categories in a repeatable order. The trophy query alone has no ORDER BY, so its
            // rows come back in whatever order SQLite returns.
            character.ItemCooldowns = connection.Query<ItemCooldownRow>(
                "SELECT category AS Category, cooldown_end AS CooldownEnd FROM character_item_cooldowns WHERE character = ? ORDER BY category",
                name);

            character.Skills = connection.Query<SkillRow>(
                "SELECT name AS Name, level AS Level, success_rate AS SuccessRate, "
                + "       cast_time_end AS CastTimeEnd, cooldown_end AS CooldownEnd FROM character_skills WHERE character = ? ORDER BY name",
                name);

            character.Toolbar = connection.Query<ToolbarRow>(
                "SELECT slot AS Slot, kind AS Kind, id AS Id FROM character_toolbar WHERE character = ? ORDER BY slot",
                name);

            character.Trophy = connection.Query<TrophyRow>(
                "SELECT victim AS Victim, kills AS Kills FROM character_trophy WHERE character = ?",
                name);

            character.Buffs = connection.Query<BuffRow>(
                "SELECT name AS Name, level AS Level, buff_time_end AS BuffTimeEnd FROM character_buffs WHERE character = ? ORDER BY name",
                name);

            character.Quests = connection.Query<QuestRow>(
                "SELECT name AS Name, progress AS Progress, completed AS Completed FROM character_quests WHERE character = ? ORDER BY name",
                name);

            // Affects come back ordered by slot, the same key Save upserts and prunes them by.
            character.Affects = connection.Query<AffectRow>(
                "SELECT slot AS Slot, affect_where AS AffectWhere, type AS Type, level AS Level, "
                + "       time_remaining AS TimeRemaining, location AS Location, "
                + "       modifier AS Modifier, bitvector AS Bitvector FROM character_affects WHERE character = ? ORDER BY slot",
                name);

            return true;
        }

        /// <summary>
        /// The table name is concatenated into the SQL while the character is bound as a parameter;
        /// the only callers pass the two fixed item table names.
        /// </summary>
        private List<ItemSlotRow> LoadItemSlots(string table, string character)
        {
            return connection.Query<ItemSlotRow>(
                "SELECT slot AS Slot, vnum AS Vnum, name AS Name, amount AS Amount, "
                + "       summoned_health AS SummonedHealth, summoned_level AS SummonedLevel, "
                + "       summoned_experience AS SummonedExperience, "
                + "       container_slot AS ContainerSlot, container_flags AS ContainerFlags FROM " + table + " WHERE character = ? ORDER BY slot",
                character);
        }

        /// <summary>
        /// Throws for a null record or an empty name before touching the database, since the name
        /// is the key every table is written under.
        /// </summary>
        public void Save(CharacterRecord c)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            if (String.IsNullOrEmpty(c.Name))
            {
                throw new ArgumentException("Character has no name.", "c");
            }

            // One transaction per save — a crash halfway through a long
            // save must not leave the character with half its toolbar
            // and none of its affects.
            connection.RunInTransaction(delegate
            {
                // The 44 placeholders line up with the 44 arguments in column order, so adding a
                // column means adding it to the column list, the placeholders, the update list and
                // the arguments together. last_saved comes from Timestamps.Now rather than from
                // the record's LastSaved, so every save stamps the current UTC time. Race, Guild
                // and Title fall back to empty text when null, and the booleans go in as 1 or 0.
                connection.Execute(
                    "INSERT INTO characters ("
                    + "  name, account, class, race, side, alignment, sex, original_sex, x, y, level, trust, experience, "
                    + "   perm_hit, perm_mana, perm_move, trains, health, mana, strength, intelligence, wisdom, "
                    + "   dexterity, constitution, strategy, gold, silver, guild, title, toolbar_set, "
                    + "   warpoints, enemies_killed, legends_killed, player_killed, final_blows, raids, "
                    + "   player_flags, invis_level, "
                    + "   cond_drunk, cond_full, cond_thirst, cond_hunger, "
                    + "   online, last_saved) VALUES ("
                    + "?,?,?,?,?,?,?,?,?,?,?,?,?,"
                    + "?,?,?,?,?,?,?,?,?,"
                    + "?,?,?,?,?,?,?,?,"
                    + "?,?,?,?,?,?,"
                    + "?,?,"
                    + "?,?,?,?,"
                    + "?,?) ON CONFLICT(name) DO UPDATE SET "
                    + "  account = excluded.account, class = excluded.class, race = excluded.race, "
                    + "  side = excluded.side, alignment = excluded.alignment, "
                    + "  sex = excluded.sex, original_sex = excluded.original_sex, "
                    + "  x = excluded.x, y = excluded.y, level = excluded.level, "
                    + "  trust = excluded.trust, "
                    + "  experience = excluded.experience, perm_hit = excluded.perm_hit, "
                    + "  perm_mana = excluded.perm_mana, perm_move = excluded.perm_move, trains = excluded.trains, "
                    + "  health = excluded.health, mana = excluded.mana, "
                    + "  strength = excluded.strength, intelligence = excluded.intelligence, "
                    + "  wisdom = excluded.wisdom, dexterity = excluded.dexterity, "
                    + "  constitution = excluded.constitution, strategy = excluded.strategy, "
                    + "  gold = excluded.gold, silver = excluded.silver, "
                    + "  guild = excluded.guild, title = excluded.title, "
                    + "  toolbar_set = excluded.toolbar_set, "
                    + "  warpoints = excluded.warpoints, enemies_killed = excluded.enemies_killed, "
                    + "  legends_killed = excluded.legends_killed, player_killed = excluded.player_killed, "
                    + "  final_blows = excluded.final_blows, raids = excluded.raids, "
                    + "  player_flags = excluded.player_flags, invis_level = excluded.invis_level, "
                    + "  cond_drunk = excluded.cond_drunk, cond_full = excluded.cond_full, "
                    + "  cond_thirst = excluded.cond_thirst, cond_hunger = excluded.cond_hunger, "
                    + "  online = excluded.online, "
                    + "  last_saved = excluded.last_saved",
                    c.Name, c.Account, c.Class, c.Race ?? "", c.Side, c.Alignment,
                    c.Sex, c.OriginalSex, c.X, c.Y, c.Level, c.Trust, c.Experience,
                    c.PermHit, c.PermMana, c.PermMove, c.Trains, c.Health, c.Mana,
                    c.Strength, c.Intelligence, c.Wisdom, c.Dexterity, c.Constitution,
                    c.Strategy, c.Gold, c.Silver, c.Guild ?? "", c.Title ?? "", c.ToolbarSet ? 1 : 0,
                    c.WarPoints, c.EnemiesKilled, c.LegendsKilled, c.PlayerKilled,
                    c.FinalBlows, c.Raids,
                    c.PlayerFlags, c.InvisLevel,
                    c.ConditionDrunk, c.ConditionFull, c.ConditionThirst, c.ConditionHunger,
                    c.Online ? 1 : 0, Timestamps.Now());

                // All of these child saves run inside the same RunInTransaction call as the
                // characters row above, so an exception from any of them rolls that row back as
                // well.
                SaveTrophy(c);

                SaveItemSlots("character_inventory", c.Name, c.Inventory);
                SaveItemSlots("character_equipment", c.Name, c.Equipment);
                SaveItemCooldowns(c);
                SaveSkills(c);
                SaveToolbar(c);
                SaveBuffs(c);
                SaveQuests(c);
                SaveAffects(c);
            });
        }

        /// <summary>
        /// Upserts each occupied slot of one item table and then prunes the rest. For example,
        /// slots 0, 1 and 2 where slot 1 has Amount 0 writes 0 and 2 and keeps [0, 2]. Any stored
        /// row for slot 1 is then deleted, along with stored slots absent from the list.
        /// </summary>
        private void SaveItemSlots(string table, string character, List<ItemSlotRow> rows)
        {
            // Collects the slot of every row written so that the prune below knows which rows to
            // spare.
            List<object> keep = new List<object>();

            // A null list is treated as empty, which ends with DeleteRowsNotIn clearing every row
            // of this character in the table.
            foreach (ItemSlotRow row in rows ?? new List<ItemSlotRow>())
            {
                if (row.Amount == 0)
                {
                    continue; // an empty slot needs nothing written
                }

                // The (character, slot) conflict target updates an existing slot in place instead
                // of failing on a second insert; if the list holds the same slot twice, the later
                // row wins.
                connection.Execute(
                    "INSERT INTO " + table + " (character, slot, vnum, name, amount, summoned_health, "
                    + "  summoned_level, summoned_experience, container_slot, container_flags) VALUES (?,?,?,?,?,?,?,?,?,?) "
                    + "ON CONFLICT(character, slot) DO UPDATE SET "
                    + "  vnum = excluded.vnum, name = excluded.name, amount = excluded.amount, "
                    + "  summoned_health = excluded.summoned_health, "
                    + "  summoned_level = excluded.summoned_level, "
                    + "  summoned_experience = excluded.summoned_experience, "
                    + "  container_slot = excluded.container_slot, "
                    + "  container_flags = excluded.container_flags",
                    character, row.Slot, row.Vnum, row.Name, row.Amount, row.SummonedHealth,
                    row.SummonedLevel, row.SummonedExperience, row.ContainerSlot, row.ContainerFlags);

                // Only written slots are kept; leaving the skipped empty slots out of keep is what
                // removes them.
                keep.Add(row.Slot);
            }

            // Anything written earlier that the live character no longer
            // has — sold, destroyed — is removed.
            DeleteRowsNotIn(table, "slot", character, keep);
        }

        /// <summary>
        /// Cooldowns have no skip rule: every listed category is upserted and kept, including any
        /// whose end time has already passed.
        /// </summary>
        private void SaveItemCooldowns(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (ItemCooldownRow row in c.ItemCooldowns ?? new List<ItemCooldownRow>())
            {
                connection.Execute(
                    "INSERT INTO character_item_cooldowns (character, category, cooldown_end) VALUES (?,?,?) "
                    + "ON CONFLICT(character, category) DO UPDATE SET cooldown_end = excluded.cooldown_end",
                    c.Name, row.Category, row.CooldownEnd);

                keep.Add(row.Category);
            }

            DeleteRowsNotIn("character_item_cooldowns", "category", c.Name, keep);
        }

        private void SaveSkills(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (SkillRow row in c.Skills ?? new List<SkillRow>())
            {
                // A skill at level 0 is not written, and because it is left out of keep, any
                // stored row for it is deleted.
                if (row.Level == 0)
                {
                    continue;
                }

                connection.Execute(
                    "INSERT INTO character_skills (character, name, level, success_rate, "
                    + "  cast_time_end, cooldown_end) VALUES (?,?,?,?,?,?) "
                    + "ON CONFLICT(character, name) DO UPDATE SET "
                    + "  level = excluded.level, success_rate = excluded.success_rate, "
                    + "  cast_time_end = excluded.cast_time_end, cooldown_end = excluded.cooldown_end",
                    c.Name, row.Name, row.Level, row.SuccessRate, row.CastTimeEnd, row.CooldownEnd);

                keep.Add(row.Name);
            }

            DeleteRowsNotIn("character_skills", "name", c.Name, keep);
        }

        private void SaveToolbar(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (ToolbarRow row in c.Toolbar ?? new List<ToolbarRow>())
            {
                // A toolbar slot with kind 0 or no id counts as empty; it is removed from storage
                // the same way as a slot missing from the list.
                if (row.Kind == 0 || String.IsNullOrEmpty(row.Id))
                {
                    continue;
                }

                connection.Execute(
                    "INSERT INTO character_toolbar (character, slot, kind, id) VALUES (?,?,?,?) "
                    + "ON CONFLICT(character, slot) DO UPDATE SET "
                    + "  kind = excluded.kind, id = excluded.id",
                    c.Name, row.Slot, row.Kind, row.Id);

                keep.Add(row.Slot);
            }

            DeleteRowsNotIn("character_toolbar", "slot", c.Name, keep);
        }

        /// <summary>
        /// Unlike the other children, the trophy has no key to upsert by: all of the character's
        /// rows are deleted first and the valid entries are inserted afresh.
        /// </summary>
        private void SaveTrophy(CharacterRecord c)
        {
            // The record replaces the trophy wholesale.
            connection.Execute("DELETE FROM character_trophy WHERE character = ?", c.Name);

            foreach (TrophyRow row in c.Trophy ?? new List<TrophyRow>())
            {
                // Entries with no victim or a kill count of zero or less are dropped, so they are
                // gone on the next load.
                if (String.IsNullOrEmpty(row.Victim) || row.Kills <= 0)
                {
                    continue;
                }

                connection.Execute(
                    "INSERT INTO character_trophy (character, victim, kills) VALUES (?,?,?)",
                    c.Name, row.Victim, row.Kills);
            }
        }

        /// <summary>
        /// Every buff is stored whatever its level or end time; only a buff missing from the list
        /// is pruned.
        /// </summary>
        private void SaveBuffs(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (BuffRow row in c.Buffs ?? new List<BuffRow>())
            {
                connection.Execute(
                    "INSERT INTO character_buffs (character, name, level, buff_time_end) VALUES (?,?,?,?) "
                    + "ON CONFLICT(character, name) DO UPDATE SET "
                    + "  level = excluded.level, buff_time_end = excluded.buff_time_end",
                    c.Name, row.Name, row.Level, row.BuffTimeEnd);

                keep.Add(row.Name);
            }

            DeleteRowsNotIn("character_buffs", "name", c.Name, keep);
        }

        private void SaveQuests(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (QuestRow row in c.Quests ?? new List<QuestRow>())
            {
                // Completed is written as 1 or 0; any quest absent from the list loses its stored
                // progress in the prune below.
                connection.Execute(
                    "INSERT INTO character_quests (character, name, progress, completed) VALUES (?,?,?,?) "
                    + "ON CONFLICT(character, name) DO UPDATE SET "
                    + "  progress = excluded.progress, completed = excluded.completed",
                    c.Name, row.Name, row.Progress, row.Completed ? 1 : 0);

                keep.Add(row.Name);
            }

            DeleteRowsNotIn("character_quests", "name", c.Name, keep);
        }

        /// <summary>
        /// Affects are keyed by slot rather than by type, so two affects of the same type can sit
        /// in different slots.
        /// </summary>
        private void SaveAffects(CharacterRecord c)
        {
            List<object> keep = new List<object>();

            foreach (AffectRow row in c.Affects ?? new List<AffectRow>())
            {
                connection.Execute(
                    "INSERT INTO character_affects (character, slot, affect_where, type, level, "
                    + "  time_remaining, location, modifier, bitvector) VALUES (?,?,?,?,?,?,?,?,?) "
                    + "ON CONFLICT(character, slot) DO UPDATE SET "
                    + "  affect_where = excluded.affect_where, type = excluded.type, "
                    + "  level = excluded.level, time_remaining = excluded.time_remaining, "
                    + "  location = excluded.location, modifier = excluded.modifier, "
                    + "  bitvector = excluded.bitvector",
                    c.Name, row.Slot, row.AffectWhere, row.Type, row.Level, row.TimeRemaining,
                    row.Location, row.Modifier, row.Bitvector);

                keep.Add(row.Slot);
            }

            DeleteRowsNotIn("character_affects", "slot", c.Name, keep);
        }

        // DeleteRowsNotIn removes every child row of the character whose
        // key is not in keys. Table and column names are ours, never user
        // input, so they are inlined rather than parameterised.
        private void DeleteRowsNotIn(string table, string keyColumn, string character, List<object> keys)
        {
            // With nothing to keep, every row of this character in the table is deleted by one
            // plain statement, which also avoids building an empty NOT IN list.
            if (keys.Count == 0)
            {
                connection.Execute("DELETE FROM " + table + " WHERE character = ?", character);
                return;
            }

            // The character goes first because its placeholder comes before the key placeholders
            // in the statement; the keys follow in list order.
            List<object> parameters = new List<object>(keys.Count + 1) { character };
            parameters.AddRange(keys);

            // For example, keys [0, 2] give the marks "?,?" and the statement DELETE FROM table
            // WHERE character = ? AND slot NOT IN (?,?), bound to [name, 0, 2].
            string[] marks = new string[keys.Count];
            for (int i = 0; i < marks.Length; i++)
            {
                marks[i] = "?";
            }

            // The table and key column are concatenated exactly as the callers in this class pass
            // them, all fixed names; only the character and the keys are bound.
            connection.Execute(
                "DELETE FROM " + table + " WHERE character = ? AND " + keyColumn + " NOT IN ("
                + String.Join(",", marks) + ")",
                parameters.ToArray());
        }

        /// <summary>
        /// Lists an account's live characters sorted by name, leaving tombstoned ones out; an
        /// account with none gives an empty list.
        /// </summary>
        public IReadOnlyList<string> NamesForAccount(string account)
        {
            return connection.QueryScalars<string>(
                "SELECT name FROM characters WHERE account = ? AND deleted = 0 ORDER BY name",
                account);
        }

        /// <summary>
        /// Counts every row with this name, tombstoned or live, so a deleted character's name
        /// cannot be taken again.
        /// </summary>
        public bool NameTaken(string name)
        {
            // No carve-out for deleted rows — they still occupy their
            // name.
            return connection.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM characters WHERE name = ?",
                name) > 0;
        }

        /// <summary>
        /// Marks the row deleted and offline in one statement, leaving its child rows in place; a
        /// name with no row changes nothing and raises no error.
        /// </summary>
        public void Delete(string name)
        {
            // Tombstone, not DELETE: the row keeps its name reserved.
            connection.Execute("UPDATE characters SET deleted = 1, online = 0 WHERE name = ?", name);
        }

        /// <summary>
        /// Sets every online flag back to 0; the WHERE clause limits the write to rows that are
        /// currently flagged.
        /// </summary>
        public void ClearAllOnlineFlags()
        {
            connection.Execute("UPDATE characters SET online = 0 WHERE online <> 0");
        }

        /// <summary>
        /// A limit of zero or less returns an empty array without querying. Otherwise, live
        /// characters with positive war points come back highest first, ties in name order. For
        /// example, limit 3 over B with 50, A with 50 and C with 20 gives A, B, C.
        /// </summary>
        public IReadOnlyList<TopPlayerRecord> TopByWarPoints(int limit)
        {
            if (limit <= 0)
            {
                return Array.Empty<TopPlayerRecord>();
            }

            // Deleted rows are reservations, not characters — they do
            // not belong on the board. Ties break by name so the board
            // is stable from one call to the next.
            return connection.Query<TopPlayerRecord>(
                "SELECT name AS Name, race AS Race, side AS Side, level AS Level, "
                + "       warpoints AS WarPoints FROM characters WHERE deleted = 0 AND warpoints > 0 ORDER BY warpoints DESC, name ASC LIMIT ?",
                limit);
        }

        /// <summary>
        /// Zeroes war points on every row, tombstoned ones included, writing only the rows that
        /// hold a nonzero value.
        /// </summary>
        public void ResetAllWarPoints()
        {
            connection.Execute("UPDATE characters SET warpoints = 0 WHERE warpoints <> 0");
        }

        // Row shape for the characters table — one column per value,
        // nothing derived in SQL.
        private class CharacterRow
        {
            /// <summary>
            /// Property names must match the aliases in TryLoad's SELECT. ToolbarSet and Online
            /// stay integers here and become booleans only in the CharacterRecord.
            /// </summary>
            public string Name { get; set; }

            public string Account { get; set; }

            public string Class { get; set; }

            public string Race { get; set; }

            public int Side { get; set; }

            public int Alignment { get; set; }

            public int Sex { get; set; }

            public int OriginalSex { get; set; }

            public float X { get; set; }

            public float Y { get; set; }

            public int Level { get; set; }

            public int Trust { get; set; }

            public long Experience { get; set; }

            public int PermHit { get; set; }

            public int PermMana { get; set; }

            public int PermMove { get; set; }

            public int Trains { get; set; }

            public int Health { get; set; }

            public int Mana { get; set; }

            public int Strength { get; set; }

            public int Intelligence { get; set; }

            public int Wisdom { get; set; }

            public int Dexterity { get; set; }

            public int Constitution { get; set; }

            public int Strategy { get; set; }

            public long Gold { get; set; }

            public long Silver { get; set; }

            public int ToolbarSet { get; set; }

            public int WarPoints { get; set; }

            public int EnemiesKilled { get; set; }

            public int LegendsKilled { get; set; }

            public int PlayerKilled { get; set; }

            public int FinalBlows { get; set; }

            public int Raids { get; set; }

            public int PlayerFlags { get; set; }

            public int InvisLevel { get; set; }

            public int ConditionDrunk { get; set; }

            public int ConditionFull { get; set; }

            public int ConditionThirst { get; set; }

            public int ConditionHunger { get; set; }

            public string Guild { get; set; }

            public string Title { get; set; }

            public int Online { get; set; }

            /// <summary>
            /// Held as text in the round-trip form Timestamps writes, and parsed only when copied
            /// into the record.
            /// </summary>
            public string LastSaved { get; set; }
        }
    }

    // Timestamps keeps the UTC round trip in one place. Values are written
    // as round-trip ("o") UTC text and read back with their kind preserved.
    internal static class Timestamps
    {
        /// <summary>
        /// The current time as stored text; Save uses it for last_saved on every write.
        /// </summary>
        public static string Now()
        {
            return Format(DateTime.UtcNow);
        }

        public static string Format(DateTime value)
        {
            // ToUniversalTime treats a value of unspecified kind as local time before converting.
            // The "o" format with invariant culture then gives text that Parse reads back as the
            // same instant.
            return value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        public static DateTime Parse(string text)
        {
            // Null or empty text yields default(DateTime) instead of throwing.
            if (String.IsNullOrEmpty(text))
            {
                return default(DateTime);
            }

            // RoundtripKind keeps the UTC marker from the text, so a value written by Format comes
            // back with kind Utc instead of being shifted to local time.
            return DateTime.Parse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind);
        }
    }
}
