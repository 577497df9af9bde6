using System;
using System.Globalization;
using NativeExcel.Core;

namespace NativeExcel.Formula
{
	/// <summary>
	/// Computes compiled formulas on the workbook's cells, and tells the kinds of values apart.
	/// Values are double, bool, string or null (empty). Constants, references (other sheets
	/// included), the operators and SUM, MIN, MAX, AVERAGE, COUNT and IF are computed; anything
	/// else (other functions, defined names, array constants) gives NotCalculated.
	/// </summary>
	public static class CalculationEngine
	{
		/// <summary>
		/// Numbers are doubles (or other numeric types); the date system does not change that.
		/// </summary>
		public static bool ValueIsNumber(object Value, bool is1904) {
			return Value is double || Value is int || Value is long || Value is float || Value is decimal;
		}

		public static bool ValueIsBoolean(object Value) {
			return Value is bool;
		}

		public static bool ValueIsEmpty(object Value) {
			return Value == null;
		}

		public static bool ValueIsString(object Value) {
			return Value is string;
		}

		#region Calculation
		/// <summary>
		/// An area of cells, where a function takes one.
		/// </summary>
		private class Area
		{
			public Worksheet Sheet;
			public int Row1, Col1, Row2, Col2;
		}

		/// <summary>
		/// The value of a formula on sheet; a range where one value is wanted is #VALUE!.
		/// </summary>
		internal static CalcRetCode Calculate(CompiledFormula formula, Worksheet sheet, out object Value) {
			return Single(formula.Root, sheet, out Value);
		}

		private static CalcRetCode Single(FormulaNode node, Worksheet sheet, out object Value) {
			CalcRetCode Result = Evaluate(node, sheet, out Value);
			if (Result == CalcRetCode.Ok && Value is Area) Result = CalcRetCode.xlsErrorValue;
			if (Result == CalcRetCode.Ok && Value is double && (double.IsNaN((double)Value) || double.IsInfinity((double)Value)))
				Result = CalcRetCode.xlsErrorNum;
			if (Result != CalcRetCode.Ok) Value = null;
			return Result;
		}

		private static CalcRetCode Evaluate(FormulaNode node, Worksheet sheet, out object Value) {
			Value = null;
			double a;
			CalcRetCode Result;
			switch (node.Kind) {
				case FormulaNode.NodeKind.Number:
					Value = double.Parse(node.Text, CultureInfo.InvariantCulture);
					return CalcRetCode.Ok;
				case FormulaNode.NodeKind.Text:
					Value = node.Text;
					return CalcRetCode.Ok;
				case FormulaNode.NodeKind.Bool:
					Value = node.Text == "TRUE";
					return CalcRetCode.Ok;
				case FormulaNode.NodeKind.Error:
					return (CalcRetCode)(Array.IndexOf(FormulaParser._errors, node.Text) + 1);
				case FormulaNode.NodeKind.Missing:
					return CalcRetCode.Ok;
				case FormulaNode.NodeKind.Paren:
					return Evaluate(node.Args[0], sheet, out Value);
				case FormulaNode.NodeKind.Ref:
					return Reference(node, sheet, out Value);
				case FormulaNode.NodeKind.Func:
					return Function(node, sheet, out Value);
				case FormulaNode.NodeKind.Unary:
				case FormulaNode.NodeKind.Percent:
					Result = Number(node.Args[0], sheet, out a);
					if (node.Kind == FormulaNode.NodeKind.Percent) a /= 100;
					else if (node.Text == "-") a = -a;
					Value = a;
					return Result;
				case FormulaNode.NodeKind.Binary:
					return Operation(node, sheet, out Value);
			}
			return CalcRetCode.NotCalculated;
		}

