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
		/// The formula's value; NotCalculated, as values are not computed yet.
		/// </summary>
		public CalcRetCode GetCellValue(Worksheet sheet, out object Value) {
			Value = null;
			return CalcRetCode.NotCalculated;
		}
	}
}
