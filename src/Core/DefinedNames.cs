using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The workbook's defined names, and through GetChild each sheet's own; the indexer is
	/// 1-based.
	/// </summary>
	public class DefinedNames
	{
		private ArrayList _items = new ArrayList();
		private Hashtable _children = new Hashtable();

		public DefinedName Add(string Name, string RefersTo, bool Visible) {
			DefinedName r = new DefinedName(Name, RefersTo, Visible);
			_items.Add(r);
			return r;
		}

		public int Count {
			get { return _items.Count; }
		}

		public DefinedName this[int Index] {
			get { return (DefinedName)_items[Index - 1]; }
		}

		/// <summary>
		/// The names of the sheet with that id; null when it has none.
		/// </summary>
		public DefinedNames GetChild(int SheetID) {
			DefinedNames r = (DefinedNames)_children[SheetID];
			return r != null && r.Count > 0 ? r : null;
		}

		internal DefinedNames GetOrAddChild(int SheetID) {
			DefinedNames r = (DefinedNames)_children[SheetID];
			if (r == null) {
				r = new DefinedNames();
				_children[SheetID] = r;
			}
			return r;
		}
	}
}
