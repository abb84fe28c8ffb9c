/*
 * Result records for filling and pouring drinks, using wands, and shop listings, plus a stack of
 * one item with its count. The refusal-bearing results share one pattern: a Refused flag with a
 * Message, and ActLines for the action itself.
 */
using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;

namespace SelroVan.Rules.Items
{
    public struct FillResult
    {
        public bool Refused;
        public string Message;
        public List<ActLine> Lines;
        public Item Vessel;
        public Item Fountain;
    }

    public struct ItemStack
    {
        public Item Item;
        public int Count;
    }

    public struct PourResult
    {
        public bool Refused;
        public string Message;
        public List<ActLine> Lines;
        public Item From;
        public Item Into;
        public Character For;
    }

    /// <summary>
    /// Price is a long while Count and Level are ints. Endless marks a row whose count is not
    /// limited.
    /// </summary>
    public struct ShopRow
    {
        public int Handle;
        public string Display;
        public string Detail;
        public long Price;
        public int Count;
        public bool Endless;
        public int Level;
        public int Vnum;
        public int Type;
    }

    /// <summary>
    /// One wand use can record several spell casts and several skills learned, along with whether
    /// the item was spent or destroyed.
    /// </summary>
    public struct WandResult
    {
        public bool Refused;
        public string Message;
        public List<ActLine> Lines;
        public Item Item;
        public Character Victim;
        public Item TargetObject;
        public bool Spent;
        public bool Destroyed;
        public bool Invoked;
        public List<ItemCastResult> Casts;
        public List<SkillLearned> Learned;
        public int Beats;
        public string Skill;
    }
}
