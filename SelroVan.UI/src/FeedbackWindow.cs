/*
 * Builds a feedback corner button and a floating panel entirely in code, then sends the player's
 * text to the server and shows the reply. The player opens the panel from the button, picks a
 * report kind from tabs, and types. Send tidies the text and posts a FeedbackRequest through
 * Mirror. OnFiled handles the FeedbackResponse, reports the outcome and clears the box only on
 * success. The fields kind, open and awaitingAnswer are shared by every method. Build must create
 * the controls before Awake runs again, and BeginSession registers the reply handler each time the
 * component is enabled.
 */
using SelroVan.Game;
using SelroVan.Net;
using SelroVan.Rules.Reports;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelroVan.UI
{
    /// <summary>
    /// /bug and /feedback, as one page.
    ///
    /// It floats in the corner of the screen, so the game stays visible while
    /// the player writes about it.
    /// </summary>
    public class FeedbackWindow : MonoBehaviour, IClientSession
    {
        /// <summary>
        /// Panel size in canvas units; full-width rows inside it are 420 - 2 * 14 = 392 wide.
        /// </summary>
        public const float PanelWidth = 420f;
        public const float PanelHeight = 260f;
        public const float Padding = 14f;

        public const float RowHeight = 26f;
        public const float TabWidth = 84f;

        public const float ButtonSize = 44f;
        public const float ButtonMargin = 16f;

        /// <summary>Up past the minimap, which shares this corner.</summary>
        public const float ButtonLift = 70f;

        /// <summary>
        /// Default only: Build overwrites it before any text is created.
        /// </summary>
        [SerializeField] private float fontSize = 14f;

        [SerializeField] private RectTransform panel;
        [SerializeField] private RectTransform corner;
        [SerializeField] private RectTransform tabHolder;
        [SerializeField] private TMP_InputField body;
        [SerializeField] private TextMeshProUGUI counter;
        [SerializeField] private TextMeshProUGUI notice;
        [SerializeField] private Button beetle;
        [SerializeField] private Button send;
        [SerializeField] private Button close;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private Sprite frameArt;
        [SerializeField] private Sprite fieldArt;
        [SerializeField] private Sprite buttonArt;
        [SerializeField] private Sprite beetleArt;

        /// <summary>
        /// The report kind sent with the next request and highlighted among the tabs; BeginSession
        /// resets it to Feedback.
        /// </summary>
        private ReportKind kind = ReportKind.Feedback;
        private bool open;
        /// <summary>
        /// True from a successful Send until OnFiled or BeginSession, so a second Send is refused
        /// and the Send button stays disabled in the meantime.
        /// </summary>
        private bool awaitingAnswer;

        /// <summary>
        /// The font, size and art are assigned before Construct because the Build* methods read
        /// them when they create each child.
        /// </summary>
        public static FeedbackWindow Build(Transform parent, TMP_FontAsset font,
            float fontSize = 14f, Sprite frameArt = null, Sprite fieldArt = null,
            Sprite buttonArt = null, Sprite beetleArt = null)
        {
            var go = new GameObject("Feedback Window", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            var window = go.AddComponent<FeedbackWindow>();
            window.font = font;
            window.fontSize = fontSize;
            window.frameArt = frameArt;
            window.fieldArt = fieldArt;
            window.buttonArt = buttonArt;
            window.beetleArt = beetleArt;
            // Construct fills panel, corner, body and the buttons, which the second Awake call
            // below needs in order to wire them.
            window.Construct();
            // AddComponent ran Awake before the buttons existed.
            window.Awake();
            return window;
        }

        private void Construct()
        {
            var self = (RectTransform)transform;
            // Stretches to cover the whole parent, so the corner anchors below are the parent's
            // bottom-right corner.
            self.anchorMin = Vector2.zero;
            self.anchorMax = Vector2.one;
            self.offsetMin = Vector2.zero;
            self.offsetMax = Vector2.zero;

            BuildCorner(self);
            BuildPanel(self);
            // Starts hidden; only Open shows the panel.
            panel.gameObject.SetActive(false);
        }

        private void BuildCorner(RectTransform self)
        {
            corner = UiFactory.Rect("Feedback Button", self);
            corner.anchorMin = corner.anchorMax = new Vector2(1f, 0f);
            corner.pivot = new Vector2(1f, 0f);
            // Placed 16 in from the right edge and 70 up, so the 44-unit button spans 70 to 114
            // from the bottom.
            corner.anchoredPosition = new Vector2(-ButtonMargin, ButtonLift);
            corner.sizeDelta = new Vector2(ButtonSize, ButtonSize);

            // White leaves the sprite untinted; with no art, a plain Control-coloured square is
            // the button's graphic.
            var icon = UiFactory.Panel(corner, beetleArt != null ? Color.white : UiFactory.Control, beetleArt);

            beetle = corner.gameObject.AddComponent<Button>();
            beetle.targetGraphic = icon;

            // With the art the bug is the whole control; without it a "!"
            // stands in for it.
            if (beetleArt == null)
            {
                UiFactory.Text(corner, font, fontSize, "!", TextAlignmentOptions.Center, false);
            }
        }

        private void BuildPanel(RectTransform self)
        {
            panel = UiFactory.Rect("Panel", self);
            panel.anchorMin = panel.anchorMax = new Vector2(1f, 0f);
            panel.pivot = new Vector2(1f, 0f);
            // 122 from the bottom puts the panel's lower edge 8 units above the top of the corner
            // button, which sits at 70 + 44 = 114.
            panel.anchoredPosition = new Vector2(-ButtonMargin, 122f);
            panel.sizeDelta = new Vector2(PanelWidth, PanelHeight);

            UiFactory.Panel(panel, UiFactory.Backing, null);
            UiFactory.Frame(panel, frameArt);

            UiFactory.Draggable(panel, "feedback");

            var title = UiFactory.Text(panel, font, fontSize + 2f, "Send feedback", TextAlignmentOptions.Left, false);
            var titleRect = (RectTransform)title.transform;
            titleRect.anchorMin = titleRect.anchorMax = new Vector2(0f, 1f);
            titleRect.pivot = new Vector2(0f, 1f);
            // The title row spans 14 to 40 below the panel top.
            titleRect.anchoredPosition = new Vector2(Padding, -14f);
            titleRect.sizeDelta = new Vector2(PanelWidth - 2f * Padding, RowHeight);

            BuildTabs();
            BuildBody();
            BuildFooter();
            DrawTabs();
            Refresh();
        }

        private void BuildTabs()
        {
            tabHolder = UiFactory.Rect("Kinds", panel);
            tabHolder.anchorMin = tabHolder.anchorMax = new Vector2(0f, 1f);
            tabHolder.pivot = new Vector2(0f, 1f);
            // The tabs sit 4 units under the title row, spanning 44 to 70 from the top.
            tabHolder.anchoredPosition = new Vector2(Padding, -44f);
            tabHolder.sizeDelta = new Vector2(PanelWidth - 2f * Padding, RowHeight);
        }

        private void BuildBody()
        {
            var field = UiFactory.Rect("Body", panel);
            field.anchorMin = field.anchorMax = new Vector2(0f, 1f);
            field.pivot = new Vector2(0f, 1f);
            // The text box spans 76 to 202 below the panel top.
            field.anchoredPosition = new Vector2(Padding, -76f);
            field.sizeDelta = new Vector2(PanelWidth - 2f * Padding, 126f);

            // The placeholder uses the prompt for the starting kind; Choose swaps it when another
            // tab is picked.
            body = UiFactory.Field(field, font, fontSize, Feedback.PromptFor(kind), false, fieldArt);
            body.lineType = TMP_InputField.LineType.MultiLineNewline;
            // The input field itself stops accepting characters past Feedback.MaxLength.
            body.characterLimit = Feedback.MaxLength;
            if (body.textComponent != null)
            {
                body.textComponent.textWrappingMode = TextWrappingModes.Normal;
                body.textComponent.alignment = TextAlignmentOptions.TopLeft;
            }
            if (body.placeholder is TextMeshProUGUI placeholder)
            {
                placeholder.textWrappingMode = TextWrappingModes.Normal;
                placeholder.alignment = TextAlignmentOptions.TopLeft;
            }
        }

        private void BuildFooter()
        {
            // The character counter is filled by Refresh and drawn two points smaller in the quiet
            // colour.
            counter = UiFactory.Text(panel, font, fontSize - 2f, "", TextAlignmentOptions.Left, false);
            var counterRect = (RectTransform)counter.transform;
            counterRect.anchorMin = counterRect.anchorMax = new Vector2(0f, 0f);
            counterRect.pivot = new Vector2(0f, 0f);
            counterRect.anchoredPosition = new Vector2(Padding, 17f);
            counterRect.sizeDelta = new Vector2(210f, RowHeight);
            counter.color = UiFactory.Quiet;

            // The status line for send results; Open clears it, and Send and OnFiled write to it.
            notice = UiFactory.Text(panel, font, fontSize - 1f, "", TextAlignmentOptions.Left, false);
            var noticeRect = (RectTransform)notice.transform;
            noticeRect.anchorMin = noticeRect.anchorMax = new Vector2(0f, 0f);
            noticeRect.pivot = new Vector2(0f, 0f);
            noticeRect.anchoredPosition = new Vector2(Padding, 40f);
            noticeRect.sizeDelta = new Vector2(PanelWidth - 2f * Padding, RowHeight);
            notice.color = UiFactory.Accent;

            send = UiFactory.Button(panel, font, fontSize, "Send", null, buttonArt);
            var sendRect = (RectTransform)send.transform;
            sendRect.anchorMin = sendRect.anchorMax = new Vector2(1f, 0f);
            sendRect.pivot = new Vector2(1f, 0f);
            sendRect.anchoredPosition = new Vector2(-Padding, Padding);
            sendRect.sizeDelta = new Vector2(90f, 30f);

            close = UiFactory.Button(panel, font, fontSize, "Close", null, buttonArt);
            var closeRect = (RectTransform)close.transform;
            closeRect.anchorMin = closeRect.anchorMax = new Vector2(1f, 0f);
            closeRect.pivot = new Vector2(1f, 0f);
            // Send covers 14 to 104 from the right edge; Close starts at 110, leaving a 6-unit gap
            // between the two.
            closeRect.anchoredPosition = new Vector2(-Padding - 96f, Padding);
            closeRect.sizeDelta = new Vector2(90f, 30f);
        }

        // ------------------------------------------------------------------
        //  Behaviour
        // ------------------------------------------------------------------

        private void Awake()
        {
            // The first Awake, run inside AddComponent, finds these buttons null and Wire skips
            // them; the call from Build does the wiring.
            Wire(beetle, Toggle);
            Wire(send, Send);
            Wire(close, Close);

            if (body != null)
            {
                // One at a time. Awake can run more than once, and a listener
                // must not be added twice.
                body.onValueChanged.RemoveListener(OnTyped);
                body.onValueChanged.AddListener(OnTyped);
            }

            // Both calls are guarded against missing controls, so this is harmless on the first,
            // empty Awake.
            DrawTabs();
            Refresh();
        }

        private void OnTyped(string entered)
        {
            // Runs on every edit, so the counter and the Send button follow the text as it is
            // typed.
            Refresh();
        }

        /// <summary>
        /// One place that decides what a button does, so a second Wire() call
        /// cannot pile a second action onto it.
        /// </summary>
        private static void Wire(Button button, UnityEngine.Events.UnityAction action)
        {
            // Lets Awake run before Construct has created the buttons.
            if (button == null) { return; }
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }

        private void OnEnable()
        {
            // OnEnable also runs inside AddComponent, before any controls exist; Close and the
            // later steps tolerate that.
            BeginSession();
        }

        /// <summary>
        /// (Re)arm this window for a fresh client: register the answer handler
        /// and start from a closed, idle window.
        /// </summary>
        public void BeginSession()
        {
            // Replacing rather than registering lets BeginSession run again without a
            // duplicate-handler error; false means the reply is accepted without an authenticated
            // connection.
            NetworkClient.ReplaceHandler<FeedbackResponse>(OnFiled, false);

            // A server that dies mid-send must not leave the button greyed
            // out.
            awaitingAnswer = false;
            kind = ReportKind.Feedback;
            // Close also gives up keyboard focus and clears the UI selection.
            Close();
        }

        private void OnDisable()
        {
            // The server is not there to answer once the client has left, and
            // a handler left behind calls into a tree that is gone.
            if (NetworkClient.active)
            {
                // Only while the client is active; otherwise the handler is left as it is.
                NetworkClient.UnregisterHandler<FeedbackResponse>();
            }

            KeyboardFocus.Release(this);
        }

        private void Update()
        {
            // Being online needs both an active client and a spawned local player.
            bool online = NetworkClient.active && NetworkClient.localPlayer != null;
            // SetActive is called only when the state changes, not every frame.
            if (corner != null && corner.gameObject.activeSelf != online)
            {
                corner.gameObject.SetActive(online);
            }
            // Losing the connection or the player closes an open panel as well as hiding its
            // button.
            if (!online && open)
            {
                Close();
            }

            // Reported every frame, so KeyboardFocus is held exactly while the box has the caret
            // and let go as soon as it loses it.
            KeyboardFocus.Set(this, body != null && body.isFocused);
        }

        private void Toggle()
        {
            if (open) { Close(); } else { Open(); }
        }

        private void Open()
        {
            open = true;
            if (panel != null) { panel.gameObject.SetActive(true); }

            // A result left from the previous send is cleared each time the panel opens.
            if (notice != null) { notice.text = ""; }
            Refresh();

            // Give the caret to the box, so /bug followed by typing lands in it.
            if (body != null)
            {
                body.Select();
                body.ActivateInputField();
            }
        }

        private void Close()
        {
            open = false;
            // Passing false keeps any text selection inside the box.
            if (body != null) { body.DeactivateInputField(false); }
            if (panel != null) { panel.gameObject.SetActive(false); }

            KeyboardFocus.Release(this);

            if (EventSystem.current != null)
            {
                // Drops the UI selection so the closed box or button keeps no keyboard focus.
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private void Choose(ReportKind chosen)
        {
            // The typed text is kept; only the kind, the prompt and the tab colours change.
            kind = chosen;
            if (body != null && body.placeholder is TextMeshProUGUI placeholder)
            {
                placeholder.text = Feedback.PromptFor(kind);
            }
            DrawTabs();
        }

        private static void Discard(GameObject go)
        {
            // In play mode Destroy takes effect at the end of the frame; outside play mode only
            // DestroyImmediate removes objects.
            if (Application.isPlaying) { Destroy(go); }
            else { DestroyImmediate(go); }
        }

        private void DrawTabs()
        {
            if (tabHolder == null) { return; }

            // Walks backwards so each index stays valid if a child is removed at once, as
            // DestroyImmediate does outside play mode.
            for (int i = tabHolder.childCount - 1; i >= 0; i--)
            {
                Discard(tabHolder.GetChild(i).gameObject);
            }

            // Every tab is rebuilt on each call, so the listeners on the old buttons disappear
            // with them.
            for (int i = 0; i < Feedback.Kinds.Length; i++)
            {
                ReportKind option = Feedback.Kinds[i];

                var tab = UiFactory.Button(tabHolder, font, fontSize, ReportVerbs.NameOf(option),
                    () => Choose(option), buttonArt);

                var tabRect = (RectTransform)tab.transform;
                tabRect.anchorMin = tabRect.anchorMax = new Vector2(0f, 0.5f);
                tabRect.pivot = new Vector2(0f, 0.5f);
                // Each tab sits TabWidth plus a 4-unit gap after the last: tab 0 at x 0, tab 1 at
                // 88, tab 2 at 176.
                tabRect.anchoredPosition = new Vector2(i * (TabWidth + 4f), 0f);
                tabRect.sizeDelta = new Vector2(TabWidth, RowHeight);

                if (tab.targetGraphic is Image image && buttonArt == null)
                {
                    image.color = option == kind ? UiFactory.Active : UiFactory.Control;
                }
                // With the button art the tab keeps its own look; only the
                // text colour marks the chosen one.

                foreach (var text in tab.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    text.color = option == kind ? UiFactory.Accent : UiFactory.Ink;
                }
            }
        }

        private void Refresh()
        {
            // With no box, an empty string stands in for the text, so the counter and the Send
            // check still run.
            string current = body != null ? body.text : "";

            if (counter != null)
            {
                counter.text = Feedback.Counter(current);
            }
            if (send != null)
            {
                // Send is clickable only when no answer is pending and Feedback.CanSend accepts
                // the current text.
                send.interactable = !awaitingAnswer && Feedback.CanSend(current);
            }
        }

        // ------------------------------------------------------------------
        //  The round trip
        // ------------------------------------------------------------------

        private void Send()
        {
            if (awaitingAnswer) { return; }

            // The check runs on the tidied text, which is exactly what gets sent.
            string trimmed = Feedback.Tidy(body != null ? body.text : "");
            if (!Feedback.CanSend(trimmed))
            {
                if (notice != null)
                {
                    notice.text = "Write something first.";
                    notice.color = UiFactory.Warning;
                }
                return;
            }

            // With no active client, nothing is sent and awaitingAnswer stays false, so the player
            // can retry at once.
            if (!NetworkClient.active)
            {
                // Without a connection nothing can be filed; say so.
                if (notice != null)
                {
                    notice.text = "The server did not answer. Nothing was filed -- try again, or use /bug.";
                    notice.color = UiFactory.Warning;
                }
                return;
            }

            // Set before Refresh, so the Send button greys out right away.
            awaitingAnswer = true;

            if (notice != null)
            {
                notice.text = "Sending...";
                notice.color = UiFactory.Quiet;
            }
            Refresh();

            NetworkClient.Send(new FeedbackRequest
            {
                // The enum's numbering _is_ the wire encoding.
                Kind = (int)kind,
                Body = trimmed
            });
        }

        private void OnFiled(FeedbackResponse response)
        {
            // Any reply, success or failure, allows the next send.
            awaitingAnswer = false;

            // The confirmation uses the kind the server reports in its reply, not the tab chosen
            // now.
            ReportKind filed = (ReportKind)response.Kind;

            if (notice != null)
            {
                notice.text = Feedback.Confirmation(filed, response.Id);
                // An Id above zero means the report was filed; zero or below is shown in the
                // warning colour.
                notice.color = response.Id > 0 ? UiFactory.Accent : UiFactory.Warning;
            }

            // Only on success. If the save failed, the text is still in the
            // box and sending it again is one click.
            if (response.Id > 0 && body != null)
            {
                body.text = "";
            }
            // Also needed on failure, so the Send button comes back once awaitingAnswer is
            // cleared.
            Refresh();
        }
    }
}
