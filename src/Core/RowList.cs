using System;
using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's rows by 0-based index: those set from a file and those with cells.
	/// </summary>
	public class RowList
	{
		private SortedList _rows = new SortedList();
		private XFList _xflist;
		private int _maxoutlinelevel;

		public RowList(XFList AXFList)
		{
			_xflist = AXFList;
		}

		/// <summary>
		/// Height in twips. The row's format slot counts a reference.
		/// </summary>
		public void SetRowInfo(int row, ushort heightTwips, bool customHeight, int xf, bool customFormat, bool hidden, byte outlineLevel, bool defined) {
			RowInfo r = AddRow(row);
			_xflist.DecReferredCount(r.xfindex);
			_xflist.IncReferredCount(xf);
			r.HeightTwips = heightTwips;
			r.CustomHeight = customHeight;
			r.xfindex = xf;
			r.CustomFormat = customFormat;
			r.Hidden = hidden;
			r.outlinelevel = outlineLevel;
			r.Defined = defined;
		}

		internal RowInfo AddRow(int row) {
			RowInfo r = GetRow(row);
			if (r == null) {
				r = new RowInfo();
				_rows[row] = r;
			}
			return r;
		}

		/// <summary>
		/// Notes a cell in the row; a row with cells is defined.
		/// </summary>
		internal void AddCell(int row, int col) {
			RowInfo r = AddRow(row);
			r.Defined = true;
			if (r.MinCol < 0 || col < r.MinCol) r.MinCol = col;
			if (col > r.MaxCol) r.MaxCol = col;
		}

		/// <summary>
		/// The first row held, -1 when none.
		/// </summary>
		public int MinRow {
			get { return _rows.Count > 0 ? (int)_rows.GetKey(0) : -1; }
		}

		public bool RowDefined(int row) {
			RowInfo r = GetRow(row);
			return r != null && r.Defined;
		}

		/// <summary>
		/// null for a row not held.
		/// </summary>
		public RowInfo GetRow(int row) {
			return (RowInfo)_rows[row];
		}

		/// <summary>
		/// The next defined row after row, -1 after the last.
		/// </summary>
		public int GetNextDefinedRow(int row) {
			for (int i = _rows.IndexOfKey(row) + 1; i < _rows.Count; i++)
				if (((RowInfo)_rows.GetByIndex(i)).Defined) return (int)_rows.GetKey(i);
			return -1;
		}

		public void CalcMaxOutlineLevel() {
			int max = 0;
			foreach (RowInfo r in _rows.Values) max = Math.Max(max, r.outlinelevel - 1);
			_maxoutlinelevel = max;
		}

		public int MaxOutlineLevel {
			get { return _maxoutlinelevel; }
		}

		/// <summary>
		/// The first row that is not hidden.
		/// </summary>
		public int GetFirstVisible() {
			int row = 0;
			while (GetRow(row) != null && GetRow(row).Hidden) row++;
			return row;
		}
	}
}
