using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's cells by 0-based row and column, and the bounds of the area they cover.
	/// </summary>
	public class CellsHeap
	{
		private Hashtable _cells = new Hashtable();
		internal int MinRow = -1, MinCol = -1, MaxRow = -1, MaxCol = -1;

		private static long Key(int row, int col) {
			return ((long)row << 16) | (uint)col;
		}

		/// <summary>
		/// null for no cell.
		/// </summary>
		public CellRef GetValue(int row, int col) {
			return (CellRef)_cells[Key(row, col)];
		}

		internal void Add(int row, int col, CellRef cell) {
			_cells[Key(row, col)] = cell;
			if (MinRow < 0 || row < MinRow) MinRow = row;
			if (MinCol < 0 || col < MinCol) MinCol = col;
			if (row > MaxRow) MaxRow = row;
			if (col > MaxCol) MaxCol = col;
		}
	}
}