		private static CalcRetCode Operation(FormulaNode node, Worksheet sheet, out object Value) {
			Value = null;
			object x, y;
			double a, b;
			CalcRetCode Result;
			if (node.Text == "&" || node.Text.IndexOfAny(new char[] { '<', '>', '=' }) >= 0) {
				if ((Result = Single(node.Args[0], sheet, out x)) != CalcRetCode.Ok) return Result;
				if ((Result = Single(node.Args[1], sheet, out y)) != CalcRetCode.Ok) return Result;
				if (node.Text == "&") {
					Value = Text(x) + Text(y);
					return CalcRetCode.Ok;
				}
				int c = Compare(x, y);
				switch (node.Text) {
					case "=": Value = c == 0; break;
					case "<>": Value = c != 0; break;
					case "<": Value = c < 0; break;
					case "<=": Value = c <= 0; break;
					case ">": Value = c > 0; break;
					default: Value = c >= 0; break;
				}
				return CalcRetCode.Ok;
			}
			if ((Result = Number(node.Args[0], sheet, out a)) != CalcRetCode.Ok) return Result;
			if ((Result = Number(node.Args[1], sheet, out b)) != CalcRetCode.Ok) return Result;
			switch (node.Text) {
				case "+": Value = a + b; break;
				case "-": Value = a - b; break;
				case "*": Value = a * b; break;
				case "^": Value = Math.Pow(a, b); break;
				default:
					if (b == 0) return CalcRetCode.xlsErrorDIV0;
					Value = a / b;
					break;
			}
			return CalcRetCode.Ok;
		}

		/// <summary>
		/// A single cell's value, or the Area of a range.
		/// </summary>
		private static CalcRetCode Reference(FormulaNode node, Worksheet sheet, out object Value) {
			Value = null;
			if (node.Sheet != null) {
				string name = node.Sheet.Substring(0, node.Sheet.Length - 1);
				if (name.StartsWith("'")) name = name.Substring(1, name.Length - 2).Replace("''", "'");
				Worksheets sheets = sheet.Workbook.Worksheets;
				sheet = null;
				for (int i = 1; i <= sheets.Count; i++)
					if (string.Compare(sheets[i].Name, name, StringComparison.OrdinalIgnoreCase) == 0) sheet = sheets[i];
				if (sheet == null) return CalcRetCode.xlsErrorRef;
			}
			if (node.Form == FormulaNode.RefForm.Cell) return CellValue(sheet, node.Row1, node.Col1, out Value);
			Area r = new Area();
			r.Sheet = sheet;
			r.Row1 = node.Row1;
			r.Col1 = node.Col1;
			r.Row2 = node.Row2;
			r.Col2 = node.Col2;
			Value = r;
			return CalcRetCode.Ok;
		}

		/// <summary>
		/// A formula cell is computed in turn; one met again while it is being computed gives
		/// NotCalculated.
		/// </summary>
		private static CalcRetCode CellValue(Worksheet sheet, int row, int col, out object Value) {
			Value = null;
			CellRef c = sheet.cellsheap.GetValue(row, col);
			if (c == null) return CalcRetCode.Ok;
			if (c.ValueType == CellRefValueType.Formula) return c.GetCellValue(sheet, out Value);
			Value = c.GetValue(sheet);
			return CalcRetCode.Ok;
		}

