using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's horizontal or vertical page breaks; the indexer is 1-based.
	/// </summary>
	public class PageBreaks
	{
		private ArrayList _items = new ArrayList();

		public PageBreak Add(CellRange Location) {
			PageBreak r = new PageBreak(Location);
			_items.Add(r);
			return r;
		}

		public int Count {
			get { return _items.Count; }
		}

		public PageBreak this[int Index] {
			get { return (PageBreak)_items[Index - 1]; }
		}
	}
}
