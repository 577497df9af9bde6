using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's hyperlinks; the indexer is 1-based.
	/// </summary>
	public class CustomHyperlinkList
	{
		private ArrayList _items = new ArrayList();

		public CustomHyperlink Add(CellRange Range, string Address, string SubAddress, string ScreenTip, string TextToDisplay) {
			CustomHyperlink r = new CustomHyperlink();
			r.Range = Range;
			r.Address = Address;
			r.SubAddress = SubAddress;
			r.ScreenTip = ScreenTip;
			r.TextToDisplay = TextToDisplay;
			// Links are kept in adding order, and equal or overlapping ranges are all kept.
			_items.Add(r);
			return r;
		}

		public int Count {
			get { return _items.Count; }
		}

		public CustomHyperlink this[int Index] {
			// Index 1 is the first link. Index 0, or Count + 1, throws from ArrayList.
			get { return (CustomHyperlink)_items[Index - 1]; }
		}
	}
}
