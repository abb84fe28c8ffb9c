using System;
using SelroVan.Rules.Areas;

namespace SelroVan.Game
{
	/// <summary>
	/// Picks the kit for every wall segment of one nation. A segment the
	/// solver stands or lies takes the kit of the two sides it faces. A
	/// segment the extension added faces no kit of its own, so it adopts the
	/// best kit of the picked segments it runs into. A post takes the best
	/// kit of the segments meeting at its corner.
	/// </summary>
	public sealed class IsoWallKits
	{
		/// <summary>
		/// Every array below is laid out row by row, cell (x, y) at (y - y0) * width + (x - x0);
		/// Row, Column, Post and ArmsAt all rely on that.
		/// </summary>
		readonly int x0, y0, width, height;
		readonly IsoKit[] row, column, post;

		public IsoWallKits(Func<int, int, CellKind> kind, Func<int, int, int> sector,
			int left, int bottom, int cells, int rows, IsoWallSolver solver)
		{
			x0 = left;
			y0 = bottom;
			width = cells;
			height = rows;
			// One slot per cell for each of the three arrays; a cell outside the given area is
			// never stored and reads back as none.
			var n = width * height;
			row = new IsoKit[n];
			column = new IsoKit[n];
			post = new IsoKit[n];

			for (var dy = 0; dy < height; dy++)
				for (var dx = 0; dx < width; dx++)
				{
					var x = x0 + dx;
					var y = y0 + dy;
					// The solver answers for the extended segments too, so this pass also visits
					// them; they face no kit of their own and are filled by the rounds below.
					var (stands, lies) = solver.FacesAt(x, y);
					var at = dy * width + dx;
					if (stands)
						row[at] = IsoKits.KitForFace(IsoKits.SectorToward(kind, sector, x, y, 0, -1),
							IsoKits.SectorToward(kind, sector, x, y, 0, 1));
					if (lies)
						column[at] = IsoKits.KitForFace(IsoKits.SectorToward(kind, sector, x, y, -1, 0),
							IsoKits.SectorToward(kind, sector, x, y, 1, 0));
				}

			// A segment the extension added adopts the best kit of the picked
			// segments it runs into, never the one it stands in itself; each
			// round reaches one cell further.
			const int rounds = 8;
			// Bounded: a round only fills segments that still have no kit, and
			// the loop stops as soon as a round fills none.
			for (var round = 0; round < rounds; round++)
			{
				var moved = false;
				// Each round writes into copies and reads the previous state, so a kit spreads
				// exactly one cell per round whatever order the cells are walked in.
				var nextRows = (IsoKit[])row.Clone();
				var nextColumns = (IsoKit[])column.Clone();
				for (var dy = 0; dy < height; dy++)
					for (var dx = 0; dx < width; dx++)
					{
						var x = x0 + dx;
						var y = y0 + dy;
						var (stands, lies) = solver.FacesAt(x, y);
						var (baseRow, baseColumn) = solver.BaseAt(x, y);
						var at = dy * width + dx;
						// Base segments are skipped so a picked kit is never overwritten; only
						// extension segments still at none are filled.
						if (stands && !baseRow && row[at] == IsoKit.None)
						{
							// A row segment runs into the corners of its own cell and of the cell
							// west of it, and excludes its own slot so it cannot adopt itself.
							nextRows[at] = Max(ArmsAt(x - 1, y, at), ArmsAt(x, y, at));
							moved |= nextRows[at] != IsoKit.None;
						}
						if (lies && !baseColumn && column[at] == IsoKit.None)
						{
							nextColumns[at] = Max(ArmsAt(x, y - 1, exceptColumnAt: at),
								ArmsAt(x, y, exceptColumnAt: at));
							moved |= nextColumns[at] != IsoKit.None;
						}
					}
				// Copied back only after the whole grid is walked, so this round's fills do not
				// feed each other within the round.
				Array.Copy(nextRows, row, n);
				Array.Copy(nextColumns, column, n);
				if (!moved)
					break;
			}

			// A post is picked once the arms are settled, so the walls a corner
			// meets describe themselves before it adopts one of them.
			for (var dy = 0; dy < height; dy++)
				for (var dx = 0; dx < width; dx++)
				{
					var x = x0 + dx;
					var y = y0 + dy;
					var at = dy * width + dx;
					var (stands, lies) = solver.FacesAt(x, y);
					var wEast = solver.FacesAt(x + 1, y).Stands;
					var sNorth = solver.FacesAt(x, y + 1).Lies;
					// Counts the segments meeting this corner (its own row and column, the row
					// east and the column north), as the solver does for posts.
					var sides = (stands ? 1 : 0) + (lies ? 1 : 0) + (wEast ? 1 : 0) + (sNorth ? 1 : 0);
					var runs = (stands && row[at] != IsoKit.None ? 1 : 0) +
						(lies && column[at] != IsoKit.None ? 1 : 0) +
						(wEast && Row(x + 1, y) != IsoKit.None ? 1 : 0) +
						(sNorth && Column(x, y + 1) != IsoKit.None ? 1 : 0);
					// Besides the solver's posts, a corner gets a post where only one of two or
					// more meeting segments carries a kit, so the bare run's end is still capped.
					if (solver.PostAt(x, y) || (runs == 1 && sides >= 2))
						post[at] = ArmsAt(x, y);
				}
		}

		static IsoKit Max(IsoKit a, IsoKit b)
		{
			// Kits compare by their enum order, so the later-declared kit wins; reordering the
			// enum changes which kit a junction takes.
			return a < b ? b : a;
		}

		bool Inside(int x, int y)
		{
			return x >= x0 && y >= y0 && x < x0 + width && y < y0 + height;
		}

		/// <summary>The best picked kit among the segments meeting at a cell's
		/// corner — what a post, or an extended segment, adopts.</summary>
		IsoKit ArmsAt(int x, int y, int exceptRowAt = -1, int exceptColumnAt = -1)
		{
			var best = IsoKit.None;
			void Take(IsoKit[] from, int cx, int cy, int except)
			{
				if (!Inside(cx, cy))
					return;
				// A segment never adopts the kit it stands in itself, only the
				// one of the segments it runs into.
				var at = (cy - y0) * width + (cx - x0);
				if (at == except)
					return;
				best = Max(best, from[at]);
			}
			Take(row, x, y, exceptRowAt);
			Take(column, x, y, exceptColumnAt);
			// The four arms of a corner: row and column of this cell, the row of the cell east and
			// the column of the cell north.
			Take(row, x + 1, y, exceptRowAt);
			Take(column, x, y + 1, exceptColumnAt);
			return best;
		}

		/// <summary>The kit the row of wall through a cell is drawn in, or none.</summary>
		public IsoKit Row(int x, int y)
		{
			return Inside(x, y) ? row[(y - y0) * width + (x - x0)] : IsoKit.None;
		}

		/// <summary>The kit the column of wall through a cell is drawn in, or none.</summary>
		public IsoKit Column(int x, int y)
		{
			return Inside(x, y) ? column[(y - y0) * width + (x - x0)] : IsoKit.None;
		}

		/// <summary>The kit the post standing on a cell's near corner is drawn
		/// in, or none.</summary>
		public IsoKit Post(int x, int y)
		{
			return Inside(x, y) ? post[(y - y0) * width + (x - x0)] : IsoKit.None;
		}

		/// <summary>The letter the kit's pieces carry.</summary>
		public static char Letter(IsoKit kit)
		{
			return IsoKits.Letter(kit);
		}
	}
}
