using SelroVan.Rules.Areas;

namespace SelroVan.Game
{
	/// <summary>
	/// Decides, for one nation's cells, which wall segments stand (the row
	/// through a cell) and which lie (the column through it). The base rules
	/// read a wall's own line and the cleared ground beside it; a few rounds
	/// of extension then carry the runs on into the wall cells they reach. A
	/// margin of cells around the nation is read too, so a run near its edge
	/// is decided as it would be inside.
	/// </summary>
	public sealed class IsoWallSolver
	{
		// Cells read beyond the nation on every side, and the rounds of
		// extension run over them.
		const int Margin = 5;
		const int Rounds = 2;

		readonly int x0, y0, width, height;
		readonly CellKind[] kind;
		readonly bool[] north, east;
		readonly bool[] baseNorth, baseEast;

		// How far a gap rule looks along a wall for the cleared ground it ends in.
		const int Thickness = 3;

		enum Arm { None, West, South, East, North, Several }

		/// <summary>
		/// Reads the kinds of the nation's cells and the margin around them,
		/// then solves every segment once.
		/// </summary>
		public IsoWallSolver(System.Func<int, int, CellKind> at,
			int left, int bottom, int cells, int rows)
		{
			// The margin widens the grid on all sides, e.g. 10 by 8 cells become a 20 by 18 grid
			// starting five cells left and below.
			x0 = left - Margin;
			y0 = bottom - Margin;
			width = cells + 2 * Margin;
			height = rows + 2 * Margin;
			kind = new CellKind[width * height];
			north = new bool[width * height];
			east = new bool[width * height];
			baseNorth = new bool[width * height];
			baseEast = new bool[width * height];
			for (var dy = 0; dy < height; dy++)
				for (var dx = 0; dx < width; dx++)
					kind[dy * width + dx] = at(x0 + dx, y0 + dy);
			// The kinds are copied once here, so later changes to the map are seen only by a new
			// solver.
			Solve();
		}

		CellKind Kind(int x, int y)
		{
			x -= x0;
			y -= y0;
			if (x < 0 || y < 0 || x >= width || y >= height)
				return CellKind.Void;
			return kind[y * width + x];
		}

		bool Inside(int x, int y)
		{
			return x >= x0 && y >= y0 && x < x0 + width && y < y0 + height;
		}

		/// <summary>Whether a cell's row segment stands and its column segment
		/// lies, as the drawn stroke has it — the extension included, so post runs
		/// can arm the walls they meet. False outside the solved area.</summary>
		public (bool Stands, bool Lies) FacesAt(int x, int y)
		{
			if (!Inside(x, y))
				return (false, false);
			var at = (y - y0) * width + (x - x0);
			return (north[at], east[at]);
		}

		/// <summary>The same answer before the extension: the segments the base
		/// rules decide, which the extension must not re-pick.
		/// False outside the solved area.</summary>
		public (bool Stands, bool Lies) BaseAt(int x, int y)
		{
			if (!Inside(x, y))
				return (false, false);
			var at = (y - y0) * width + (x - x0);
			return (baseNorth[at], baseEast[at]);
		}

		/// <summary>Whether a post stands on a cell's near corner: where at
		/// least two segments meet, unless they are two that run straight
		/// through it.</summary>
		public bool PostAt(int x, int y)
		{
			var (stands, lies) = FacesAt(x, y);
			var eastStands = FacesAt(x + 1, y).Stands;
			var northLies = FacesAt(x, y + 1).Lies;
			var sides = (stands ? 1 : 0) + (lies ? 1 : 0) + (eastStands ? 1 : 0) + (northLies ? 1 : 0);
			if (sides < 2)
				return false;
			if (sides == 2 && (stands && eastStands || lies && northLies))
				return false;
			return true;
		}

		void Solve()
		{
			for (var dy = 0; dy < height; dy++)
				for (var dx = 0; dx < width; dx++)
				{
					var (a, b) = Base(x0 + dx, y0 + dy);
					north[dy * width + dx] = a;
					east[dy * width + dx] = b;
				}
			// Snapshot of the base decision before extension; BaseAt reads it so the kit pass can
			// tell base segments from added ones.
			System.Array.Copy(north, baseNorth, north.Length);
			System.Array.Copy(east, baseEast, east.Length);
			for (var n = 0; n < Rounds; n++)
				Extend();
		}

