using System;
using System.Collections;
using NativeExcel.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The workbook's formats: slots of FormatValue with reference counts, and the fonts, fills,
	/// borders, number formats, named styles and colours they use. Only slots with references
	/// are saved.
	/// </summary>
	public class XFList
	{
		#region Properties
		private ArrayList _formats;
		private ArrayList _refcounts;
		private XLSStyleFonts _fonts;
		private XLSStyleFills _fills;
		private XLSStyleBorders _borders;
		private XLSNumFormats _numformats;
		private ColorManager _colormanager;
		private ArrayList _referred;
		private Hashtable _saveindex;
		public ArrayList styles;
		#endregion

		#region Constructors and Destructors
		public XFList()
		{
			Clear();
		}
		#endregion

		#region Accessors
		public XLSStyleFonts Fonts { get { return _fonts; } }
		public XLSStyleFills Fills { get { return _fills; } }
		public XLSStyleBorders Borders { get { return _borders; } }
		public XLSNumFormats numformats { get { return _numformats; } }
		public ColorManager ColorManager { get { return _colormanager; } }
		public ColorPalette Colors { get { return _colormanager.Palette; } }
		public int ReferredListSize { get { return _referred.Count; } }
		/// <summary>
		/// The slots past the last one held.
		/// </summary>
		public int Count { get { return _formats.Count; } }
		#endregion

		#region Public Methods
		/// <summary>
		/// Empties every table and puts back the default palette.
		/// </summary>
		public void Clear() {
			_colormanager = new ColorManager();
			_formats = new ArrayList();
			_refcounts = new ArrayList();
			_fonts = new XLSStyleFonts();
			_fills = new XLSStyleFills();
			_borders = new XLSStyleBorders(_colormanager);
			_numformats = new XLSNumFormats();
			_referred = new ArrayList();
			_saveindex = new Hashtable();
			styles = new ArrayList();
		}

		/// <summary>
		/// Slot 0 the Normal style, 1-14 and 16-20 style records like it, 15 the default cell
		/// format; font 0 Calibri 11, the fills none and gray125, one empty border. Slots 0 and 15
		/// keep one reference of their own, so they are always saved.
		/// </summary>
		public void FillDefault2007() {
			FontValue font = new FontValue();
			font.Family = 2;
			_fonts[0] = font;
			_fills.SetItem(0, new XLSStyleFill());
			XLSStyleFill gray = new XLSStyleFill();
			gray.PatternType = (byte)ColorPattern.PatternGray125;
			_fills.SetItem(1, gray);
			_borders.SetItem(0, new XLSStyleBorder());
			for (int i = 0; i <= 20; i++) {
				FormatValue f = new FormatValue();
				f.styleIndex = i == 15 ? 0 : -1;
				SetItem(i, f);
				if (i != 0 && i != 15) DecReferredCount(i);
			}
		}

		public FormatValue this[int Index] {
			get { return Index < _formats.Count ? (FormatValue)_formats[Index] : null; }
		}

		/// <summary>
		/// Stores f at Index and adds one reference to it.
		/// </summary>
		public void SetItem(int Index, FormatValue f) {
			while (_formats.Count <= Index) {
				_formats.Add(null);
				_refcounts.Add(0);
			}
			_formats[Index] = f;
			IncReferredCount(Index);
		}

		public void IncReferredCount(int Index) {
			if (Index < _refcounts.Count) _refcounts[Index] = (int)_refcounts[Index] + 1;
		}

		/// <summary>
		/// Never goes below 0.
		/// </summary>
		public void DecReferredCount(int Index) {
			if (Index < _refcounts.Count && (int)_refcounts[Index] > 0) _refcounts[Index] = (int)_refcounts[Index] - 1;
		}

		public void CopyFormat(int FromIndex, int ToIndex) {
			FormatValue f = (FormatValue)((FormatValue)_formats[FromIndex]).Clone();
			int refs = ToIndex < _refcounts.Count ? (int)_refcounts[ToIndex] : 0;
			SetItem(ToIndex, f);
			_refcounts[ToIndex] = refs;
		}

		/// <summary>
		/// The saved formats are the slots with references, in slot order. The saved fonts, fills
		/// and borders are those they use, plus the fonts FontIsUsed names, plus each table's
		/// always-saved leading entries. Mode goes to each table's TransformMode.
		/// </summary>
		public void CreateAllReferredList(int mode, ItemIsReferred FontIsUsed) {
			_referred.Clear();
			_saveindex.Clear();
			Hashtable fonts = new Hashtable(), fills = new Hashtable(), borders = new Hashtable();
			for (int i = 0; i < _formats.Count; i++) {
				FormatValue f = (FormatValue)_formats[i];
				if (f == null || (int)_refcounts[i] == 0) continue;
				_saveindex[i] = _referred.Count;
				_referred.Add(new ObjectKeyList.ReferredItem(f));
				fonts[f.fontIndex] = true;
				fills[f.fillIndex] = true;
				borders[f.borderIndex] = true;
			}
			for (int i = 0; i < _fonts.Count; i++)
				if (FontIsUsed != null && FontIsUsed(i)) fonts[i] = true;
			_fonts.TransformMode = mode;
			_fills.TransformMode = mode;
			_borders.TransformMode = mode;
			_fonts.CreateReferredList(fonts.Keys);
			_fills.CreateReferredList(fills.Keys);
			_borders.CreateReferredList(borders.Keys);
		}

		public ObjectKeyList.ReferredItem GetReferredListItem(int i) {
			return (ObjectKeyList.ReferredItem)_referred[i];
		}

		/// <summary>
		/// The 0-based position of the slot among the saved formats, -1 when it is not saved.
		/// </summary>
		public int GetSaveIndex(int Index) {
			object r = _saveindex[Index];
			return r != null ? (int)r : -1;
		}
		#endregion
	}
}
