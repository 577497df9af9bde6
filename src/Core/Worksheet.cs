using System;
using System.Globalization;
using NativeExcel.Formula;

namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet: its cells, rows and columns, view, print settings, breaks, hyperlinks, names and
	/// protection. Row and column pairs of the Set/Get methods are 0-based.
	/// </summary>
	public class Worksheet
	{
		private Workbook _book;
		private int _sheetid;
		private CellRange _selection;

		public string _Rid;
		public string Name;
		public XlSheetVisibility Visible = XlSheetVisibility.xlSheetVisible;
		public string VBAObjectName = "";
		private PageSetup _pagesetup = new PageSetup();
		public Outline Outline = new Outline();
		public bool DisplayRightToLeft;
		public bool DisplayGridlines = true;
		public bool DisplayZeros = true;
		public bool Selected;
		public int ScrollRow = 1;
		public int ScrollColumn = 1;
		public int Zoom = 100;
		public bool FreezePanes;
		public Pane Pane;
		public double StandardWidth = 8.43;
		public double StandardHeight = 15;
		public ColumnList columnlist;
		public RowList rowlist;
		public CellsHeap cellsheap = new CellsHeap();
		public PageBreaks HPageBreaks = new PageBreaks();
		public PageBreaks VPageBreaks = new PageBreaks();
		public Protection protect = new Protection();
		public CustomHyperlinkList CustomHyperlinks = new CustomHyperlinkList();

		internal Worksheet(Workbook ABook, int ASheetID)
		{
			_book = ABook;
			_sheetid = ASheetID;
			columnlist = new ColumnList(ABook._XFList);
			rowlist = new RowList(ABook._XFList);
		}

		#region Accessors
		public Workbook Workbook { get { return _book; } }
		public int SheetID { get { return _sheetid; } }
		public PageSetup PageSetup { get { return _pagesetup; } }

		/// <summary>
		/// The 1-based position in the workbook.
		/// </summary>
		public int Index { get { return _book.Worksheets.IndexOf(this); } }

		/// <summary>
		/// The sheet's own defined names, the collection Workbook.Names.GetChild(SheetID) gives.
		/// </summary>
		public DefinedNames Names { get { return _book.Names.GetOrAddChild(_sheetid); } }

		public CellRange Cells { get { return new CellRange(this, 0, 0, 1048575, 16383); } }

		/// <summary>
		/// A1 until a range is selected.
		/// </summary>
		public CellRange Selection {
			get { return _selection != null ? _selection : Cells[1, 1]; }
			internal set { _selection = value; }
		}

		/// <summary>
		/// The area the cells cover, A1 when there are none.
		/// </summary>
		public CellRange UsedRange {
			get {
				if (cellsheap.MinRow < 0) return Cells[1, 1];
				return new CellRange(this, cellsheap.MinRow, cellsheap.MinCol, cellsheap.MaxRow, cellsheap.MaxCol);
			}
		}

		/// <summary>
		/// Setting a split creates the Pane.
		/// </summary>
		public double SplitRow {
			get { return Pane == null ? 0 : Pane.SplitRow; }
			set { GetPane().SplitRow = value; }
		}

		public double SplitColumn {
			get { return Pane == null ? 0 : Pane.SplitColumn; }
			set { GetPane().SplitColumn = value; }
		}
		#endregion

		#region Public Methods
		public void Activate() {
			_book._activesheet = this;
		}

		public void SetXFIndex(int row, int col, int xf) {
			CellRef c = GetCell(row, col);
			_book._XFList.DecReferredCount(c.XFIndex);
			_book._XFList.IncReferredCount(xf);
			c.XFIndex = xf;
		}

		/// <summary>
		/// Makes the cell refer to shared string index.
		/// </summary>
		public void SetCellSSTLabel(int row, int col, int index) {
			CellRef c = GetCell(row, col);
			ClearValue(c);
			_book.SST[index].IncRefCount();
			c.ValueType = CellRefValueType.String;
			c.StringIndex = index;
		}

		/// <summary>
		/// null for a cell without a formula.
		/// </summary>
		public CompiledFormula GetCompiledFormula(int row, int col) {
			CellRef c = cellsheap.GetValue(row, col);
			return c != null && c.ValueType == CellRefValueType.Formula ? c.Formula : null;
		}

		public void SetCompiledFormula(int row, int col, CompiledFormula formula) {
			CellRef c = GetCell(row, col);
			ClearValue(c);
			c.ValueType = CellRefValueType.Formula;
			c.Formula = formula;
		}
		#endregion

		#region Internal Methods
		private Pane GetPane() {
			if (Pane == null) Pane = new Pane();
			return Pane;
		}

		/// <summary>
		/// The cell at row, col, created with format slot 0 when there is none.
		/// </summary>
		internal CellRef GetCell(int row, int col) {
			CellRef c = cellsheap.GetValue(row, col);
			if (c == null) {
				c = new CellRef();
				cellsheap.Add(row, col, c);
				rowlist.AddCell(row, col);
				_book._XFList.IncReferredCount(0);
			}
			return c;
		}

		private void ClearValue(CellRef c) {
			if (c.ValueType == CellRefValueType.String) _book.SST[c.StringIndex].DecRefCount();
			c.ValueType = CellRefValueType.Empty;
			c.Formula = null;
		}

		/// <summary>
		/// Sets one cell as CellRange.Value does.
		/// </summary>
		internal void SetValue(int row, int col, object value) {
			string s = value as string;
			double d;
			if (s != null && s.StartsWith("=")) {
				SetCompiledFormula(row, col, _book.FormulaEngine.Compile(s.Substring(1), _sheetid, true));
				return;
			}
			if (s != null && !s.StartsWith("'") && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
				&& !double.IsNaN(d) && !double.IsInfinity(d))
				value = d;
			CellRef c = GetCell(row, col);
			ClearValue(c);
			if (value is string) {
				c.StringIndex = _book.SST.AddString(s.StartsWith("'") ? s.Substring(1) : s);
				c.ValueType = CellRefValueType.String;
			} else if (value is bool) {
				c.BoolValue = (bool)value;
				c.ValueType = CellRefValueType.Boolean;
			} else if (value is DateTime) {
				DateTime start = _book._1904 != 0 ? new DateTime(1904, 1, 1) : new DateTime(1899, 12, 30);
				c.Number = ((DateTime)value - start).TotalDays;
				c.ValueType = CellRefValueType.DateTime;
			} else if (value != null) {
				c.Number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				c.ValueType = CellRefValueType.DoubleNumber;
			}
		}

		/// <summary>
		/// Each cell of the area gets Merged and the area's top-left cell, which keeps the corners.
		/// </summary>
		internal void MergeArea(int r1, int c1, int r2, int c2) {
			if (r1 == r2 && c1 == c2) return;
			CellRef top = GetCell(r1, c1);
			top.MergedAreaRow1 = r1;
			top.MergedAreaCol1 = c1;
			top.MergedAreaRow2 = r2;
			top.MergedAreaCol2 = c2;
			for (int row = r1; row <= r2; row++)
				for (int col = c1; col <= c2; col++) {
					CellRef c = GetCell(row, col);
					c.Merged = true;
					c.MergeCell = top;
				}
		}
		#endregion
	}
}
