using System.Collections.Generic;

namespace NativeExcel.Core
{
	/// <summary>
	/// A shared string: its text, its rich-text runs and the number of cells that refer to it.
	/// </summary>
	public class SSTItem
	{
		private string _value;
		private int _refcount;
		private int _lastfont;
		public List<FormatingRunsItem> fr;
		internal int ExternalIndex;

		/// <summary>
		/// Starts with one reference.
		/// </summary>
		public SSTItem(string AValue)
		{
			_value = AValue;
			_refcount = 1;
			_lastfont = -1;
			fr = new List<FormatingRunsItem>();
		}

		public string Value {
			get { return _value; }
		}

		public int RefCount {
			get { return _refcount; }
		}

		public int FormatingRunsCount {
			get { return fr.Count; }
		}

		public void IncRefCount() {
			_refcount++;
		}

		public void DecRefCount() {
			if (_refcount > 0) _refcount--;
		}

		/// <summary>
		/// Adds text; where its font differs from the previous piece's (-1 before the first, and
		/// for text without a run font), a run starts.
		/// </summary>
		public void Append(string text, int font) {
			if (font != _lastfont) {
				fr.Add(new FormatingRunsItem(_value.Length, font));
				_lastfont = font;
			}
			_value += text;
		}
	}
}
