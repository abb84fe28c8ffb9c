/*
 * Builds the scenery editor's interface in code and turns mouse clicks into editing commands sent
 * through the local player's WorldEditInput. Build creates the host object, Construct lays out the
 * corner button, the panel and the palette above it, and a second Awake then wires the buttons, so
 * Construct has to run before that Awake. Each frame Update re-finds the local player's input,
 * subscribes Say to its Reported event and shows the corner only while editing is allowed. While a
 * mode is active, a left click outside any UI becomes a world point, and the current mode sends
 * that point to one command. The mode, the carried decoration or floor object, and the chosen tab
 * and art key are shared by the click handlers and are reset together by Choose.
 */
using SelroVan.Game;
using SelroVan.Rules;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// Off leaves clicks to the game; each other value sends a left click in Update to one click
    /// handler or to the mask command.
    /// </summary>
    public enum WorldEditMode
    {
        Off,

        Move,

        Delete,

        Create,

        Item,

        Mask
    }

    /// <summary>
    /// The in-game editor for the scenery: a corner button that opens a panel for moving, deleting and
    /// creating decorations, moving objects lying on the floor, and painting cells as wall or floor.
    /// The commands themselves live on <see cref="WorldEditInput"/>; this is only their buttons.
    /// </summary>
    [AddComponentMenu("SelroVan/World Editor Window")]
    public class WorldEditorWindow : MonoBehaviour
    {
        public const float ButtonSize = 44f;

        public const float ButtonMargin = 12f;

        /// <summary>
        /// Height of the corner button's bottom edge above the parent's bottom edge, since the
        /// button's pivot is its bottom-right corner.
        /// </summary>
        public const float ButtonLift = 64f;

        public const float PanelWidth = 420f;

        public const float PanelHeight = 176f;

        public const float PaletteHeight = 260f;

        public const float Padding = 10f;

        public const float RowHeight = 26f;

        public const float SwatchSize = 44f;

        [SerializeField]
        private RectTransform corner;

        [SerializeField]
        private RectTransform panel;

        [SerializeField]
        private RectTransform modeRow;

        [SerializeField]
        private RectTransform palette;

        [SerializeField]
        private RectTransform tabRow;

        [SerializeField]
        private RectTransform swatches;

        [SerializeField]
        private TextMeshProUGUI status;

        [SerializeField]
        private Button opener;

        [SerializeField]
        private Button moveButton;

        [SerializeField]
        private Button deleteButton;

        [SerializeField]
        private Button createButton;

        [SerializeField]
        private Button itemButton;

        [SerializeField]
        private Button maskButton;

        [SerializeField]
        private Button wallButton;

        [SerializeField]
        private Button revertButton;

        [SerializeField]
        private Button saveButton;

        [SerializeField]
        private Button passableButton;

        [SerializeField]
        private TMP_FontAsset font;

        [SerializeField]
        private Sprite frameArt;

        [SerializeField]
        private Sprite buttonArt;

        [SerializeField]
        private Sprite iconArt;

        [SerializeField]
        private float fontSize = 13f;

        /// <summary>
        /// Mode buttons use text two points smaller than the base size, so 11 with the default of
        /// 13.
        /// </summary>
        private float ModeFont => fontSize - 2f;

        /// <summary>
        /// Written only by Choose, which also drops anything being carried and updates
        /// WorldEditInput.Editing on every change.
        /// </summary>
        private WorldEditMode mode;

        /// <summary>
        /// Set by the first Move click and consumed by the second; it is cleared by mode changes,
        /// Revert and OnDisable.
        /// </summary>
        private DecorView carrying;

        /// <summary>
        /// The floor object picked up by the first Item click; the second Item click sends it to
        /// the clicked point.
        /// </summary>
        private GroundItemTag carryingItem;

        /// <summary>
        /// The input whose Reported event currently feeds Say; Hook replaces it so that only one
        /// subscription exists at a time.
        /// </summary>
        private WorldEditInput listening;

        /// <summary>
        /// The art key picked from the swatches; ClickCreate refuses to place anything while it is
        /// null or empty. Mode changes and tab switches keep it.
        /// </summary>
        private string chosenKey;

        /// <summary>
        /// The open palette tab; DrawTabs fills it with the first tab when it is still empty.
        /// </summary>
        private string chosenTab;

        /// <summary>
        /// Which way Mask clicks paint; the wall button's caption and the status line follow it.
        /// </summary>
        private bool paintingWall = true;

        /// <summary>
        /// When true, DrawSwatches skips entries whose passable flag is false.
        /// </summary>
        private bool passableOnly;

        /// <summary>
        /// Looked up again on every access, so there is no cached reference to go stale; it is null
        /// until a local player exists, which is why callers use ?. or check for null.
        /// </summary>
        private static WorldEditInput Input => NetworkClient.localPlayer == null
            ? null
            : NetworkClient.localPlayer.GetComponent<WorldEditInput>();

        /// <summary>
        /// Creates the window entirely from code: a new RectTransform child of parent receives this
        /// component, its font and art, then its hierarchy, and only after that its button wiring.
        /// </summary>
        public static WorldEditorWindow Build(Transform parent, TMP_FontAsset font, float fontSize = 13f,
            Sprite frameArt = null, Sprite buttonArt = null, Sprite iconArt = null)
        {
            GameObject host = new GameObject("World Editor", typeof(RectTransform));
            host.transform.SetParent(parent, false);

            WorldEditorWindow window = host.AddComponent<WorldEditorWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            window.buttonArt = buttonArt;
            window.iconArt = iconArt;
            // This has to come before the second Awake. Wire, Fit, DrawTabs and Tint all skip
            // missing objects, so the first Awake changed nothing.
            window.Construct();
            // AddComponent ran Awake before the buttons existed.
            window.Awake();
            return window;
        }

        private void Construct()
        {
            RectTransform self = UiFactory.Stretch((RectTransform)transform);

            BuildCorner(self);
            BuildPanel(self);

            // Both start hidden: Update shows the corner once the local player may edit, and the
            // corner button shows the panel.
            panel.gameObject.SetActive(false);
            corner.gameObject.SetActive(false);
        }

        /// <summary>
        /// The corner button the panel grows out of.
        /// </summary>
        private void BuildCorner(RectTransform self)
        {
            corner = UiFactory.Rect("World Editor Button", self);
            // A bottom-right anchor and pivot put the button 12 units in from the right edge and
            // 64 up from the bottom.
            corner.anchorMin = corner.anchorMax = new Vector2(1f, 0f);
            corner.pivot = new Vector2(1f, 0f);
            corner.anchoredPosition = new Vector2(-ButtonMargin, ButtonLift);
            corner.sizeDelta = new Vector2(ButtonSize, ButtonSize);

            // Icon art is drawn untinted in white; without it the button uses the plain control
            // colour and gets an "E" label.
            Image look = UiFactory.Panel(corner, iconArt != null ? Color.white : UiFactory.Control, iconArt);
            opener = corner.gameObject.AddComponent<Button>();
            opener.targetGraphic = look;

            if (iconArt == null)
            {
                UiFactory.Text(corner, font, fontSize, "E", TextAlignmentOptions.Center);
            }
        }

        private void BuildPanel(RectTransform self)
        {
            panel = UiFactory.Rect("Panel", self);
            panel.anchorMin = panel.anchorMax = new Vector2(1f, 0f);
            panel.pivot = new Vector2(1f, 0f);
            // 116 is ButtonLift 64 plus ButtonSize 44 plus 8, so the panel's bottom edge sits 8
            // units above the corner button.
            panel.anchoredPosition = new Vector2(-ButtonMargin, 116f);
            panel.sizeDelta = new Vector2(PanelWidth, PanelHeight);

            UiFactory.Panel(panel, UiFactory.Backing);
            UiFactory.Frame(panel, frameArt);

            UiFactory.Draggable(panel, "worldeditor");

            Place(UiFactory.Text(panel, font, fontSize + 2f, "World scenery", TextAlignmentOptions.Left,
                false).rectTransform, Padding, -Padding, 400f, RowHeight);

            modeRow = UiFactory.Rect("Modes", panel);
            Place(modeRow, Padding, -40f, 400f, 30f);
            UiFactory.Row(modeRow, 4f);
            // The mode buttons are given no click action here; Awake attaches one to each through
            // Wire.
            moveButton = UiFactory.Button(modeRow, font, ModeFont, "Move", null, buttonArt);
            deleteButton = UiFactory.Button(modeRow, font, ModeFont, "Delete", null, buttonArt);
            createButton = UiFactory.Button(modeRow, font, ModeFont, "Create", null, buttonArt);
            itemButton = UiFactory.Button(modeRow, font, ModeFont, "Objects", null, buttonArt);
            maskButton = UiFactory.Button(modeRow, font, ModeFont, "Edges", null, buttonArt);

            // Choose sets this button's visibility to match whether Mask is the mode.
            wallButton = UiFactory.Button(panel, font, fontSize - 1f, WallCaption, null, buttonArt);
            Place((RectTransform)wallButton.transform, Padding, -70f, 400f, RowHeight);

            // The status line that Say writes to, both for this window's messages and for lines
            // from WorldEditInput.Reported. Its height of 1.8 rows leaves room for a wrapped
            // second line.
            status = UiFactory.Text(panel, font, fontSize - 1f, "", TextAlignmentOptions.TopLeft);
            status.textWrappingMode = TextWrappingModes.Normal;
            status.color = UiFactory.Accent;
            Place(status.rectTransform, Padding, -100f, 400f, RowHeight * 1.8f);

            RectTransform footer = UiFactory.Rect("Footer", panel);
            Place(footer, Padding, -140f, 400f, RowHeight);
            UiFactory.Row(footer, 6f);
            // Revert and Save act on the whole world through commands, whatever mode is selected.
            revertButton = UiFactory.Button(footer, font, fontSize, "Revert", null, buttonArt);
            saveButton = UiFactory.Button(footer, font, fontSize, "Save", null, buttonArt);

            BuildPalette();
        }

        private void BuildPalette()
        {
            palette = UiFactory.Rect("Palette", panel);
            palette.anchorMin = palette.anchorMax = new Vector2(0f, 1f);
            // Anchored to the panel's top-left with a bottom-left pivot, so the palette rests on
            // top of the panel, 6 units above it and just as wide.
            palette.pivot = new Vector2(0f, 0f);
            palette.anchoredPosition = new Vector2(0f, 6f);
            palette.sizeDelta = new Vector2(PanelWidth, PaletteHeight);
            UiFactory.Panel(palette, UiFactory.Backing);
            UiFactory.Frame(palette, frameArt);

            tabRow = UiFactory.Rect("Tabs", palette);
            Place(tabRow, Padding, -Padding, 400f, RowHeight);
            UiFactory.Row(tabRow, 4f);

            passableButton = UiFactory.Button(palette, font, fontSize - 1f, PassableCaption, null, buttonArt);
            Place((RectTransform)passableButton.transform, Padding, -40f, 400f, RowHeight);

            swatches = UiFactory.Rect("Swatches", palette);
            const float gridTop = 70f;
            // The grid starts below the tab row and the filter button. It gets 400 by 180 units,
            // which holds 8 columns of 44-unit cells with spacing of 4 (8×44+7×4 = 380) and 3 full
            // rows (3×44+2×4 = 140).
            Place(swatches, Padding, -gridTop, PanelWidth - 2f * Padding, PaletteHeight - gridTop - Padding);
            GridLayoutGroup grid = swatches.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(SwatchSize, SwatchSize);
            grid.spacing = new Vector2(4f, 4f);

            // Hidden until Choose enters Create mode.
            palette.gameObject.SetActive(false);
        }

        /// <summary>
        /// Attaches the click actions, switches button text to one-line auto-sizing, fills the
        /// palette, and tints the mode buttons for the current mode.
        /// </summary>
        private void Awake()
        {
            Wire(opener, Toggle);
            Wire(moveButton, () => Choose(WorldEditMode.Move));
            Wire(deleteButton, () => Choose(WorldEditMode.Delete));
            Wire(createButton, () => Choose(WorldEditMode.Create));
            Wire(itemButton, () => Choose(WorldEditMode.Item));
            Wire(maskButton, () => Choose(WorldEditMode.Mask));
            Wire(wallButton, ToggleWallOrFloor);
            Wire(revertButton, Revert);
            Wire(saveButton, Save);
            Wire(passableButton, TogglePassableFilter);

            // Fixed art, so the words have to grow into it instead of the other way round.
            foreach (Button button in new[] { moveButton, deleteButton, createButton, itemButton, maskButton })
            {
                Fit(button, ModeFont);
            }

            Fit(revertButton, fontSize);
            Fit(saveButton, fontSize);
            Fit(wallButton, fontSize - 1f);
            Fit(passableButton, fontSize - 1f);

            DrawTabs();
            Paint();
        }

        private static void Wire(Button button, UnityEngine.Events.UnityAction action)
        {
            // Missing buttons are skipped, so Awake can run before Construct has made them.
            if (button == null)
            {
                return;
            }

            // Removed first so re-entering the scene can't collect a second hook.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }

        /// <summary>
        /// Turns off the shared Editing flag and drops the Reported subscription, so a disabled
        /// window leaves neither behind.
        /// </summary>
        private void OnDisable()
        {
            WorldEditInput.Editing = false;
            Unhook();

            carrying = null;
            carryingItem = null;
        }

        private void Hook(WorldEditInput input)
        {
            // ReferenceEquals compares the references themselves, bypassing Unity's overloaded
            // equality. Since Update calls this every frame, an unchanged input returns here at
            // once.
            if (ReferenceEquals(listening, input))
            {
                return;
            }

            // The old input is unsubscribed before the new one is subscribed, so Say is never
            // attached twice.
            Unhook();
            listening = input;

            if (listening != null)
            {
                listening.Reported += Say;
            }
        }

        private void Unhook()
        {
            if (listening != null)
            {
                listening.Reported -= Say;
            }

            listening = null;
        }

        private void Toggle()
        {
            // Without a panel, opening is false, so the toggle only clears the mode.
            bool opening = panel != null && !panel.gameObject.activeSelf;

            if (panel != null)
            {
                panel.gameObject.SetActive(opening);
            }

            if (!opening)
            {
                // Choose(Off) also covers the case where the mode is already Off, because its
                // toggle rule maps Off back to Off.
                Choose(WorldEditMode.Off);
            }
            else
            {
                Say("");
            }
        }

        /// <summary>
        /// Picking the mode already picked puts it down again. Off is a mode like the rest.
        /// </summary>
        private void Choose(WorldEditMode wanted)
        {
            // Move followed by Move gives Off; Move followed by Delete gives Delete; Off stays
            // Off.
            mode = (mode == wanted) ? WorldEditMode.Off : wanted;

            // A carried piece is dropped on every change, even when the same mode is picked again,
            // so a half-finished move never carries over into another mode.
            carrying = null;
            carryingItem = null;

            // Editing is static on WorldEditInput, so every instance sees it; it is true exactly
            // while a mode is active.
            WorldEditInput.Editing = mode != WorldEditMode.Off;

            if (palette != null)
            {
                palette.gameObject.SetActive(mode == WorldEditMode.Create);
            }

            if (wallButton != null)
            {
                wallButton.gameObject.SetActive(mode == WorldEditMode.Mask);
            }

            if (mode == WorldEditMode.Create)
            {
                // Rebuilding the tabs on each entry into Create also rebuilds the swatches.
                DrawTabs();
            }

            Say(mode switch
            {
                WorldEditMode.Move => "Click a piece to pick it up, then click where it goes.",
                WorldEditMode.Delete => "Click a piece to remove it.",
                WorldEditMode.Create => "Choose something, then click the world.",
                WorldEditMode.Item => "Click an object on the floor, then click where it should lie.",
                WorldEditMode.Mask => "Click cells inside a room to make them wall or floor.",
                _ => ""
            });

            Paint();
        }

        private void Revert()
        {
            // This does nothing without a local player that has a WorldEditInput. Anything being
            // carried is cleared so that a pick-up made before the revert does not apply to the
            // next click.
            Input?.CmdRevertWorld();
            carrying = null;
            carryingItem = null;
        }

        private void Save()
        {
            Input?.CmdSaveWorld();
        }

        private void TogglePassableFilter()
        {
            passableOnly = !passableOnly;
            // Only the swatches are redrawn. chosenKey is kept even when the filter now hides that
            // entry.
            SetCaption(passableButton, PassableCaption);
            DrawSwatches();
        }

        private string PassableCaption => passableOnly ? "Showing: passable only" : "Showing: everything";

        private void ToggleWallOrFloor()
        {
            paintingWall = !paintingWall;
            SetCaption(wallButton, WallCaption);
            Say(paintingWall ? "Clicking will wall a cell off." : "Clicking will open a cell up.");
        }

        private string WallCaption => paintingWall ? "Painting: wall" : "Painting: floor";

        private void Say(string line)
        {
            // Messages sent before the status text exists are dropped, and null is shown as empty
            // text.
            if (status != null)
            {
                status.text = line ?? "";
            }
        }

        private void Paint()
        {
            // Only the five mode buttons are highlighted, and with mode Off none of them is.
            Tint(moveButton, mode == WorldEditMode.Move);
            Tint(deleteButton, mode == WorldEditMode.Delete);
            Tint(createButton, mode == WorldEditMode.Create);
            Tint(itemButton, mode == WorldEditMode.Item);
            Tint(maskButton, mode == WorldEditMode.Mask);
        }

        private void Tint(Button button, bool on)
        {
            if (button == null)
            {
                return;
            }

            // With art in it the art carries the difference.
            if (button.targetGraphic is Image image && buttonArt == null)
            {
                image.color = on ? UiFactory.Active : UiFactory.Control;
            }

            // Text colour changes whether or not there is button art.
            foreach (TextMeshProUGUI text in button.GetComponentsInChildren<TextMeshProUGUI>())
            {
                text.color = on ? UiFactory.Accent : UiFactory.Ink;
            }
        }

        private static void Fit(Button button, float size)
        {
            if (button == null)
            {
                return;
            }

            foreach (TextMeshProUGUI text in button.GetComponentsInChildren<TextMeshProUGUI>())
            {
                // Labels stay on one line and shrink from the given size down to 7. For example, a
                // mode label starts at ModeFont, 11 by default, and shrinks only if it does not
                // fit.
                text.textWrappingMode = TextWrappingModes.NoWrap;
                text.enableAutoSizing = true;
                text.fontSizeMin = 7f;
                text.fontSizeMax = size;
            }
        }

        private static void SetCaption(Button button, string caption)
        {
            if (button == null)
            {
                return;
            }

            // Every text under the button gets the caption, not just the first one.
            foreach (TextMeshProUGUI text in button.GetComponentsInChildren<TextMeshProUGUI>())
            {
                text.text = caption;
            }
        }

        private void DrawTabs()
        {
            if (tabRow == null)
            {
                return;
            }

            // Children are removed from the last to the first, which keeps the indices valid even
            // when DestroyImmediate removes a child at once.
            for (int i = tabRow.childCount - 1; i >= 0; i--)
            {
                Discard(tabRow.GetChild(i).gameObject);
            }

            foreach (string tab in DecorArtLibrary.Tabs())
            {
                // Each tab button's click lambda keeps its own tab name.
                string named = tab;
                // The first tab listed becomes the chosen tab when none is set. A chosenTab that
                // is no longer listed is kept, and then no tab is highlighted.
                if (string.IsNullOrEmpty(chosenTab))
                {
                    chosenTab = named;
                }

                Button button = UiFactory.Button(tabRow, font, fontSize, tab,
                    () =>
                    {
                        // The click stores the tab and rebuilds the row, so the highlight and the
                        // swatches follow it.
                        chosenTab = named;
                        DrawTabs();
                    }, buttonArt);
                Fit(button, fontSize);

                bool picked = named == chosenTab;

                // Same highlighting rule as Tint: the background is tinted only when there is no
                // button art.
                if (button.targetGraphic is Image image && buttonArt == null)
                {
                    image.color = picked ? UiFactory.Active : UiFactory.Control;
                }

                foreach (TextMeshProUGUI text in button.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    text.color = picked ? UiFactory.Accent : UiFactory.Ink;
                }
            }

            DrawSwatches();
        }

        /// <summary>
        /// What can be placed in the open tab, as art rather than as file names.
        /// </summary>
        private void DrawSwatches()
        {
            if (swatches == null)
            {
                return;
            }

            for (int i = swatches.childCount - 1; i >= 0; i--)
            {
                Discard(swatches.GetChild(i).gameObject);
            }

            // With no tab chosen the grid stays empty.
            if (string.IsNullOrEmpty(chosenTab))
            {
                return;
            }

            foreach (DecorArtLibrary.Entry entry in DecorArtLibrary.InTab(chosenTab))
            {
                if (passableOnly && !entry.passable)
                {
                    continue;
                }

                // Each tile's click lambda keeps its own key.
                string key = entry.key;
                RectTransform tile = UiFactory.Rect(key, swatches);

                // A sprite is shown untinted; an entry without one gets a plain tile with its key
                // as a small label.
                Image face = UiFactory.Panel(tile, entry.sprite != null ? Color.white : UiFactory.Control,
                    entry.sprite);
                Button button = tile.gameObject.AddComponent<Button>();
                button.targetGraphic = face;
                // The click only stores the key; placing happens on the next Create click in the
                // world.
                button.onClick.AddListener(() =>
                {
                    chosenKey = key;
                    Say($"'{key}' chosen. Click the world to place it.");
                });

                if (entry.sprite == null)
                {
                    UiFactory.Text(tile, font, fontSize - 4f, key, TextAlignmentOptions.Center);
                }
            }
        }

        private static void Discard(GameObject go)
        {
            // Destroy is deferred to the end of the frame and is meant for play mode; outside play
            // mode DestroyImmediate has to be used instead.
            if (Application.isPlaying)
            {
                Destroy(go);
            }
            else
            {
                DestroyImmediate(go);
            }
        }

        /// <summary>
        /// Each frame: track the local input, show or hide the corner, then turn at most one new
        /// left click into one command for the current mode.
        /// </summary>
        private void Update()
        {
            WorldEditInput input = Input;
            Hook(input);

            // Phone mode hides the editor whether or not the player may edit.
            bool mayBuild = input != null && input.MayEdit && !PhoneMode.Enabled;

            // Acting only when visibility changes means the close-down below runs once when
            // permission is lost, not every frame.
            if (corner != null && corner.gameObject.activeSelf != mayBuild)
            {
                corner.gameObject.SetActive(mayBuild);

                // Losing the right to edit closes everything, not just the corner.
                if (!mayBuild)
                {
                    if (panel != null)
                    {
                        panel.gameObject.SetActive(false);
                    }

                    Choose(WorldEditMode.Off);
                }
            }

            if (mode == WorldEditMode.Off || input == null)
            {
                return;
            }

            // Esc puts the mode down but leaves the panel open.
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                Choose(WorldEditMode.Off);
                return;
            }

            Mouse mouse = Mouse.current;
            // wasPressedThisFrame gives one action per click rather than one per frame the button
            // is held.
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame)
            {
                return;
            }

            // Clicks on any UI element, this panel included, are left to the UI.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            Vector2 screen = mouse.position.ReadValue();
            // Clicks outside the main camera's viewport rectangle are ignored.
            if (!camera.pixelRect.Contains(screen))
            {
                return;
            }

            // The screen position becomes a point with z 0; the z of the result is then dropped,
            // and commands use only x and y.
            Vector3 point = camera.ScreenToWorldPoint(screen);
            Vector2 world = new Vector2(point.x, point.y);
            switch (mode)
            {
                case WorldEditMode.Move:
                    ClickMove(input, world);
                    break;

                case WorldEditMode.Delete:
                    ClickDelete(input, world);
                    break;

                case WorldEditMode.Create:
                    ClickCreate(input, world);
                    break;

                case WorldEditMode.Item:
                    ClickItem(input, world);
                    break;

                case WorldEditMode.Mask:
                    // The argument is the inverse of paintingWall: "Painting: wall" sends false
                    // and "Painting: floor" sends true.
                    input.CmdPaintMask(world.x, world.y, !paintingWall);
                    break;
            }
        }

        /// <summary>
        /// Works in two clicks: the first picks up the decoration under the point, and the second
        /// sends it to the new point.
        /// </summary>
        private void ClickMove(WorldEditInput input, Vector2 point)
        {
            if (carrying == null)
            {
                carrying = Under<DecorView>(point);
                Say(carrying != null ? $"Carrying '{carrying.ArtKey}'. Click where it goes." : "Nothing there.");
                return;
            }

            // An object without a NetworkIdentity cannot be named in a command, so nothing is sent
            // for it; the carry is cleared either way.
            NetworkIdentity identity = carrying.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                input.CmdMoveDecor(identity, point.x, point.y);
            }

            Say($"Moved '{carrying.ArtKey}'. Pick up another, or Save.");
            carrying = null;
            carryingItem = null;
        }

        private void ClickDelete(WorldEditInput input, Vector2 point)
        {
            // One click deletes the piece, with no confirmation step.
            DecorView decor = Under<DecorView>(point);
            if (decor == null)
            {
                Say("Nothing there.");
                return;
            }

            NetworkIdentity identity = decor.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                input.CmdDeleteDecor(identity);
            }
        }

        private void ClickItem(WorldEditInput input, Vector2 point)
        {
            // Works in two clicks like ClickMove, but picks from objects tagged as lying on the
            // floor.
            if (carryingItem == null)
            {
                carryingItem = Under<GroundItemTag>(point);
                Say(carryingItem != null ? "Carrying it. Click the cell it should lie on." : "Nothing on the floor there.");
                return;
            }

            NetworkIdentity identity = carryingItem.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                input.CmdMoveItem(identity, point.x, point.y);
            }

            carryingItem = null;
        }

        private void ClickCreate(WorldEditInput input, Vector2 point)
        {
            if (string.IsNullOrEmpty(chosenKey))
            {
                Say("Choose something from the palette first.");
                return;
            }

            // The chosen key is kept, so every further click places another copy.
            input.CmdCreateDecor(chosenKey, point.x, point.y);
        }

        /// <summary>
        /// The decoration or loot sitting under a point, judged by what its art covers; the nearest centre wins.
        /// </summary>
        private static T Under<T>(Vector2 point) where T : Component
        {
            // bestDistance starts at float.MaxValue, so the first hit always takes the lead.
            T best = default;
            float bestDistance = float.MaxValue;

            // Every active T in the loaded scenes is scanned on each call, which happens once per
            // click.
            foreach (T candidate in FindObjectsByType<T>(FindObjectsSortMode.None))
            {
                if (candidate == null)
                {
                    continue;
                }

                // The first SpriteRenderer on the object or its children decides the hit area;
                // objects without a sprite cannot be picked.
                SpriteRenderer renderer = candidate.GetComponentInChildren<SpriteRenderer>();
                if (renderer == null || renderer.sprite == null)
                {
                    continue;
                }

                // renderer.bounds is the axis-aligned box in world space, so the empty corners of
                // a sprite's box count as hits, and its edges count too.
                Bounds bounds = renderer.bounds;
                if (point.x < bounds.min.x || point.x > bounds.max.x ||
                    point.y < bounds.min.y || point.y > bounds.max.y)
                {
                    continue;
                }

                // Squared distance ranks candidates the same way as real distance without a square
                // root. For example, a rock centred 0.2 away (0.04) beats a tree centred 0.5 away
                // (0.25).
                float distance = ((Vector2)bounds.center - point).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }

            return best;
        }

        private static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            if (rect == null)
            {
                return;
            }

            // A top-left anchor and pivot make x run right and negative y run down; y = -40 puts
            // the rect's top edge 40 units below the parent's top edge.
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
        }
    }
}
