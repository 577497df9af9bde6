using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// Custom number formats by id.
	/// </summary>
	public class XLSNumFormats
	{
		private Hashtable _formats = new Hashtable();
		private int _listsize;

		/// <summary>
		/// null for an id without a format.
		/// </summary>
		public string this[int id] {
			get { return (string)_formats[id]; }
			set {
				_formats[id] = value;
				if (id >= _listsize) _listsize = id + 1;
			}
		}

		/// <summary>
		/// The highest id + 1.
		/// </summary>
		public int ListSize {
			get { return _listsize; }
		}

		public bool FmtExists(string Format) {
			return _formats.ContainsValue(Format);
		}
	}
}
