using System;
using Mirror;

namespace SelroVan.Net
{
    /// <summary>
    /// Wire types for the in-game section of the session protocol
    /// (see `docs/thin-client-architecture.md` §5): typed commands and their responses,
    /// character-sheet queries, and the client→server requests that drive gameplay
    /// (training, the skillbook, toolbar assignment) and persist per-character UI state
    /// — the C# port of the game half of `server/node-mirror/protocol.js`.
    /// </summary>
    public struct CommandRequest : NetworkMessage
    {
        /// <summary>One raw MUD command line, as typed by the player.</summary>
        public string Line;
    }

    /// <summary>
    /// Target is an index, so client and server must agree on the ordering of training targets.
    /// </summary>
    public struct TrainRequest : NetworkMessage
    {
        /// <summary>Index of the training target.</summary>
        public int Target;
    }

    /// <summary>Asks for what the character carries; answered with an InventoryResponse.</summary>
    public struct InventoryRequest : NetworkMessage
    {
    }

    /// <summary>
    /// Weight and Count are current totals against MaxWeight and MaxCount; Gold and Silver are long
    /// so large balances do not overflow.
    /// </summary>
    public struct InventoryResponse : NetworkMessage
    {
        public InventoryItemRow[] Items;
        public long Gold;
        public long Silver;
        public int Weight;
        public int MaxWeight;
        public int Count;
        public int MaxCount;
    }

    public struct InventoryItemRow
    {
        /// <summary>
        /// Handle is the item identity reused by the equip, store and drop requests.
        /// </summary>
        public int Handle;
        /// <summary>
        /// Nesting depth of the row, so items inside a container list after it with a greater
        /// depth.
        /// </summary>
        public int Depth;
        public int Group;            // OPC group: 0 none, 1 Sheath, 2 Overhead, 3 Slung, 4 Back, 5 Quiver
        public bool IsContainer;
        public bool CanEquip;
        public string Display;
        public string Detail;
        public int Vnum;
        public int Type;
    }

    public struct InventoryEquipRequest : NetworkMessage
    {
        public int Handle;
    }

    public struct InventoryUnequipRequest : NetworkMessage
    {
        /// <summary>
        /// Unequip is addressed by slot, not by item handle, matching EquipmentSlotRow.Slot.
        /// </summary>
        public int Slot;
    }

    /// <summary>Asks for what the character wears; answered with an EquipmentResponse.</summary>
    public struct EquipmentRequest : NetworkMessage
    {
    }

    public struct EquipmentResponse : NetworkMessage
    {
        public EquipmentSlotRow[] Worn;
    }

    public struct EquipmentSlotRow
    {
        public int Slot;
        public string Display;
        public int Vnum;
        public int Type;
        public string Detail;        // gear-class qualifier (daggers, maces/staves/whips, shields) or "Missile"/"Melee"
    }

    /// <summary>Asks for the attribute sheet; answered with an AttributeResponse.</summary>
    public struct AttributeRequest : NetworkMessage
    {
    }

    public struct AttributeResponse : NetworkMessage
    {
        public string Name;
        public string ClassName;              // trade display, for the attribute sheet
        public string RaceName;               // racial display, for the strategy line
        public string Kingdom;                // transliterated save value
        /// <summary>
        /// A Legend at rating 5 is sent as 65.
        /// </summary>
        public int Level;                     // tier display value (Legend = 60 + rating)
        public int PlayedHours;

        public int Health;
        public int MaxHealth;
        public int Mana;
        public int MaxMana;
        public int Stamina;
        public int MaxStamina;

        /// <summary>
        /// Each stat array holds eight entries in the same stat order, so index i refers to one
        /// stat in all three.
        /// </summary>
        public int[] BaseStats;               // training pips, eight stats, 0–5
        public int[] CurrentStats;            // current values
        public int[] TrainableTo;             // per-stat ceilings at the current trains count

        public int HitRoll;
        public int DamRoll;

        public int CarriedWeight;
        public int CarryCapacity;

        public long Gold;
        public long Silver;

        public int Trains;
        public int Wimpy;

        public long Experience;
        public long ExperienceToLevel;
        /// <summary>
        /// When false there is no next level and ExperienceToLevel carries no target.
        /// </summary>
        public bool HasNextLevel;

        public int WarPoints;
        public int EnemiesKilled;
        public int LegendsKilled;
        public int PlayerKilled;
        public int FinalBlows;
        public int Raids;

