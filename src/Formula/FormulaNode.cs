using System.Text;
using NativeExcel.Core;

namespace NativeExcel.Formula
{
	/// <summary>
	/// A node of a compiled formula: a constant, a reference, a name, a function call or an
	/// operator with its operands. Rows and columns of references are 0-based.
	/// </summary>
	internal class FormulaNode
	{
		internal enum NodeKind { Number, Text, Bool, Error, Ref, Name, Func, Unary, Binary, Percent, Paren, Array, Missing }
		internal enum RefForm { Cell, Area, Rows, Columns }

		public NodeKind Kind;
		/// <summary>
		/// The number as written, the text, TRUE or FALSE, the error, the name, the function name
		/// or the operator.
		/// </summary>
		public string Text;
		public FormulaNode[] Args;
		/// <summary>
		/// The elements of a row of an array constant.
		/// </summary>
		public int Columns;
		/// <summary>
		/// The sheet prefix as written, '!' included; null for none.
		/// </summary>
		public string Sheet;
		public RefForm Form;
		public int Row1, Col1, Row2, Col2;
		public bool AbsRow1, AbsCol1, AbsRow2, AbsCol2;

		public FormulaNode(NodeKind kind, string text, params FormulaNode[] args)
		{
			Kind = kind;
			Text = text;
			Args = args;
		}

		/// <summary>
		/// A deep copy whose references have their relative rows and columns moved.
		/// </summary>
		public FormulaNode Copy(int rows, int cols) {
			FormulaNode r = (FormulaNode)MemberwiseClone();
			r.Args = new FormulaNode[Args.Length];
			for (int i = 0; i < Args.Length; i++) r.Args[i] = Args[i].Copy(rows, cols);
			if (Kind == NodeKind.Ref) {
				if (Form != RefForm.Columns) {
					if (!AbsRow1) r.Row1 += rows;
					if (!AbsRow2) r.Row2 += rows;
				}
				if (Form != RefForm.Rows) {
					if (!AbsCol1) r.Col1 += cols;
					if (!AbsCol2) r.Col2 += cols;
				}
				if (r.Row1 < 0 || r.Row2 < 0 || r.Col1 < 0 || r.Col2 < 0 ||
					r.Row1 >= 1048576 || r.Row2 >= 1048576 || r.Col1 >= 16384 || r.Col2 >= 16384)
					return new FormulaNode(NodeKind.Error, "#REF!");
			}
			return r;
		}

		public override string ToString() {
			switch (Kind) {
				case NodeKind.Text:
					return "\"" + Text.Replace("\"", "\"\"") + "\"";
				case NodeKind.Ref:
					return Sheet + RefText();
				case NodeKind.Name:
					return Sheet + Text;
				case NodeKind.Func:
					return Text + "(" + Join(0, Args.Length, ",") + ")";
				case NodeKind.Unary:
					return Text + Args[0];
				case NodeKind.Binary:
					return Args[0] + Text + Args[1];
				case NodeKind.Percent:
					return Args[0] + "%";
				case NodeKind.Paren:
					return "(" + Args[0] + ")";
				case NodeKind.Array:
					StringBuilder sb = new StringBuilder("{");
					for (int i = 0; i < Args.Length; i += Columns) {
						if (i > 0) sb.Append(';');
						sb.Append(Join(i, i + Columns, ","));
					}
					return sb.Append('}').ToString();
				case NodeKind.Missing:
					return "";
				default:
					return Text;
			}
		}

		private string Join(int from, int to, string separator) {
			StringBuilder sb = new StringBuilder();
			for (int i = from; i < to; i++) {
				if (i > from) sb.Append(separator);
				sb.Append(Args[i]);
			}
			return sb.ToString();
		}

		private string RefText() {
			string r1 = (AbsRow1 ? "$" : "") + (Row1 + 1), r2 = (AbsRow2 ? "$" : "") + (Row2 + 1);
			string c1 = (AbsCol1 ? "$" : "") + XLSXWriter.ColIndexToColName(Col1 + 1);
			string c2 = (AbsCol2 ? "$" : "") + XLSXWriter.ColIndexToColName(Col2 + 1);
			switch (Form) {
				case RefForm.Cell:
					return c1 + r1;
				case RefForm.Area:
					return c1 + r1 + ":" + c2 + r2;
				case RefForm.Rows:
					return r1 + ":" + r2;
				default:
					return c1 + ":" + c2;
			}
		}
	}
}
