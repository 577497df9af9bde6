using NativeExcel.Formula;

namespace NativeExcel.Core
{
	/// <summary>
	/// A cell: its format slot, its value (a number, a date as a serial number, a shared string,
	/// a boolean or a compiled formula) and, for a merged area, the top-left cell of the area.
	/// </summary>
	public class CellRef
	{
		public int XFIndex;
		public CellRefValueType ValueType;
		public int StringIndex = -1;
		public bool BoolValue;
		internal double Number;
		internal CompiledFormula Formula;
		private bool _calculating;
		public bool Merged;
		public CellRef MergeCell;
		/// <summary>
		/// The 0-based corners of the merged area, kept on its top-left cell.
		/// </summary>
		public int MergedAreaRow1, MergedAreaCol1, MergedAreaRow2, MergedAreaCol2;

		/// <summary>
		/// A double for numbers and dates, the text of a string, a bool, or a formula's value;
		/// null for an empty cell or a formula without a value.
		/// </summary>
		public object GetValue(Worksheet sheet) {
			switch (ValueType) {
				case CellRefValueType.DoubleNumber:
				case CellRefValueType.DateTime:
					return Number;
				case CellRefValueType.String:
					return sheet.Workbook.SST[StringIndex].Value;
				case CellRefValueType.Boolean:
					return BoolValue;
				case CellRefValueType.Formula:
					object r;
					return GetCellValue(sheet, out r) == CalcRetCode.Ok ? r : null;
			}
			return null;
		}

		/// <summary>
		/// "=" and the formula text; "" for a cell without a formula.
		/// </summary>
		public object GetFormula(Worksheet sheet) {
			return ValueType == CellRefValueType.Formula ? "=" + Formula.ToString() : "";
		}

		/// <summary>
		/// The formula's value, computed on the sheet's workbook; NotCalculated for what is not
		/// computed here, and for a cell met again while it is being computed. A cell without a
		/// formula gives its value.
		/// </summary>
		public CalcRetCode GetCellValue(Worksheet sheet, out object Value) {
			if (ValueType != CellRefValueType.Formula) {
				Value = GetValue(sheet);
				return CalcRetCode.Ok;
			}
			Value = null;
			if (_calculating) return CalcRetCode.NotCalculated;
			_calculating = true;
			try {
				return CalculationEngine.Calculate(Formula, sheet, out Value);
			} finally {
				_calculating = false;
			}
		}
	}
}
