using System;
using SelroVan.Game;
using SelroVan.Net;
using Mirror;
using TMPro;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// The group panel: up to five frames for the other party members,
    /// stacked down the screen's left edge. Each frame shows the member's
    /// spawned character when it is known on this client, else the
    /// values of the server's row, and always the name the server reports.
    /// </summary>
    public class GroupFrames : MonoBehaviour, IClientSession
    {
        private const float Margin = 4f;

        /// <summary>First slot's distance from the top edge.</summary>
        private const float TopOffset = 92f;

        /// <summary>One slot's vertical pitch.</summary>
        private const float Pitch = 60f;

        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private Sprite boxSprite;
        [SerializeField] private Sprite circleSprite;

        /// <summary>
        /// Builds an empty set of slots; the members arrive with the first
        /// reply.
        /// </summary>
        public static GroupFrames Build(Transform parent, TMP_FontAsset font, Sprite box,
                                        Sprite circle)
        {
            var go = new GameObject("Group Frames", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var panel = go.AddComponent<GroupFrames>();
            panel.font = font;
            panel.boxSprite = box;
            panel.circleSprite = circle;
            // Awake already ran inside AddComponent, before these were set.
            panel.Construct(font, box, circle);
            return panel;
        }

        private void Awake() => Construct(font, boxSprite, circleSprite);

        private void Construct(TMP_FontAsset font, Sprite box, Sprite circle)
        {
            // Clears the frames from the earlier Construct call, so a second call never leaves two
            // sets.
            for (int i = transform.childCount - 1; i >= 0; i--)
                Destroy(transform.GetChild(i).gameObject);
            var root = (RectTransform)transform;
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;
            // The frames array is a field initialiser, so it exists before Awake runs.
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = UnitFrame.Build(transform, $"Member {i}", font, box, circle, true);
                var r = frames[i].Root;
                r.anchorMin = new Vector2(0f, 1f);
                r.anchorMax = new Vector2(0f, 1f);
                r.pivot = new Vector2(0f, 1f);
                // Slots stack 60 apart below a 92 offset: slot 0 is at -92 and slot 4 is at -332.
                r.anchoredPosition = new Vector2(Margin, -(TopOffset + i * Pitch));
                // Every frame starts hidden until a reply lists a member for it.
                r.gameObject.SetActive(false);
            }
        }

        private void OnEnable() => BeginSession();

        /// <summary>(Re)subscribes to the roster reply and clears the cache.</summary>
        public void BeginSession()
        {
            // Replacing rather than registering lets this run on every enable without a
            // duplicate-handler conflict. Rows from an earlier session are dropped.
            NetworkClient.ReplaceHandler<GroupResponse>(OnGroup, requireAuthentication: false);
            members = Array.Empty<GroupMemberRow>();
        }

        private void OnDisable()
        {
            // Unregistering only while the client runs; members are cleared either way so a
            // re-enable shows nothing stale.
            if (NetworkClient.active) NetworkClient.UnregisterHandler<GroupResponse>();
            members = Array.Empty<GroupMemberRow>();
        }

        private void OnGroup(GroupResponse message) =>
            members = message.Members ?? Array.Empty<GroupMemberRow>();

        private void Update() => Refresh();

        // One frame per member in the last reply; the rest are hidden.
        private void Refresh()
        {
            for (int i = 0; i < frames.Length; i++)
            {
                var frame = frames[i];
                if (frame == null) continue;
                // Members past the fifth have no frame and are not shown.
                bool has = i < members.Length;
                if (frame.Root.gameObject.activeSelf != has) frame.Root.gameObject.SetActive(has);
                if (!has) continue;
                // Rebuilt every frame so a member who spawns or despawns here switches source
                // without waiting for a new reply.
                frame.Show(SubjectFor(in members[i]), false, false);
            }
        }

        // The member's live character when it is spawned here, else the
        // row's values; the label is always the row's name.
        private static UnitFrame.Subject SubjectFor(in GroupMemberRow row)
        {
            var view = ViewFor(row.NetId);
            if (view == null)
                return new UnitFrame.Subject
                {
                    Label = row.Name,
                    Level = row.Level, Health = row.Health, MaxHealth = row.MaxHealth,
                    Mana = row.Mana, MaxMana = row.MaxMana,
                    Stamina = row.Stamina, MaxStamina = row.MaxStamina,
                    Affects = row.Affects,
                    Portrait = null, Source = null,
                };
            // Live values from the spawned character replace the row's numbers. Only the label
            // comes from the row.
            var subject = UnitFrame.Subject.Of(view);
            subject.Label = row.Name;
            return subject;
        }

        private static CharacterView ViewFor(uint netId)
        {
            // A net id of 0 is treated as not spawned, and so is any id while the client is
            // inactive.
            if (netId == 0 || !NetworkClient.active) return null;
            // An entry whose identity has been destroyed counts as absent.
            if (!NetworkClient.spawned.TryGetValue(netId, out var identity) || identity == null)
                return null;
            return identity.GetComponent<CharacterView>();
        }

        private readonly UnitFrame[] frames = new UnitFrame[5];
        private GroupMemberRow[] members = Array.Empty<GroupMemberRow>();
    }
}