		/// <summary>
		/// Extends the runs of standing and lying segments by one cell: a wall
		/// cell next to the end of a run takes the run on when the run
		/// connects to something there, or when a segment beside it already
		/// stands. A batch is decided whole before any of it is applied, which
		/// keeps the answer the same whatever order the cells are walked in.
		/// </summary>
		void Extend()
		{
			var n = width * height;
			var rWest = new bool[n];
			var rEast = new bool[n];
			var lSouth = new bool[n];
			var lNorth = new bool[n];
			var sideNorth = new bool[n];
			var sideEast = new bool[n];
			var sideSouth = new bool[n];
			var sideWest = new bool[n];
			// The outer ring of cells is skipped, so neighbour reads at index ± 1 and ± width stay
			// in the array.
			for (var dy = 1; dy < height - 1; dy++)
				for (var dx = 1; dx < width - 1; dx++)
				{
					var at = dy * width + dx;
					if (kind[at] != CellKind.Wall)
						continue;
					var x = x0 + dx;
					var y = y0 + dy;
					// Each cell reads the lone arm at its own corner and at the west and south
					// neighbours' corners, taken from the state before this round.
					var center = LoneArm(x, y);
					var west = LoneArm(x - 1, y);
					var south = LoneArm(x, y - 1);
					if (!north[at])
					{
						rWest[at] = west == Arm.West;
						rEast[at] = center == Arm.East;
						sideNorth[at] = west == Arm.South || west == Arm.North;
						sideSouth[at] = center == Arm.South || center == Arm.North;
					}
					if (!east[at])
					{
						lSouth[at] = south == Arm.South;
						lNorth[at] = center == Arm.North;
						sideWest[at] = south == Arm.West || south == Arm.East;
						sideEast[at] = center == Arm.West || center == Arm.East;
					}
				}
			var addNorth = new bool[n];
			var addEast = new bool[n];

			bool Stands(int x, int y)
			{
				return LoneArm(x, y) != Arm.None;
			}

			// self names which of this cell's four candidate ends is asking (0 west row, 1 east
			// row, 2 south column, 3 north column), so a run end does not count itself as what it
			// connects to.
			bool Connects(int x, int y, int self)
			{
				if (Stands(x, y))
					return true;
				var at = (y - y0) * width + (x - x0);
				if (self != 0 && rWest[at])
					return true;
				// The bound check keeps at + 1 from wrapping to the next row's first cell.
				if (self != 1 && x + 1 < x0 + width && rEast[at + 1])
					return true;
				if (self != 2 && lSouth[at])
					return true;
				if (self != 3 && y + 1 < y0 + height && lNorth[at + width])
					return true;
				return false;
			}

			// A run with nothing to connect to may still hook onto a wall cell
			// beside its end whose segment across it does not stand yet, when
			// a segment next to that cell does.
			bool HookFromVertical(int x, int y)
			{
				var at = (y - y0) * width + (x - x0);
				if (kind[at] == CellKind.Wall && !north[at] && Stands(x - 1, y))
				{
					addNorth[at] = true;
					return true;
				}
				if (x + 1 < x0 + width && kind[at + 1] == CellKind.Wall && !north[at + 1] && Stands(x + 1, y))
				{
					addNorth[at + 1] = true;
					return true;
				}
				return false;
			}

			bool HookFromHorizontal(int x, int y)
			{
				var at = (y - y0) * width + (x - x0);
				if (kind[at] == CellKind.Wall && !east[at] && Stands(x, y - 1))
				{
					addEast[at] = true;
					return true;
				}
				if (y + 1 < y0 + height && kind[at + width] == CellKind.Wall && !east[at + width]
					&& Stands(x, y + 1))
				{
					addEast[at + width] = true;
					return true;
				}
				return false;
			}

			// Candidates were all gathered from the unchanged state above; only now are additions
			// decided, and they are applied together afterwards.
			for (var dy = 1; dy < height - 1; dy++)
				for (var dx = 1; dx < width - 1; dx++)
				{
					var at = dy * width + dx;
					var x = x0 + dx;
					var y = y0 + dy;
					if (rWest[at])
					{
						if (Connects(x, y, 0) || HookFromHorizontal(x, y))
							addNorth[at] = true;
					}
					if (rEast[at])
					{
						if (Connects(x - 1, y, 1) || HookFromHorizontal(x - 1, y))
							addNorth[at] = true;
					}
					if (lSouth[at])
					{
						if (Connects(x, y, 2) || HookFromVertical(x, y))
							addEast[at] = true;
					}
					if (lNorth[at])
					{
						if (Connects(x, y - 1, 3) || HookFromVertical(x, y - 1))
							addEast[at] = true;
					}
					if (sideNorth[at] && Stands(x, y))
						addNorth[at] = true;
					if (sideSouth[at] && Stands(x - 1, y))
						addNorth[at] = true;
					if (sideWest[at] && Stands(x, y))
						addEast[at] = true;
					if (sideEast[at] && Stands(x, y - 1))
						addEast[at] = true;
				}
			for (var at = 0; at < n; at++)
			{
				if (addNorth[at])
					north[at] = true;
				if (addEast[at])
					east[at] = true;
			}
		}

