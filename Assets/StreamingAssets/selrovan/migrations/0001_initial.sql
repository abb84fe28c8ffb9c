-- The first schema: every table the SQLite store reads and writes.
-- The store creates its own schema_version table and records this file there.
-- Timestamps are round-trip UTC text. Keys match the ON CONFLICT clauses of the store.

CREATE TABLE accounts (
    name          TEXT    NOT NULL COLLATE NOCASE PRIMARY KEY,
    password_hash TEXT    NOT NULL,
    created       TEXT    NOT NULL,
    last_login    TEXT    NOT NULL,
    banned        INTEGER NOT NULL DEFAULT 0
);

-- A deleted character is a tombstone: the row stays, so its name stays taken.
CREATE TABLE characters (
    name           TEXT    NOT NULL PRIMARY KEY,
    account        TEXT,
    class          TEXT,
    race           TEXT    NOT NULL DEFAULT '',
    side           INTEGER NOT NULL DEFAULT -1,
    alignment      INTEGER NOT NULL DEFAULT -32768,
    sex            INTEGER NOT NULL DEFAULT 0,
    original_sex   INTEGER NOT NULL DEFAULT 0,
    x              REAL    NOT NULL DEFAULT 0,
    y              REAL    NOT NULL DEFAULT 0,
    level          INTEGER NOT NULL DEFAULT 1,
    trust          INTEGER NOT NULL DEFAULT 0,
    experience     INTEGER NOT NULL DEFAULT 0,
    perm_hit       INTEGER NOT NULL DEFAULT 0,
    perm_mana      INTEGER NOT NULL DEFAULT 0,
    perm_move      INTEGER NOT NULL DEFAULT 0,
    trains         INTEGER NOT NULL DEFAULT 0,
    health         INTEGER NOT NULL DEFAULT 0,
    mana           INTEGER NOT NULL DEFAULT 0,
    strength       INTEGER NOT NULL DEFAULT 0,
    intelligence   INTEGER NOT NULL DEFAULT 0,
    wisdom         INTEGER NOT NULL DEFAULT 0,
    dexterity      INTEGER NOT NULL DEFAULT 0,
    constitution   INTEGER NOT NULL DEFAULT 0,
    strategy       INTEGER NOT NULL DEFAULT 0,
    gold           INTEGER NOT NULL DEFAULT 0,
    silver         INTEGER NOT NULL DEFAULT 0,
    guild          TEXT    NOT NULL DEFAULT '',
    title          TEXT    NOT NULL DEFAULT '',
    toolbar_set    INTEGER NOT NULL DEFAULT 0,
    warpoints      INTEGER NOT NULL DEFAULT 0,
    enemies_killed INTEGER NOT NULL DEFAULT 0,
    legends_killed INTEGER NOT NULL DEFAULT 0,
    player_killed  INTEGER NOT NULL DEFAULT 0,
    final_blows    INTEGER NOT NULL DEFAULT 0,
    raids          INTEGER NOT NULL DEFAULT 0,
    player_flags   INTEGER NOT NULL DEFAULT 0,
    invis_level    INTEGER NOT NULL DEFAULT 0,
    cond_drunk     INTEGER NOT NULL DEFAULT 0,
    cond_full      INTEGER NOT NULL DEFAULT 48,
    cond_thirst    INTEGER NOT NULL DEFAULT 48,
    cond_hunger    INTEGER NOT NULL DEFAULT 48,
    online         INTEGER NOT NULL DEFAULT 0,
    last_saved     TEXT,
    deleted        INTEGER NOT NULL DEFAULT 0
);

CREATE INDEX characters_by_account ON characters (account);

-- Worn items (slot = wear slot) and carried items (slot = row slot; container_slot points
-- at the row slot of the holding container, -1 for none). Both share one layout.
CREATE TABLE character_equipment (
    character           TEXT    NOT NULL REFERENCES characters (name),
    slot                INTEGER NOT NULL,
    vnum                INTEGER NOT NULL DEFAULT 0,
    name                TEXT,
    amount              INTEGER NOT NULL DEFAULT 1,
    summoned_health     INTEGER NOT NULL DEFAULT 0,
    summoned_level      INTEGER NOT NULL DEFAULT 0,
    summoned_experience INTEGER NOT NULL DEFAULT 0,
    container_slot      INTEGER NOT NULL DEFAULT -1,
    container_flags     INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (character, slot)
);

CREATE TABLE character_inventory (
    character           TEXT    NOT NULL REFERENCES characters (name),
    slot                INTEGER NOT NULL,
    vnum                INTEGER NOT NULL DEFAULT 0,
    name                TEXT,
    amount              INTEGER NOT NULL DEFAULT 1,
    summoned_health     INTEGER NOT NULL DEFAULT 0,
    summoned_level      INTEGER NOT NULL DEFAULT 0,
    summoned_experience INTEGER NOT NULL DEFAULT 0,
    container_slot      INTEGER NOT NULL DEFAULT -1,
    container_flags     INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (character, slot)
);

