using SelroVan.Rules;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelroVan.Game
{
    /// <summary>
    /// Scenery, as the spawner's own network object.
    ///
    /// A decor piece needs no interpolation and no rotation -- it holds
    /// still -- so plain SyncVars are all it gets.
    /// </summary>
    public class DecorView : NetworkBehaviour
    {
        /// <summary>
        /// The hook repaints on clients when the art key changes after spawn; OnStartClient covers
        /// the first arrival.
        /// </summary>
        [SyncVar(hook = nameof(OnArtKeyChanged))] public string ArtKey;
        [SyncVar] public int RoomVnum;
        /// <summary>
        /// Only x and y are synced; the depth comes from the prefab placement, and the hook keeps
        /// the current z.
        /// </summary>
        [SyncVar(hook = nameof(OnSpotChanged))] public Vector2 Spot;

        // The setters Mirror's weaver writes for each [SyncVar]: the field is set, and the hook
        // a SyncVar names is called when the value changed.
        public string NetworkArtKey
        {
            get { return ArtKey; }
            set
            {
                string old = ArtKey;
                ArtKey = value;
                if (old != value) OnArtKeyChanged(old, value);
            }
        }
        public int NetworkRoomVnum { get { return RoomVnum; } set { RoomVnum = value; } }
        public Vector2 NetworkSpot
        {
            get { return Spot; }
            set
            {
                Vector2 old = Spot;
                Spot = value;
                if (old != value) OnSpotChanged(old, value);
            }
        }

        /// <summary>Frames per second an animated piece of decor plays at.</summary>
        public const float DecorFrameRate = 8f;

        /// <summary>
        /// Where the piece was placed. Applied when it arrives, so a client's
        /// copy stands where the server put it.
        /// </summary>
        void OnSpotChanged(Vector2 _, Vector2 to) => transform.position = new Vector3(to.x, to.y, transform.position.z);

        /// <summary>
        /// Both old and new values are ignored; Apply rereads ArtKey.
        /// </summary>
        void OnArtKeyChanged(string _, string __) => Apply();

        /// <summary>
        /// Repaints the piece when the season turns, where its art is seasonal.
        /// The library says what changed (DecorArtLibrary.SeasonChanged), so a
        /// piece does not have to be found in the scene to change with it.
        /// </summary>
        void OnEnable()
        {
            // Subscribed while enabled and removed in OnDisable, so a destroyed piece leaves no
            // handler behind on the static event.
            DecorArtLibrary.SeasonChanged += Apply;
        }

        void OnDisable()
        {
            DecorArtLibrary.SeasonChanged -= Apply;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            Apply();
        }

        /// <summary>
        /// Paints the piece, and plays or stops its animation when its art
        /// is one.
        ///
        /// Off the catalogue, not off its file: whether a piece animates is
        /// the game's decision (DecorArtLibrary).
        /// </summary>
        void Apply()
        {
            Sprite still = DecorArtLibrary.SpriteFor(ArtKey);
            // Returning here leaves any previous sprite and animation in place.
            if (still == null) return; // no art, and nothing animates it

            var view = GetComponentInChildren<SpriteRenderer>();
            if (view == null) return;
            view.sprite = still;

            Sprite[] clip = DecorArtLibrary.ClipFor(ArtKey);
            var animation = GetComponent<AnimatedSprite>();

            if (clip == null)
            {
                // A piece whose art is no longer animated keeps its component but stopped, showing
                // the still.
                if (animation != null) animation.Stop();
                return;
            }

            // Added lazily so still decor carries no animation component.
            if (animation == null) animation = gameObject.AddComponent<AnimatedSprite>();
            animation.Play(view, clip, DecorFrameRate);
        }
    }

    /// <summary>
    /// What a piece of gear does to the wearer's picture:
    ///
    ///   HEAD: the helmet is a sprite OVERLAY, drawn over the base head art.
    ///
    ///   CHEST: the chest piece is an OUTFIT that replaces the whole base
    ///   body sheet.
    /// </summary>
    public static class ShowableSlots
    {
        /// <summary>
        /// Every slot other than Chest, including None, counts as an overlay.
        /// </summary>
        public static AppearanceKind KindOf(ShowableSlot slot)
            => slot == ShowableSlot.Chest ? AppearanceKind.Outfit : AppearanceKind.Overlay;

        /// <summary>
        /// The worn location that drives each showable slot's art: the helmet
        /// for the head, the body for the chest. None for any other slot.
        /// </summary>
        public static WearLocation DriverFor(ShowableSlot slot) => slot switch
        {
            ShowableSlot.Head => WearLocation.Head,
            ShowableSlot.Chest => WearLocation.Body,
            _ => WearLocation.None,
        };

        /// <summary>
        /// Every worn location the slot covers, driver included: a chest piece
        /// covers the arms, waist and wrists as well as the body.
        /// </summary>
        public static WearLocation[] Covers(ShowableSlot slot) => slot switch
        {
            ShowableSlot.Head => new[] { WearLocation.Head },
            ShowableSlot.Chest => new[] { WearLocation.Body, WearLocation.Arms, WearLocation.Waist, WearLocation.WristRight, WearLocation.WristLeft },
            _ => System.Array.Empty<WearLocation>(),
        };

        /// <summary>
        /// The showable slot a worn location belongs to: the first slot, in
        /// draw order, whose <see cref="Covers"/> holds it. None when no slot
        /// covers it.
        /// </summary>
        public static ShowableSlot RegionOf(WearLocation worn)
        {
            // Draw order decides which slot wins when two slots cover the same location.
            foreach (ShowableSlot slot in InDrawOrder)
            {
                foreach (var location in Covers(slot))
                {
                    if (location == worn) return slot;
                }
            }
            return ShowableSlot.None;
        }

        /// <summary>
        /// Whether this worn location is the driver of the showable slot it
        /// belongs to. None never drives.
        /// </summary>
        public static bool Drives(WearLocation worn)
            => worn != WearLocation.None && DriverFor(RegionOf(worn)) == worn;

        /// <summary>
        /// Bottom up: chest first, then head, so whatever is drawn later
        /// paints over what was drawn before it.
        /// </summary>
        public static readonly ShowableSlot[] InDrawOrder = { ShowableSlot.Chest, ShowableSlot.Head };
    }

    /// <summary>
    /// One wardrobe-catalogued appearance: the number a player used to claim it, the slot it
    /// shows in, and the spritesheet layer name that slot opens. Slot and Layer are captured
    /// here so the drawer never asks the catalogue twice.
    /// </summary>
    public readonly struct Appearance
    {
        /// <summary>
        /// Zero only in the default struct, since ReadWardrobe rejects id 0.
        /// </summary>
        public readonly int Id;
        public readonly ShowableSlot Slot;
        public readonly string Layer;

        public Appearance(int id, ShowableSlot slot, string layer)
        {
            Id = id;
            Slot = slot;
            // A null layer becomes "", which makes Exists false.
            Layer = layer ?? "";
        }

        /// <summary>Whether there is one (a default struct is the "no entry" answer).</summary>
        public bool Exists => !string.IsNullOrEmpty(Layer);
    }

    /// <summary>
    /// The catalogue of which appearance an item shows when worn: the wardrobe
    /// (appearance id, slot, layer) and the item assignments (item vnum,
    /// appearance id), each read from its own list file.
    ///
    /// Id 0 is what every caller uses to mean "unclaimed". Nothing has art in
    /// <see cref="Drawn"/> yet, so every showable slot keeps drawing its base
    /// art until some does.
    /// </summary>
    public static class EquipmentAppearances
    {
        /// <summary>
        /// The override layer keys that have art on this machine. Empty: the
        /// work sits ready for the day something draws it.
        /// </summary>
        public static readonly string[] Drawn = System.Array.Empty<string>();

        /// <summary>The appearance number that means "draw nothing", and the catalogue's sentinel.</summary>
        public const int None = 0;

        /// <summary>
        /// These names appear only in problem messages; the caller supplies the file text.
        /// </summary>
        public const string WardrobeFileName = "wardrobe.lst";
        public const string AppearancesFileName = "appearances.lst";

        private static readonly System.Collections.Generic.Dictionary<int, Appearance> wardrobe
            = new System.Collections.Generic.Dictionary<int, Appearance>();

        /// <summary>
        /// Item vnum to appearance id; 0 is stored for rows that explicitly claim nothing.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> byItem
            = new System.Collections.Generic.Dictionary<int, int>();

        /// <summary>Whether an override layer has art on this machine.</summary>
        public static bool IsDrawn(string layerKey)
            => !string.IsNullOrEmpty(layerKey) && System.Linq.Enumerable.Contains(Drawn, layerKey, System.StringComparer.Ordinal);

        /// <summary>The art overlay key for a sized layer, or "" when there is no
        /// layer ("draw nothing").</summary>
        public static string OverlayKey(string layer, SelroVan.Rules.Size size)
            => string.IsNullOrEmpty(layer) ? "" : layer + "_" + size.ToString().ToLowerInvariant();

        /// <summary>
        /// For example body key "human" and outfit "robe" give "human_robe"; an empty part gives
        /// "".
        /// </summary>
        public static string OutfitKey(string bodyKey, string outfit)
            => string.IsNullOrEmpty(bodyKey) || string.IsNullOrEmpty(outfit) ? "" : bodyKey + "_" + outfit;

        // ---------- the catalogue ----------

        /// <summary>How many wardrobe entries have been read.</summary>
        public static int Count => wardrobe.Count;

        /// <summary>How many item rows are claimed at all.</summary>
        public static int Assignments => byItem.Count;

        public static void Clear()
        {
            // Both tables go together, since assignments are only checked against the wardrobe
            // when read.
            wardrobe.Clear();
            byItem.Clear();
        }

        /// <summary>
        /// Reads wardrobe.lst's rows (`&lt;id&gt; &lt;slot&gt; &lt;layer&gt;`) into the catalogue: an id,
        /// the showable slot it shows in, and the name of its spritesheet layer. Each
        /// problem is passed on rather than thrown, because one bad row must not cost the
        /// rest of the file.
        /// </summary>
        public static void ReadWardrobe(string text, System.Collections.Generic.List<string> problems = null)
        {
            foreach (var (words, number) in Lines(text))
            {
                // Words after the third are ignored.
                if (words.Length < 3 || !int.TryParse(words[0], out int id))
                {
                    problems?.Add($"{WardrobeFileName} line {number}: expected `<id> <slot> <layer>`, " +
                                  $"got '{string.Join(" ", words)}'.");
                    continue;
                }

                // Checked before the slot so a 0 row reports why it is refused rather than a slot
                // error.
                if (id == None)
                {
                    problems?.Add($"{WardrobeFileName} line {number}: {None} is the id that means " +
                                  "\"nothing to draw\" and cannot be catalogued.");
                    continue;
                }

                // IsDefined rejects numeric words that parse to no named slot; None is refused as
                // well.
                if (!TryParseSlot(words[1], out ShowableSlot slot) || slot == ShowableSlot.None)
                {
                    problems?.Add($"{WardrobeFileName} line {number}: '{words[1]}' is not a showable " +
                                  "slot. There are three -- head, chest, legs.");
                    continue;
                }

                // The first row for an id stays; later duplicates are reported, not merged.
                if (wardrobe.ContainsKey(id))
                {
                    problems?.Add($"{WardrobeFileName} line {number}: appearance {id} is already " +
                                  "catalogued. The first wins, as everywhere else here.");
                    continue;
                }

                // The layer is taken verbatim, case included, since IsDrawn compares ordinally.
                wardrobe[id] = new Appearance(id, slot, words[2]);
            }
        }

        /// <summary>The showable slot a wardrobe word names, by its own spelling, case-insensitive.</summary>
        private static bool TryParseSlot(string word, out ShowableSlot slot)
            => System.Enum.TryParse<ShowableSlot>(word, ignoreCase: true, out slot)
               && System.Enum.IsDefined(typeof(ShowableSlot), slot);

        /// <summary>
        /// Reads appearances.lst's rows (`&lt;vnum&gt; &lt;id&gt;`) onto the catalogue, which has to be read
        /// first: a row naming an id nothing in wardrobe.lst answers to is reported and skipped.
        /// </summary>
        public static void ReadAssignments(string text, System.Collections.Generic.List<string> problems = null)
        {
            foreach (var (words, number) in Lines(text))
            {
                // Extra words after the id are ignored.
                if (words.Length < 2 || !int.TryParse(words[0], out int vnum) || !int.TryParse(words[1], out int id))
                {
                    problems?.Add($"{AppearancesFileName} line {number}: expected `<vnum> <id>`, " +
                                  $"got '{string.Join(" ", words)}'.");
                    continue;
                }

                // Assignments are checked against the wardrobe as it stands, so reading this
                // before ReadWardrobe rejects every nonzero row.
                if (id != None && !wardrobe.ContainsKey(id))
                {
                    problems?.Add($"{AppearancesFileName} line {number}: item {vnum} is assigned " +
                                  $"appearance {id}, which is not in {WardrobeFileName}.");
                    continue;
                }

                // Unlike the wardrobe, a later row for the same vnum replaces an earlier one.
                byItem[vnum] = id; // 0 here is an explicit "no claim", and the row wins over nothing
            }
        }

        /// <summary>The appearance claimed for an item vnum, or None (0).</summary>
        public static int IdForItem(int itemVnum)
            => byItem.TryGetValue(itemVnum, out int id) ? id : None;

        /// <summary>The catalogue's entry for an id, or the default struct — whose
        /// <see cref="Appearance.Exists"/> is false — for 0 or anything wardrobe.lst never named.</summary>
        public static Appearance Get(int id)
            => wardrobe.TryGetValue(id, out Appearance found) ? found : default;

        /// <summary>
        /// The art overlay an appearance ID opens, for the slots whose art is an OVERLAY on
        /// the wearer's body — null when the ID has nothing to draw there: no ID, an unknown
        /// one, one whose slot is an OUTFIT instead (see ShowableSlots.KindOf), or one there
        /// is no art for under this size.
        /// </summary>
        public static string OverlayFor(int id, SelroVan.Rules.Size size)
        {
            if (id == None) return null;
            Appearance appearance = Get(id);
            if (!appearance.Exists || ShowableSlots.KindOf(appearance.Slot) != AppearanceKind.Overlay)
                return null;

            string key = OverlayKey(appearance.Layer, size);
            // Drawn is empty, so this returns null for every id until art is listed there.
            return IsDrawn(key) ? key : null;
        }

        /// <summary>
        /// The outfit sheet an appearance ID opens, for a slot whose art IS the
        /// wearer's body (the body/chest slot -- see ShowableSlots.KindOf) --
        /// null when the ID has nothing to draw there: no ID, an unknown one,
        /// one whose slot is an OVERLAY instead, or one there is no outfit art
        /// for on this machine. The outfit sheet REPLACES the base body sheet
        /// rather than compositing on top of it.
        /// </summary>
        public static string OutfitFor(int id, string bodyKey)
        {
            if (id == None) return null;
            Appearance appearance = Get(id);
            if (!appearance.Exists || ShowableSlots.KindOf(appearance.Slot) != AppearanceKind.Outfit)
                return null;

            string key = OutfitKey(bodyKey, appearance.Layer);
            // The outfit check goes to BodySheets, not Drawn, so outfits can draw while overlays
            // cannot.
            return BodySheets.IsDrawn(key) ? key : null;
        }

        /// <summary>
        /// The appearance claimed by the item worn at this showable slot's
        /// driver location, or 0. Shared by <see cref="BodyKeyFor"/> and
        /// <see cref="LayersFor"/>.
        /// </summary>
        private static int IdWornAt(SelroVan.Rules.Character character, ShowableSlot slot)
            => character?.AppearanceVnumAt(ShowableSlots.DriverFor(slot)) is { } worn and not 0
                ? IdForItem(worn)
                : None;

        /// <summary>
        /// The body sheet a character is drawn with: the outfit its worn chest
        /// piece opens, or the base body sheet when that opens none.
        /// </summary>
        public static string BodyKeyFor(SelroVan.Rules.Character character)
        {
            string baseKey = BodySheets.KeyFor(character);
            // The base key is taken first, even for a null character.
            if (character == null) return baseKey;
            return OutfitFor(IdWornAt(character, ShowableSlot.Chest), baseKey) ?? baseKey;
        }

        /// <summary>
        /// Which overlay layers, in draw order, a character's own gear opens
        /// right now: only the overlay kinds -- never the chest/outfit kind,
        /// which REPLACES the body sheet outright (see ShowableSlots.KindOf)
        /// and so must not also be drawn as an overlay on top of itself.
        /// Empty when nothing drivable is worn or what is worn has no art for
        /// this size.
        /// </summary>
        public static System.Collections.Generic.List<string> LayersFor(SelroVan.Rules.Character character)
        {
            var layers = new System.Collections.Generic.List<string>();
            if (character == null) return layers;

            foreach (ShowableSlot kind in ShowableSlots.InDrawOrder)
            {
                // Chest is skipped here because BodyKeyFor already draws it as the body sheet.
                if (ShowableSlots.KindOf(kind) != AppearanceKind.Overlay) continue;

                string key = OverlayFor(IdWornAt(character, kind), character.Size);
                if (key != null) layers.Add(key);
            }
            return layers;
        }

        /// <summary>
        /// Lines with their comments taken off: `#` to end of line, blanks
        /// skipped, numbers counted the way an editor counts them. Split(' ') would leave empty
        /// words behind a double space; rows here are columns, not free text.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<(string[] words, int number)> Lines(string text)
        {
            if (text == null) yield break;

            // Windows line endings are normalised so line numbers and trailing characters match an
            // editor's view.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Anything after # is dropped, so a layer name cannot contain one.
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0) continue;
                // Line numbers count from 1 and include blank and comment lines.
                yield return (line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries), i + 1);
            }
        }
    }
}
