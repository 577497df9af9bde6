using NativeExcel.Formula;

namespace NativeExcel.Core
{
	/// <summary>
	/// A workbook: its sheets, formats, shared strings, names and protection.
	/// </summary>
	public class Workbook
	{
		public XFList _XFList;
		public SharedStringTable SST;
		public FormulaEngine FormulaEngine;
		public XlReferenceStyle ReferenceStyle;
		/// <summary>
		/// Nonzero for the 1904 date system.
		/// </summary>
		public ushort _1904;
		public Protection protect;
		public DefinedNames Names;
		public string VBAObjectName;
		private Worksheets _sheets;
		internal Worksheet _activesheet;

		/// <summary>
		/// No sheets, the default formats.
		/// </summary>
		public Workbook()
		{
			FormulaEngine = new FormulaEngine();
			_XFList = new XFList();
			Clear();
		}

		public void Clear() {
			_XFList.Clear();
			_XFList.FillDefault2007();
			SST = new SharedStringTable();
			_sheets = new Worksheets(this);
			ReferenceStyle = XlReferenceStyle.xlA1;
			_1904 = 0;
			protect = new Protection();
			Names = new DefinedNames();
			VBAObjectName = "";
			_activesheet = null;
		}

		public Worksheets Worksheets { get { return _sheets; } }

		/// <summary>
		/// The sheet last activated, else the first.
		/// </summary>
		public Worksheet ActiveSheet {
			get { return _activesheet != null ? _activesheet : (_sheets.Count > 0 ? _sheets[1] : null); }
		}
	}
}
