using System;
using System.Collections.Generic;
using SelroVan.Rules;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Every <see cref="CharacterView"/> in the scene, so systems that need to find a
    /// character from somewhere else don't each have to search for them.
    /// </summary>
    public static class CharacterRegistry
    {
        /// <summary>
        /// Holds every registered view in registration order; byCharacter below keeps at most one
        /// entry per character, so the two stay the same size.
        /// </summary>
        private static readonly List<CharacterView> views = new List<CharacterView>();
        private static readonly Dictionary<Character, CharacterView> byCharacter = new Dictionary<Character, CharacterView>();

        public static IReadOnlyList<CharacterView> All
        {
            get { return views; }
        }

        /// <summary>
        /// The character of every registered view that is still alive, in registration order:
        /// a fresh list on each read, so a caller may change the registry while walking it.
        /// </summary>
        public static IReadOnlyList<Character> Living
        {
            get
            {
                List<Character> living = new List<Character>();
                foreach (CharacterView view in views)
                {
                    if (view != null && view.Character != null && view.Character.IsAlive)
                    {
                        living.Add(view.Character);
                    }
                }
                return living;
            }
        }

        public static int Count
        {
            get { return views.Count; }
        }

        public static void Register(CharacterView view)
        {
            if (view == null || view.Character == null)
            {
                return;
            }

            // Keep only one view per character (for example when a scene reloads).
            if (byCharacter.ContainsKey(view.Character))
            {
                return;
            }

            views.Add(view);
            byCharacter[view.Character] = view;
        }

        /// <summary>Raised with a view's character just before that view is unregistered.</summary>
        public static event Action<Character> Leaving;

        public static void Unregister(CharacterView view)
        {
            if (view == null || view.Character == null)
            {
                return;
            }

            // A second view whose character was already registered was never added, so it
            // has nothing to remove and must not touch the first view's entry.
            CharacterView registered;
            if (!byCharacter.TryGetValue(view.Character, out registered) || !ReferenceEquals(registered, view))
            {
                return;
            }

            // Raised before removal, so handlers can still look the character up with ViewFor
            // while they run.
            Leaving?.Invoke(view.Character);

            // Removes from both the list and the dictionary entry for this view's character.
            views.Remove(view);
            byCharacter.Remove(view.Character);
        }

        public static CharacterView ViewFor(Character character)
        {
            CharacterView view;
            return character != null && byCharacter.TryGetValue(character, out view) ? view : null;
        }

        public static void Clear()
        {
            views.Clear();
            byCharacter.Clear();
        }

        /// <summary>The nearest view to a position that passes the filter, or null.</summary>
        public static CharacterView NearestTo(Vector3 position, float maxDistance, Func<CharacterView, bool> where)
        {
            CharacterView best = null;
            // Compares squared distances to avoid a square root; a maxDistance of 5 gives a limit
            // of 25. Because of the <= test, a view exactly at maxDistance still counts, and on a
            // tie the later view in the list wins.
            float bestDistanceSq = maxDistance * maxDistance;

            foreach (CharacterView view in views)
            {
                // A null filter accepts every view; destroyed or character-less entries are
                // skipped rather than removed.
                if (view == null || view.Character == null || (where != null && !where(view)))
                {
                    continue;
                }

                float distanceSq = (view.transform.position - position).sqrMagnitude;
                if (distanceSq <= bestDistanceSq)
                {
                    bestDistanceSq = distanceSq;
                    best = view;
                }
            }

            return best;
        }
    }
}
