/*
 * Puts each named draggable window back where it was left, storing places on the server as
 * fractions of the window's surface. Update first runs Discover, which waits until every named
 * DraggablePanel has a positive surface size, settles them and records each default place. Once
 * the client has a local player, Update sends a single WindowLayoutRequest and then, every frame,
 * Reflow places again any window whose surface or own size changed. OnLayout replaces the saved
 * places with the server's reply and places every window, and OnDropped records a drag's new
 * fraction and sends it. All of these share the tracked list.
 */
using System;
using System.Collections.Generic;
using SelroVan.Net;
using SelroVan.Rules.Ui;
using Mirror;
using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// Windows, where they were left. A window is dragged once, the place is written down
    /// on the account, and it is back there next time.
    /// </summary>
    public class WindowLayoutClient : MonoBehaviour, IClientSession
    {
        /// <summary>
        /// Filled once by Discover and never cleared, so it carries over from one session to the
        /// next.
        /// </summary>
        private readonly List<Tracked> tracked = new List<Tracked>();
        /// <summary>
        /// Limits the client to one layout request per session. It is reset by BeginSession and
        /// while disconnected, so a reconnect asks again.
        /// </summary>
        private bool asked;

        public static WindowLayoutClient Build(Transform parent)
        {
            GameObject go = new GameObject("Window Layout", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<WindowLayoutClient>();
        }

        void OnEnable()
        {
            // Dropped is a static event, so the handler is added on enable and removed on disable.
            DraggablePanel.Dropped += OnDropped;
            BeginSession();
        }

        void OnDisable()
        {
            DraggablePanel.Dropped -= OnDropped;
            if (NetworkClient.active) NetworkClient.UnregisterHandler<WindowLayoutResponse>();
        }

        public void BeginSession()
        {
            NetworkClient.ReplaceHandler<WindowLayoutResponse>(OnLayout, requireAuthentication: false);
            // Forgets the previous account's places, and windows fall back to their defaults the
            // next time they are placed.
            foreach (Tracked entry in tracked) entry.HasSaved = false;
            asked = false;
        }

        void Update()
        {
            // Discover runs even while offline, so defaults can be captured before a session
            // starts.
            Discover();

            if (!NetworkClient.active || NetworkClient.localPlayer == null)
            {
                asked = false;
                return;
            }

            // The request waits until windows are tracked, because OnLayout can only store places
            // for tracked entries.
            if (!asked && tracked.Count > 0)
            {
                asked = true;
                NetworkClient.Send(new WindowLayoutRequest());
            }

            Reflow();
        }

        /// <summary>
        /// Finds the named windows once. If any of them has no surface size yet, it looks again
        /// on a later frame.
        /// </summary>
        void Discover()
        {
            // Once any window is tracked, no further search is made, so panels that appear later
            // are never tracked.
            if (tracked.Count > 0) return;

            // Inactive panels are included, so hidden windows are tracked too.
            DraggablePanel[] found = FindObjectsByType<DraggablePanel>(FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            if (found.Length == 0) return;

            foreach (DraggablePanel panel in found)
            {
                if (panel == null || String.IsNullOrEmpty(panel.WindowName)) continue;
                LayoutPoint size = panel.SurfaceSize;
                // A single named window without a surface size stops the whole pass, and nothing
                // is tracked until a later frame when every surface is sized. Unnamed panels are
                // skipped in every loop.
                if (size.X <= 0f || size.Y <= 0f) return;
            }

            // Settle every window before its default place is captured.
            foreach (DraggablePanel panel in found)
            {
                if (panel == null || String.IsNullOrEmpty(panel.WindowName)) continue;
                panel.Settle();
            }

            foreach (DraggablePanel panel in found)
            {
                if (panel == null || String.IsNullOrEmpty(panel.WindowName)) continue;
                LayoutPoint size = panel.SurfaceSize;
                tracked.Add(new Tracked
                {
                    Panel = panel,
                    Default = WindowLayout.Fraction(Of(panel.Corner), panel.Size, size),
                    LastSurface = size,
                    LastSize = panel.Size
                });
            }
        }

        /// <summary>
        /// Places a window again whenever its surface or its own size has changed.
        /// </summary>
        void Reflow()
        {
            foreach (Tracked entry in tracked)
            {
                if (entry.Panel == null) continue;
                LayoutPoint surface = entry.Panel.SurfaceSize;
                LayoutPoint size = entry.Panel.Size;
                // Same tolerates float noise, so tiny layout jitter does not trigger a move.
                if (Same(surface, entry.LastSurface) && Same(size, entry.LastSize)) continue;

                entry.LastSurface = surface;
                entry.LastSize = size;
                // Placing from a fraction keeps a window at the same relative spot when the
                // surface resizes.
                Place(entry);
            }
        }

        /// <summary>
        /// Puts a window at its saved place, or its default one, through
        /// <see cref="WindowLayout.Restore"/>.
        /// </summary>
        void Place(Tracked entry)
        {
            if (entry.Panel == null) return;

            LayoutPoint surface = entry.Panel.SurfaceSize;
            if (surface.X <= 0f || surface.Y <= 0f) return;

            LayoutPoint fraction = entry.HasSaved ? entry.Saved : entry.Default;
            LayoutPoint corner = WindowLayout.Restore(fraction, entry.Panel.Size, surface);
            entry.Panel.Corner = new Vector2(corner.X, corner.Y);
        }

        void OnLayout(WindowLayoutResponse response)
        {
            // Clearing every entry first sends windows missing from the reply back to their
            // defaults.
            foreach (Tracked entry in tracked) entry.HasSaved = false;

            foreach (WindowPlacement placement in response.Windows ?? Array.Empty<WindowPlacement>())
            {
                Tracked entry = Find(placement.Window);
                if (entry == null) continue;

                LayoutPoint fraction = new LayoutPoint(placement.X, placement.Y);
                // Fractions that WindowLayout.Sane rejects are skipped, leaving that window
                // unsaved.
                if (!WindowLayout.Sane(fraction)) continue;

                entry.Saved = fraction;
                entry.HasSaved = true;
            }

            foreach (Tracked entry in tracked) Place(entry);
        }

        void OnDropped(DraggablePanel panel)
        {
            if (panel == null) return;

            Tracked entry = Find(panel.WindowName);
            if (entry == null) return;

            LayoutPoint surface = panel.SurfaceSize;
            // A drop onto a surface with no size is not recorded.
            if (surface.X <= 0f || surface.Y <= 0f) return;

            entry.Saved = WindowLayout.Fraction(Of(panel.Corner), panel.Size, surface);
            entry.HasSaved = true;
            // Records the current sizes, so the next Reflow does not place again the window just
            // dropped.
            entry.LastSurface = surface;
            entry.LastSize = panel.Size;

            // While offline, the new place is kept only in memory and is not sent.
            if (!NetworkClient.active || NetworkClient.localPlayer == null) return;
            NetworkClient.Send(new WindowMovedRequest
            {
                Window = panel.WindowName,
                X = entry.Saved.X,
                Y = entry.Saved.Y
            });
        }

        Tracked Find(string window)
        {
            if (String.IsNullOrEmpty(window)) return null;
            foreach (Tracked entry in tracked)
                if (entry.Panel != null && entry.Panel.WindowName == window) return entry;
            return null;
        }

        static bool Same(LayoutPoint a, LayoutPoint b)
        {
            return Mathf.Approximately(a.X, b.X) && Mathf.Approximately(a.Y, b.Y);
        }

        static LayoutPoint Of(Vector2 value)
        {
            return new LayoutPoint(value.x, value.y);
        }

        /// <summary>
        /// Per-window state: the default and saved fractions, plus the last surface and size that
        /// Reflow compares against to detect changes.
        /// </summary>
        private class Tracked
        {
            public DraggablePanel Panel;
            public LayoutPoint Default;
            public LayoutPoint Saved;
            public bool HasSaved;
            public LayoutPoint LastSurface;
            public LayoutPoint LastSize;
        }
    }
}
