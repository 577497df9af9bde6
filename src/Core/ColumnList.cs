using System;
using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's column settings by 0-based index.
	/// </summary>
	public class ColumnList
	{
		private SortedList _cols = new SortedList();
		private XFList _xflist;
		private int _maxoutlinelevel;

		public ColumnList(XFList AXFList)
		{
			_xflist = AXFList;
		}

		/// <summary>
		/// Width in 1/256 characters, 65535 for none. The column's format slot counts a reference.
		/// </summary>
		public void SetColInfo(int col, ushort width, bool hidden, int xf, byte outlineLevel) {
			ColumnInfo c = GetColumn(col);
			if (c == null) {
				c = new ColumnInfo();
				_cols[col] = c;
			}
			_xflist.DecReferredCount(c.xfindex);
			_xflist.IncReferredCount(xf);
			c.WidthUnits = width;
			c.Hidden = hidden;
			c.xfindex = xf;
			c.outlinelevel = outlineLevel;
		}

		/// <summary>
		/// null for a column not held.
		/// </summary>
		public ColumnInfo GetColumn(int col) {
			return (ColumnInfo)_cols[col];
		}

		/// <summary>
		/// From column from on, the next run of adjacent columns with equal settings that differ
		/// from the default.
		/// </summary>
		public bool FindNextColToStore(int from, out int first, out int last) {
			first = -1;
			last = -1;
			for (int i = 0; i < _cols.Count; i++) {
				int col = (int)_cols.GetKey(i);
				ColumnInfo c = (ColumnInfo)_cols.GetByIndex(i);
				if (first < 0) {
					if (col >= from && !c.IsDefault) first = last = col;
				} else if (col == last + 1 && c.SameAs(GetColumn(first)))
					last = col;
				else
					break;
			}
			return first >= 0;
		}

		public void CalcMaxOutlineLevel() {
			int max = 0;
			foreach (ColumnInfo c in _cols.Values) max = Math.Max(max, c.outlinelevel - 1);
			_maxoutlinelevel = max;
		}

		public int MaxOutlineLevel {
			get { return _maxoutlinelevel; }
		}

		/// <summary>
		/// The first column that is not hidden.
		/// </summary>
		public int GetFirstVisible() {
			int col = 0;
			while (GetColumn(col) != null && GetColumn(col).Hidden) col++;
			return col;
		}
	}
}
