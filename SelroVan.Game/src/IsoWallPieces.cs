using System.Collections.Generic;
using SelroVan.Rules.Areas;
using UnityEngine;

namespace SelroVan.Game
{
	/// <summary>
	/// The shared wall art, one sprite set per kit: timber, plaster, trees,
	/// hedge, rock, bank. The sprites live on the object that stamps them and
	/// are read through <see cref="Active"/>.
	/// </summary>
	[AddComponentMenu("SelroVan/Iso Wall Pieces")]
	public sealed class IsoWallPieces : MonoBehaviour
	{
		// A kit may hold nothing at all, leaving the segment bare.
		[SerializeField]
		public Sprite[] Timber;

		[SerializeField]
		public Sprite[] Plaster;

		[SerializeField]
		public Sprite[] Trees;

		[SerializeField]
		public Sprite[] Hedge;

		[SerializeField]
		public Sprite[] Rock;

		[SerializeField]
		public Sprite[] Bank;

		/// <summary>The piece set running live, or null when none is.</summary>
		public static IsoWallPieces Active { get; private set; }

		void Awake()
		{
			Active = this;
		}

		void OnDestroy()
		{
			if (Active == this)
				Active = null;
		}

		void OnEnable()
		{
			Reindex();
		}

		/// <summary>The pieces for one kit, null for an unknown kind.</summary>
		public Sprite[] PiecesOf(IsoKit kit)
		{
			switch (kit)
			{
				case IsoKit.Timber:
					return Timber;
				case IsoKit.Plaster:
					return Plaster;
				case IsoKit.Trees:
					return Trees;
				case IsoKit.Hedge:
					return Hedge;
				case IsoKit.Rock:
					return Rock;
				case IsoKit.Bank:
					return Bank;
				default:
					return null;
			}
		}

		readonly Dictionary<long, List<GameObject>> byCell = new Dictionary<long, List<GameObject>>();
		readonly Dictionary<(int X, int Y), Transform> chunks = new Dictionary<(int X, int Y), Transform>();

		/// <summary>Finds the chunks and pieces already under this object and
		/// files each piece under the cell it stands at.</summary>
		public void Reindex()
		{
			byCell.Clear();
			chunks.Clear();
			for (var i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i);
				if (IsoWallChunks.TryParse(child.name, out var cx, out var cy))
					chunks[(cx, cy)] = child;
			}
			foreach (var piece in GetComponentsInChildren<SpriteRenderer>(true))
				Index(piece.gameObject);
		}

		void Index(GameObject piece)
		{
			var p = piece.transform.position;
			// Read a little below the piece's position, the offset it was
			// stamped at, so a piece files to the cell it was stamped for.
			var cell = IsoView.Unproject(new Vector2(p.x, p.y - IsoView.WallBias));
			var cxy = IsoWallFade.Key(Mathf.FloorToInt(cell.x), Mathf.FloorToInt(cell.y));
			if (!byCell.TryGetValue(cxy, out var list))
				byCell[cxy] = list = new List<GameObject>(3);
			list.Add(piece);
		}

		/// <summary>How many pieces are filed under a cell, or none.</summary>
		public int CountAt(int x, int y)
		{
			return byCell.TryGetValue(IsoWallFade.Key(x, y), out var list) ? list.Count : 0;
		}

		/// <summary>
		/// Applies one nation's overlay strokes: each stroke replaces the
		/// pieces under its cell with its own kits' pieces, removing what stood
		/// there. The strokes carry which kit each side and the post are drawn in.
		/// </summary>
		public void Repaint(IsoWallPiece[] pieces)
		{
			if (pieces == null || pieces.Length == 0)
				return;
			foreach (var p in pieces)
			{
				var key = IsoWallFade.Key(p.X, p.Y);
				if (byCell.TryGetValue(key, out var found))
				{
					foreach (var child in found)
					{
						if (child == null)
							continue;
						// Destroy is deferred and unusable in edit mode, so edit-time repaints
						// need DestroyImmediate.
						if (Application.isPlaying)
							Destroy(child);
						else
							DestroyImmediate(child);
					}
					// The key is dropped before stamping, so the list is rebuilt only from the new
					// pieces Stamp files.
					byCell.Remove(key);
				}

				var center = IsoView.Project(new Vector2(p.X + 0.5f, p.Y + 0.5f));
				var at = new Vector3(center.x, center.y + IsoView.WallBias, 0f);
				var parent = ChunkFor(p.X, p.Y);
				var row = PiecesOf((IsoKit)p.Row);
				var column = PiecesOf((IsoKit)p.Column);
				var post = PiecesOf((IsoKit)p.Post);
				// Each kit's set is indexed by role: 0 the column piece, 1 the row piece, 2 the
				// post; a shorter set leaves that role bare.
				if (row != null && row.Length > 1 && row[1] != null)
					Stamp(parent, "Wall N", row[1], at);
				if (column != null && column.Length > 0 && column[0] != null)
					Stamp(parent, "Wall E", column[0], at);
				if (post != null && post.Length > 2 && post[2] != null)
					Stamp(parent, "Post", post[2], at);
			}
			// The fade and the chunks keep their own lists of the pieces, so
			// both are rebuilt after a repaint.
			var fade = GetComponent<IsoWallFade>();
			if (fade != null)
				fade.Reindex();
			var chunks = GetComponent<IsoWallChunks>();
			if (chunks != null)
				chunks.Reindex();
		}

		/// <summary>The chunk a cell's pieces go under, made on first use.</summary>
		Transform ChunkFor(int x, int y)
		{
			// Chunks are 16 by 16 cells; FloorToInt keeps negative cells in the right chunk, e.g.
			// x = -1 goes to chunk -1, not 0.
			var cx = Mathf.FloorToInt(x / 16f);
			var cy = Mathf.FloorToInt(y / 16f);
			if (chunks.TryGetValue((cx, cy), out var chunk))
				return chunk;
			var parent = new GameObject(IsoWallChunks.NameOf(cx, cy));
			parent.transform.SetParent(transform, false);
			chunks[(cx, cy)] = parent.transform;
			return parent.transform;
		}

		void Stamp(Transform parent, string name, Sprite sprite, Vector3 at)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var sr = go.AddComponent<SpriteRenderer>();
			sr.sprite = sprite;
			sr.sortingOrder = 0;
			Index(go);
		}
	}
}
