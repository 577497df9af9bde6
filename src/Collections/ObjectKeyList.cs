using System;
using System.Collections;

namespace NativeExcel.Collections
{
	/// <summary>
	/// A list of style objects at indexes from _StartIndex on, with a lookup from an equal object
	/// (Equals and GetHashCode) to its index, so equal styles are stored once. Entries are never
	/// changed in place, since many formats may share one. For saving, a referred list holds the
	/// entries in use in index order, each transformed by TransformKey.
	/// </summary>
	public class ObjectKeyList
	{
		#region Properties
		protected int _StartIndex;
		/// <summary>
		/// That many leading entries are always saved.
		/// </summary>
		protected int _DefaultCount;
		/// <summary>
		/// What GetValue gives for an index the list does not hold.
		/// </summary>
		protected object _DefaultKey;
		private ArrayList _items;
		private Hashtable _lookup;
		private int _transformmode;
		private ArrayList _referred;
		private Hashtable _saveindex;
		#endregion

		#region Constructors and Destructors
		public ObjectKeyList()
		{
			_items = new ArrayList();
			_lookup = new Hashtable();
			_referred = new ArrayList();
			_saveindex = new Hashtable();
		}
		#endregion

		#region Accessors
		public int TransformMode {
			get { return _transformmode; }
			set { _transformmode = value; }
		}

		public int ReferredListSize {
			get { return _referred.Count; }
		}

		/// <summary>
		/// The indexes past the last one held.
		/// </summary>
		internal int Count {
			get { return _StartIndex + _items.Count; }
		}
		#endregion

		#region Public Methods
		public object GetValue(int index) {
			int i = index - _StartIndex;
			object r = null;
			if (i >= 0 && i < _items.Count) r = _items[i];
			return r != null ? r : _DefaultKey;
		}

		/// <summary>
		/// Stores key at index, growing the list, and makes an equal object find this index.
		/// </summary>
		public void SetItem(int index, object key) {
			int i = index - _StartIndex;
			while (_items.Count <= i) _items.Add(null);
			object old = _items[i];
			if (old != null && _lookup.ContainsKey(old) && (int)_lookup[old] == index) _lookup.Remove(old);
			_items[i] = key;
			if (key != null) _lookup[key] = index;
		}

		/// <summary>
		/// The index of an entry equal to key, else the index where key is appended.
		/// </summary>
		public int NewValue(object key) {
			if (_lookup.ContainsKey(key)) return (int)_lookup[key];
			int index = Count;
			SetItem(index, key);
			return index;
		}

		/// <summary>
		/// The index for key, a changed copy of entry index. That entry stays as it is; one the
		/// list does not hold yet is stored first, so it keeps what GetValue gave for it.
		/// </summary>
		public int ChangeValue(int index, object key) {
			if (index >= Count) SetItem(index, GetValue(index));
			return NewValue(key);
		}

		public void SetKeyIndex(object key, uint index) {
			_lookup[key] = (int)index;
		}

		/// <summary>
		/// The saved form of key; here a copy.
		/// </summary>
		public virtual object TransformKey(object key) {
			return key == null ? null : ((ICloneable)key).Clone();
		}

		/// <summary>
		/// Builds the referred list from the indexes in used and the first _DefaultCount entries,
		/// in index order. Under a TransformMode other than 0, entries whose transformed values
		/// are equal share one item.
		/// </summary>
		public void CreateReferredList(ICollection used) {
			ArrayList indexes = new ArrayList();
			for (int i = 0; i < _DefaultCount; i++) indexes.Add(_StartIndex + i);
			foreach (int index in used)
				if (!indexes.Contains(index)) indexes.Add(index);
			indexes.Sort();
			_referred.Clear();
			_saveindex.Clear();
			Hashtable byvalue = new Hashtable();
			foreach (int index in indexes) {
				object value = TransformKey(GetValue(index));
				if (_transformmode != 0 && value != null && byvalue.ContainsKey(value)) {
					_saveindex[index] = byvalue[value];
					continue;
				}
				_referred.Add(new ReferredItem(value));
				_saveindex[index] = _referred.Count;
				if (_transformmode != 0 && value != null) byvalue[value] = _referred.Count;
			}
		}

		public ReferredItem GetReferredListItem(int i) {
			return (ReferredItem)_referred[i];
		}

		/// <summary>
		/// The 1-based position of the entry's item in the referred list, 0 when it is not saved.
		/// </summary>
		public int GetSaveIndex(int index) {
			object r = _saveindex[index];
			return r != null ? (int)r : 0;
		}
		#endregion

		#region ReferredItem class
		public class ReferredItem
		{
			public object Value;

			public ReferredItem(object AValue)
			{
				Value = AValue;
			}
		}
		#endregion
	}
}
