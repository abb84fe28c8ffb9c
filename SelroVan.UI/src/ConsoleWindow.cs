using System.Collections.Generic;
using SelroVan.Game;
using SelroVan.Net;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace SelroVan.UI
{
    /// <summary>
    /// The console: the game's own text in a log along the bottom-left of the screen, and a line
    /// below it where commands are typed. Enter puts the caret in the line; Enter again sends what
    /// was typed as a command and hands the keyboard back to the game.
    /// </summary>
    public class ConsoleWindow : MonoBehaviour, IClientSession
    {
        public const float PanelWidth = 520f;
        public const float LineHeight = 18f;
        public const float FieldHeight = 26f;
        public const float Padding = 8f;
        public const int VisibleLines = 12;

        /// <summary>The most lines the log keeps; older ones are dropped.</summary>
        public const int KeptLines = 200;

        [SerializeField] private RectTransform panel;
        [SerializeField] private TextMeshProUGUI log;
        [SerializeField] private TMP_InputField line;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private float fontSize = 14f;

        private readonly List<string> lines = new List<string>();

        /// <summary>Set when a line is sent and cleared by the next Update.</summary>
        private bool justSent;

        /// <summary>Builds the console under the parent, anchored to its bottom-left corner.</summary>
        public static ConsoleWindow Build(Transform parent, TMP_FontAsset font, float fontSize = 14f)
        {
            var go = new GameObject("Console", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var console = go.AddComponent<ConsoleWindow>();
            console.font = font;
            console.fontSize = fontSize;
            console.Construct();
            return console;
        }

        private void Construct()
        {
            UiFactory.Stretch((RectTransform)transform);

            panel = UiFactory.Rect("Panel", transform);
            panel.anchorMin = panel.anchorMax = new Vector2(0f, 0f);
            panel.pivot = new Vector2(0f, 0f);
            // Above the toolbar, so the bar's slots stay clear.
            panel.anchoredPosition = new Vector2(Padding, Toolbar.TopOfBar + Padding);
            float height = Padding * 3f + VisibleLines * LineHeight + FieldHeight;
            panel.sizeDelta = new Vector2(PanelWidth, height);
            UiFactory.Panel(panel, UiFactory.Backing);

            var logRect = UiFactory.Rect("Log", panel);
            UiFactory.Stretch(logRect);
            logRect.offsetMin = new Vector2(Padding, Padding * 2f + FieldHeight);
            logRect.offsetMax = new Vector2(-Padding, -Padding);
            // Newest at the bottom, as a log reads.
            log = UiFactory.Text(logRect, font, fontSize, "", TextAlignmentOptions.BottomLeft, true);
            log.raycastTarget = false;

            var fieldRect = UiFactory.Rect("Command Line", panel);
            fieldRect.anchorMin = new Vector2(0f, 0f);
            fieldRect.anchorMax = new Vector2(1f, 0f);
            fieldRect.pivot = new Vector2(0f, 0f);
            fieldRect.offsetMin = new Vector2(Padding, Padding);
            fieldRect.offsetMax = new Vector2(-Padding, Padding + FieldHeight);
            line = UiFactory.Field(fieldRect, font, fontSize, "Press Enter to type a command", false, null);
            line.characterLimit = 256;
            line.onSubmit.AddListener(Submit);

            // Nothing to show before the world: the console appears with the character.
            panel.gameObject.SetActive(false);
        }

        private void OnEnable() => BeginSession();

        private void OnDisable()
        {
            if (NetworkClient.active) NetworkClient.UnregisterHandler<GameMessageEvent>();
            KeyboardFocus.Release(this);
        }

        /// <summary>Takes the game's text for this session, starting from an empty log and line.</summary>
        public void BeginSession()
        {
            NetworkClient.ReplaceHandler<GameMessageEvent>(OnMessage, false);
            lines.Clear();
            if (log != null) log.text = "";
            if (line != null)
            {
                line.text = "";
                line.DeactivateInputField(false);
            }
            KeyboardFocus.Release(this);
        }

        private void OnMessage(GameMessageEvent message)
        {
            Print(message.Text);
        }

        /// <summary>Adds text to the bottom of the log, one entry a line.</summary>
        public void Print(string text)
        {
            if (text == null) return;
            // The server may send several lines in one message; each is kept on its own.
            foreach (string piece in text.Replace("\r", "").Split('\n'))
                lines.Add(piece);
            if (lines.Count > KeptLines) lines.RemoveRange(0, lines.Count - KeptLines);
            if (log == null) return;
            int first = Mathf.Max(0, lines.Count - VisibleLines);
            log.text = string.Join("\n", lines.GetRange(first, lines.Count - first));
        }

        private void Update()
        {
            bool online = NetworkClient.isConnected;
            // The console shows from the moment the client is connected, so what the server says
            // before a character is in the world, such as a refused selection, can be read; with
            // something logged it stays after the connection ends, so a refused login is read too.
            bool shown = online || lines.Count > 0;
            if (panel != null && panel.gameObject.activeSelf != shown) panel.gameObject.SetActive(shown);

            // The Enter that sent a line must not take the caret straight back, and neither may an
            // Enter meant for another field.
            if (online && line != null && !justSent && !line.isFocused && !KeyboardFocus.IsTyping
                && Keyboard.current != null && Keyboard.current.enterKey.wasPressedThisFrame)
            {
                line.Select();
                line.ActivateInputField();
            }
            justSent = false;

            // The claim follows the caret, so the game's keys are left alone while typing.
            KeyboardFocus.Set(this, online && line != null && line.isFocused);
        }

        /// <summary>Sends the entered line as a command and gives the keyboard back.</summary>
        private void Submit(string entered)
        {
            string command = entered == null ? "" : entered.Trim();
            if (command.Length > 0 && NetworkClient.isConnected)
                NetworkClient.Send(new CommandRequest { Line = command });
            justSent = true;
            line.text = "";
            line.DeactivateInputField(false);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
