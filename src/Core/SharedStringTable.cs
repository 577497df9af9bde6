using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The workbook's shared strings. Cells refer to an item by its position; the position saved
	/// (the external index) counts only items that cells refer to.
	/// </summary>
	public class SharedStringTable
	{
		private ArrayList _items = new ArrayList();
		/// <summary>
		/// Text without runs to its position, so equal text shares one item.
		/// </summary>
		private Hashtable _plain = new Hashtable();

		public int Count {
			get { return _items.Count; }
		}

		public SSTItem this[int Index] {
			get { return (SSTItem)_items[Index]; }
		}

		/// <summary>
		/// Appends the item in file order, as cells refer to the position.
		/// </summary>
		public void InternalAddItem(SSTItem item) {
			if (item.FormatingRunsCount == 0 && !_plain.ContainsKey(item.Value)) _plain[item.Value] = _items.Count;
			_items.Add(item);
		}

		/// <summary>
		/// The position of the text's item, added when there is none, with one more reference.
		/// </summary>
		public int AddString(string text) {
			object i = _plain[text];
			if (i == null) {
				InternalAddItem(new SSTItem(text));
				return _items.Count - 1;
			}
			this[(int)i].IncRefCount();
			return (int)i;
		}

		/// <summary>
		/// Items with references get 0, 1, 2 ... in order; the others -1.
		/// </summary>
		public void InitExternalIndexes() {
			int n = 0;
			foreach (SSTItem item in _items)
				item.ExternalIndex = item.RefCount > 0 ? n++ : -1;
		}

		public int GetExternalIndex(int Index) {
			return this[Index].ExternalIndex;
		}

		/// <summary>
		/// The items with references.
		/// </summary>
		public int UniqueCount {
			get {
				int n = 0;
				foreach (SSTItem item in _items)
					if (item.RefCount > 0) n++;
				return n;
			}
		}

		/// <summary>
		/// All references.
		/// </summary>
		public int TotalCount {
			get {
				int n = 0;
				foreach (SSTItem item in _items) n += item.RefCount;
				return n;
			}
		}

		/// <summary>
		/// Whether a referenced item has a run in this font.
		/// </summary>
		public bool FontIsUsed(int font) {
			foreach (SSTItem item in _items)
				if (item.RefCount > 0)
					foreach (FormatingRunsItem r in item.fr)
						if (r.FontIndex == font) return true;
			return false;
		}
	}
}