CREATE TABLE character_item_cooldowns (
    character    TEXT NOT NULL REFERENCES characters (name),
    category     TEXT NOT NULL,
    cooldown_end REAL NOT NULL DEFAULT 0,
    PRIMARY KEY (character, category)
);

CREATE TABLE character_skills (
    character     TEXT    NOT NULL REFERENCES characters (name),
    name          TEXT    NOT NULL,
    level         INTEGER NOT NULL DEFAULT 0,
    success_rate  REAL    NOT NULL DEFAULT 0,
    cast_time_end REAL    NOT NULL DEFAULT 0,
    cooldown_end  REAL    NOT NULL DEFAULT 0,
    PRIMARY KEY (character, name)
);

CREATE TABLE character_toolbar (
    character TEXT    NOT NULL REFERENCES characters (name),
    slot      INTEGER NOT NULL,
    kind      INTEGER NOT NULL,
    id        TEXT    NOT NULL,
    PRIMARY KEY (character, slot)
);

CREATE TABLE character_trophy (
    character TEXT    NOT NULL REFERENCES characters (name),
    victim    TEXT    NOT NULL,
    kills     INTEGER NOT NULL,
    PRIMARY KEY (character, victim)
);

CREATE TABLE character_buffs (
    character     TEXT    NOT NULL REFERENCES characters (name),
    name          TEXT    NOT NULL,
    level         INTEGER NOT NULL DEFAULT 0,
    buff_time_end REAL    NOT NULL DEFAULT 0,
    PRIMARY KEY (character, name)
);

CREATE TABLE character_quests (
    character TEXT    NOT NULL REFERENCES characters (name),
    name      TEXT    NOT NULL,
    progress  INTEGER NOT NULL DEFAULT 0,
    completed INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (character, name)
);

CREATE TABLE character_affects (
    character      TEXT    NOT NULL REFERENCES characters (name),
    slot           INTEGER NOT NULL,
    affect_where   INTEGER NOT NULL DEFAULT 0,
    type           INTEGER NOT NULL DEFAULT 0,
    level          INTEGER NOT NULL DEFAULT 0,
    time_remaining REAL    NOT NULL DEFAULT 0,
    location       INTEGER NOT NULL DEFAULT 0,
    modifier       INTEGER NOT NULL DEFAULT 0,
    bitvector      INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (character, slot)
);

-- One tally per kingdom.
CREATE TABLE warscore (
    kingdom        INTEGER NOT NULL PRIMARY KEY,
    killed         INTEGER NOT NULL DEFAULT 0,
    lost           INTEGER NOT NULL DEFAULT 0,
    legends_killed INTEGER NOT NULL DEFAULT 0,
    legends_lost   INTEGER NOT NULL DEFAULT 0,
    raids          INTEGER NOT NULL DEFAULT 0,
    been_raided    INTEGER NOT NULL DEFAULT 0
);

-- Window positions, normalised 0..1, per account.
CREATE TABLE account_windows (
    account TEXT NOT NULL,
    window  TEXT NOT NULL,
    x       REAL NOT NULL DEFAULT 0,
    y       REAL NOT NULL DEFAULT 0,
    PRIMARY KEY (account, window)
);

CREATE TABLE account_bank (
    account TEXT    NOT NULL PRIMARY KEY,
    gold    INTEGER NOT NULL DEFAULT 0,
    silver  INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE account_bank_items (
    account   TEXT    NOT NULL,
    slot      INTEGER NOT NULL,
    vnum      INTEGER NOT NULL DEFAULT 0,
    name      TEXT    NOT NULL DEFAULT '',
    condition INTEGER NOT NULL DEFAULT 100,
    PRIMARY KEY (account, slot)
);

-- expires_at is NULL for a permanent ban.
CREATE TABLE bans (
    kind       INTEGER NOT NULL,
    subject    TEXT    NOT NULL,
    reason     TEXT    NOT NULL DEFAULT '',
    set_by     TEXT    NOT NULL DEFAULT '',
    authority  INTEGER NOT NULL DEFAULT 0,
    set_at     TEXT    NOT NULL DEFAULT '',
    expires_at TEXT,
    PRIMARY KEY (kind, subject)
);

-- id is the rowid, read back through last_insert_rowid().
CREATE TABLE reports (
    id         INTEGER PRIMARY KEY,
    kind       INTEGER NOT NULL DEFAULT 0,
    char_name  TEXT    NOT NULL DEFAULT '',
    account    TEXT    NOT NULL DEFAULT '',
    level      INTEGER NOT NULL DEFAULT 0,
    class_name TEXT    NOT NULL DEFAULT '',
    race_name  TEXT    NOT NULL DEFAULT '',
    kingdom    INTEGER NOT NULL DEFAULT 0,
    x          REAL    NOT NULL DEFAULT 0,
    y          REAL    NOT NULL DEFAULT 0,
    build      TEXT    NOT NULL DEFAULT '',
    body       TEXT    NOT NULL,
    filed      TEXT    NOT NULL DEFAULT ''
);
