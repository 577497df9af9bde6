using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A rectangle of cells of a sheet. FirstRow, FirstCol, LastRow and LastCol are 0-based; Row,
	/// Column and the indexers are 1-based, the indexers relative to the range.
	/// </summary>
	public class CellRange
	{
		private Worksheet _sheet;
		public readonly int FirstRow, FirstCol, LastRow, LastCol;

		internal CellRange(Worksheet ASheet, int r1, int c1, int r2, int c2)
		{
			_sheet = ASheet;
			FirstRow = r1;
			FirstCol = c1;
			LastRow = r2;
			LastCol = c2;
		}

		public int Row { get { return FirstRow + 1; } }
		public int Column { get { return FirstCol + 1; } }
		public int RowsCount { get { return LastRow - FirstRow + 1; } }
		public int ColumnsCount { get { return LastCol - FirstCol + 1; } }

		public CellRange this[int row, int col] {
			get { return this[row, col, row, col]; }
		}

		public CellRange this[int row1, int col1, int row2, int col2] {
			get { return new CellRange(_sheet, FirstRow + row1 - 1, FirstCol + col1 - 1, FirstRow + row2 - 1, FirstCol + col2 - 1); }
		}

		/// <summary>
		/// The sum of the columns' widths in characters, StandardWidth where a column has none.
		/// </summary>
		public double Width {
			get {
				double Result = 0;
				for (int col = FirstCol; col <= LastCol; col++) {
					ColumnInfo c = _sheet.columnlist.GetColumn(col);
					Result += c != null && c.Width >= 0 ? c.Width : _sheet.StandardWidth;
				}
				return Result;
			}
		}

		/// <summary>
		/// The sum of the rows' heights in points, StandardHeight where a row has none.
		/// </summary>
		public double Height {
			get {
				double Result = 0;
				for (int row = FirstRow; row <= LastRow; row++) {
					RowInfo r = _sheet.rowlist.GetRow(row);
					Result += r != null && r.Height >= 0 ? r.Height : _sheet.StandardHeight;
				}
				return Result;
			}
		}

		/// <summary>
		/// Get: the top-left cell's value. Set, on each cell: a number, bool or date (as its serial
		/// number); text starting with ' is the text after it, text starting with = a formula,
		/// other text that reads as a number that number, the rest text; null empties the cells.
		/// </summary>
		public object Value {
			get {
				CellRef c = _sheet.cellsheap.GetValue(FirstRow, FirstCol);
				return c == null ? null : c.GetValue(_sheet);
			}
			set {
				for (int row = FirstRow; row <= LastRow; row++)
					for (int col = FirstCol; col <= LastCol; col++)
						_sheet.SetValue(row, col, value);
			}
		}

		public void Select() {
			_sheet.Selection = this;
		}

		/// <summary>
		/// Merges the area, or with across each of its rows on its own.
		/// </summary>
		public void Merge(bool across) {
			if (across) {
				for (int row = FirstRow; row <= LastRow; row++) _sheet.MergeArea(row, FirstCol, row, LastCol);
			} else
				_sheet.MergeArea(FirstRow, FirstCol, LastRow, LastCol);
		}
	}
}