        public bool TrainerNear;
    }

    public struct ScoreBarRow
    {
        public string Label;
        /// <summary>
        /// With Max at 0 the bar shows a fixed number, so Percent may fall outside 0–100.
        /// </summary>
        public int Percent;                   // bar fill, 0–100 (or a z-score ×10 where Max==0)
        public int Value;                     // faint stat number beside the bar
        public int Max;                       // bar scale ceiling, 0 = fixed ×/% number readout
    }

    /// <summary>Asks for the score sheet; answered with a ScoreResponse.</summary>
    public struct ScoreRequest : NetworkMessage
    {
    }

    public struct ScoreResponse : NetworkMessage
    {
        public string Strategy;               // two-line trade strategy + racial ability, '\n'-joined
        public ScoreBarRow[] Offense;
        public ScoreBarRow[] Defense;
        public ArmourRow[] Armour;
    }

    public struct ArmourRow
    {
        public string Category;
        public string Description;
        public int Percent;
        public int ArmourClass;
    }

    /// <summary>Asks for the war window; answered with a WarResponse.</summary>
    public struct WarRequest : NetworkMessage
    {
    }

    public struct WarResponse : NetworkMessage
    {
        /// <summary>
        /// Each WarLedgerRow.Values entry lines up by index with this array.
        /// </summary>
        public string[] KingdomNames;         // column order, transliterated save values
        public WarLedgerRow[] Ledger;
        public WarLeaderRow[] Leaders;
    }

    public struct WarLedgerRow
    {
        public string Label;
        /// <summary>
        /// One value per kingdom, in KingdomNames order.
        /// </summary>
        public int[] Values;
    }

    public struct WarLeaderRow
    {
        public int Rank;
        public string Name;
        public string Race;
        public string Kingdom;
        public int Level;
        public int WarPoints;
    }

    public struct FeedbackRequest : NetworkMessage
    {
        /// <summary>0 Bug, 1 Typo, 2 Suggestion.</summary>
        public int Kind;
        public string Body;
    }

    public struct FeedbackResponse : NetworkMessage
    {
        /// <summary>
        /// Echoes the request's Kind; Id is the stored feedback entry.
        /// </summary>
        public int Kind;
        public long Id;
    }

    /// <summary>Asks for the skills the character can use; answered with a SkillbookResponse.</summary>
    public struct SkillbookRequest : NetworkMessage
    {
    }

    public struct SkillbookResponse : NetworkMessage
    {
        public SkillbookRow[] Skills;
    }

    public struct SkillbookRow
    {
        public string Id;
        public string Label;
        public int Percent;
        /// <summary>
        /// A zero here marks a passive skill rather than a free spell.
        /// </summary>
        public int Mana;                      // 0 for passive skills
        public bool IsSpell;
    }

    public struct ToolbarSetRequest : NetworkMessage
    {
        /// <summary>
        /// The server resolves Id against the skill or item space chosen by Kind.
        /// </summary>
        public int Slot;
        public int Kind;  // ShortcutKind
        public string Id;
    }

    public struct ToolbarMoveRequest : NetworkMessage
    {
        /// <summary>
        /// Both are toolbar slot indices, as in ToolbarSetRequest.Slot.
        /// </summary>
        public int From;
        public int To;
    }

    /// <summary>Asks for the account's saved panel positions; answered with a WindowLayoutResponse.</summary>
    public struct WindowLayoutRequest : NetworkMessage
    {
    }

    /// <summary>Saved panel positions (window name → normalised 0..1 top-left).</summary>
    public struct WindowLayoutResponse : NetworkMessage
    {
        public WindowPlacement[] Windows;
    }

    public struct WindowPlacement
    {
        public string Window;
        /// <summary>
        /// Normalised 0..1 so a layout survives a change of screen resolution.
        /// </summary>
        public float X;
        public float Y;
    }

    /// <summary>A panel was dragged onto a new spot; the server persists it.</summary>
    public struct WindowMovedRequest : NetworkMessage
    {
        public string Window;
        public float X;
        public float Y;
    }

    public struct InventoryStoreRequest : NetworkMessage
    {
        /// <summary>
        /// The item to store, referring to InventoryItemRow.Handle.
        /// </summary>
        public int Handle;
        /// <summary>Container to store into; 0 = stow in the first container with room.</summary>
        public int ContainerHandle;
    }

    public struct InventoryDropRequest : NetworkMessage
    {
        public int Handle;
    }
}