		private static CalcRetCode Function(FormulaNode node, Worksheet sheet, out object Value) {
			Value = null;
			object x;
			CalcRetCode Result;
			string name = node.Text.ToUpperInvariant();
			if (name == "IF") {
				if (node.Args.Length < 2 || node.Args.Length > 3) return CalcRetCode.NotCalculated;
				if ((Result = Single(node.Args[0], sheet, out x)) != CalcRetCode.Ok) return Result;
				bool test;
				if (x is string) {
					string s = ((string)x).ToUpperInvariant();
					if (s != "TRUE" && s != "FALSE") return CalcRetCode.xlsErrorValue;
					test = s == "TRUE";
				} else {
					double d;
					ToNumber(x, out d);
					test = d != 0;
				}
				if (test || node.Args.Length == 3) {
					Result = Single(node.Args[test ? 1 : 2], sheet, out Value);
					if (Value == null && node.Args[test ? 1 : 2].Kind == FormulaNode.NodeKind.Missing) Value = 0.0;
					return Result;
				}
				Value = false;
				return CalcRetCode.Ok;
			}
			if (name != "SUM" && name != "MIN" && name != "MAX" && name != "AVERAGE" && name != "COUNT")
				return CalcRetCode.NotCalculated;

			double sum = 0, min = double.MaxValue, max = double.MinValue;
			int count = 0;
			foreach (FormulaNode arg in node.Args) {
				if (arg.Kind == FormulaNode.NodeKind.Missing) continue;
				if ((Result = Evaluate(arg, sheet, out x)) != CalcRetCode.Ok) return Result;
				Area area = x as Area;
				if (area == null) {
					// A number given directly; text that reads as a number and booleans count too.
					double d;
					if (ToNumber(x, out d) != CalcRetCode.Ok) {
						if (name == "COUNT") continue;
						return CalcRetCode.xlsErrorValue;
					}
					Add(d, ref sum, ref min, ref max, ref count);
					continue;
				}
				// In a range only numbers count; an error in it is the result.
				CellsHeap heap = area.Sheet.cellsheap;
				for (int row = area.Row1; row <= Math.Min(area.Row2, heap.MaxRow); row++)
					for (int col = area.Col1; col <= Math.Min(area.Col2, heap.MaxCol); col++) {
						if ((Result = CellValue(area.Sheet, row, col, out x)) != CalcRetCode.Ok) return Result;
						if (x is double) Add((double)x, ref sum, ref min, ref max, ref count);
					}
			}
			switch (name) {
				case "SUM": Value = sum; break;
				case "MIN": Value = count > 0 ? min : 0.0; break;
				case "MAX": Value = count > 0 ? max : 0.0; break;
				case "COUNT": Value = (double)count; break;
				default:
					if (count == 0) return CalcRetCode.xlsErrorDIV0;
					Value = sum / count;
					break;
			}
			return CalcRetCode.Ok;
		}

		private static void Add(double d, ref double sum, ref double min, ref double max, ref int count) {
			sum += d;
			min = Math.Min(min, d);
			max = Math.Max(max, d);
			count++;
		}

		/// <summary>
		/// A single value as a number: empty is 0, booleans 1 and 0, text that reads as a number
		/// that number; other text is #VALUE!.
		/// </summary>
		private static CalcRetCode Number(FormulaNode node, Worksheet sheet, out double Value) {
			object x;
			Value = 0;
			CalcRetCode Result = Single(node, sheet, out x);
			return Result != CalcRetCode.Ok ? Result : ToNumber(x, out Value);
		}

		private static CalcRetCode ToNumber(object x, out double Value) {
			Value = 0;
			if (x is double) Value = (double)x;
			else if (x is bool) Value = (bool)x ? 1 : 0;
			else if (x is string && !double.TryParse((string)x, NumberStyles.Float, CultureInfo.InvariantCulture, out Value))
				return CalcRetCode.xlsErrorValue;
			return CalcRetCode.Ok;
		}

		private static string Text(object x) {
			if (x is double) return ((double)x).ToString("G15", CultureInfo.InvariantCulture);
			if (x is bool) return (bool)x ? "TRUE" : "FALSE";
			return x == null ? "" : (string)x;
		}

		/// <summary>
		/// Numbers before text before booleans; text without regard to case; empty as 0, "" or
		/// FALSE, whichever the other side is.
		/// </summary>
		private static int Compare(object x, object y) {
			if (x == null) x = y is string ? "" : y is bool ? (object)false : 0.0;
			if (y == null) y = x is string ? "" : x is bool ? (object)false : 0.0;
			int rx = x is double ? 0 : x is string ? 1 : 2;
			int ry = y is double ? 0 : y is string ? 1 : 2;
			if (rx != ry) return rx.CompareTo(ry);
			if (rx == 0) return ((double)x).CompareTo((double)y);
			if (rx == 1) return string.Compare((string)x, (string)y, StringComparison.OrdinalIgnoreCase);
			return ((bool)x).CompareTo((bool)y);
		}
		#endregion
	}
}