		/// <summary>A wall cell's base decision: its row stands where a run of
		/// at least three wall cells fronts cleared ground, or ends in it; only
		/// a cell whose row does not stand may have its column lie.</summary>
		(bool, bool) Base(int x, int y)
		{
			if (Kind(x, y) != CellKind.Wall)
				return (false, false);

			bool RunVisible(System.Func<int, bool> fronts)
			{
				if (fronts(0))
				{
					// The run counts as visible when this cell and two neighbours in line qualify:
					// two after, two before, or one on each side.
					if ((fronts(1) && fronts(2)) || (fronts(-1) && fronts(-2)) ||
						(fronts(1) && fronts(-1)))
						return true;
				}
				return false;
			}

			// A wall with two cells of cleared ground below it.
			bool NorthEdgeVisible(int dx)
			{
				return Kind(x + dx, y) == CellKind.Wall &&
					Kind(x + dx, y - 1) == CellKind.Floor &&
					Kind(x + dx, y - 2) == CellKind.Floor;
			}

			// A wall with two cells of cleared ground west of it.
			bool WestEdgeVisible(int dy)
			{
				return Kind(x, y + dy) == CellKind.Wall &&
					Kind(x - 1, y + dy) == CellKind.Floor &&
					Kind(x - 2, y + dy) == CellKind.Floor;
			}

			// A wall with no wall below it, the start of a short column of
			// wall that ends in two cells of cleared ground above.
			bool NorthEdgeGap(int dx)
			{
				if (Kind(x + dx, y) != CellKind.Wall || Kind(x + dx, y - 1) == CellKind.Wall)
					return false;
				// Looks up at most Thickness cells; the column must be unbroken wall until two
				// ground cells follow, otherwise no gap.
				for (var k = 0; k < Thickness; k++)
				{
					if (Kind(x + dx, y + k + 1) == CellKind.Floor && Kind(x + dx, y + k + 2) == CellKind.Floor)
						return true;
					if (Kind(x + dx, y + k + 1) != CellKind.Wall)
						return false;
				}
				return false;
			}

			// A wall with no wall west of it, the start of a short row of
			// wall that ends in two cells of cleared ground to the east.
			bool EastEdgeGap(int dy)
			{
				if (Kind(x, y + dy) != CellKind.Wall || Kind(x - 1, y + dy) == CellKind.Wall)
					return false;
				for (var k = 0; k < Thickness; k++)
				{
					if (Kind(x + k + 1, y + dy) == CellKind.Floor && Kind(x + k + 2, y + dy) == CellKind.Floor)
						return true;
					if (Kind(x + k + 1, y + dy) != CellKind.Wall)
						return false;
				}
				return false;
			}

			var northStands = RunVisible(NorthEdgeVisible) || RunVisible(NorthEdgeGap);
			// Row wins over column: a cell never gets both from the base rules.
			var eastStands = !northStands && (RunVisible(WestEdgeVisible) || RunVisible(EastEdgeGap));
			return (northStands, eastStands);
		}

		/// <summary>The segment meeting a cell's near corner on its own, by
		/// the side it lies on; none, or several when more than one meets
		/// there.</summary>
		Arm LoneArm(int x, int y)
		{
			var (stands, lies) = FacesAt(x, y);
			var eastStands = FacesAt(x + 1, y).Stands;
			var northLies = FacesAt(x, y + 1).Lies;
			var span = (stands ? 1 : 0) + (lies ? 1 : 0) + (eastStands ? 1 : 0) + (northLies ? 1 : 0);
			if (span == 0)
				return Arm.None;
			// Several and None both count as "not lone", so an end already met by two segments is
			// never extended from.
			if (span > 1)
				return Arm.Several;
			if (stands)
				return Arm.West;
			if (lies)
				return Arm.South;
			return eastStands ? Arm.East : Arm.North;
		}
	}
}
