using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The sheets of a workbook in order; the indexer is 1-based.
	/// </summary>
	public class Worksheets
	{
		private Workbook _book;
		private ArrayList _items = new ArrayList();
		private int _lastid;
		/// <summary>
		/// The 0-based first sheet shown in the tab bar.
		/// </summary>
		public int _firstsheet;

		internal Worksheets(Workbook ABook)
		{
			_book = ABook;
		}

		public int Count {
			get { return _items.Count; }
		}

		public Worksheet this[int Index] {
			get { return (Worksheet)_items[Index - 1]; }
		}

		/// <summary>
		/// Appends "SheetN", N being its new sheet id 1, 2, ...
		/// </summary>
		public Worksheet Add() {
			Worksheet r = new Worksheet(_book, ++_lastid);
			r.Name = "Sheet" + _lastid;
			_items.Add(r);
			return r;
		}

		public void SetFirstSheet(int Index) {
			_firstsheet = Index - 1;
		}

		internal int IndexOf(Worksheet sheet) {
			return _items.IndexOf(sheet) + 1;
		}
	}
}
