/*
 * Reads formula text by recursive descent, with one cursor, _pos, shared by every reader method.
 * Each reader starts at _pos and leaves it past what it consumed. Operation walks the _operators
 * table level by level and ends in Percent, Unary and Primary. Primary tries, in order,
 * parentheses, string and error literals, array constants, a sheet prefix, references, numbers,
 * and then names and function calls. The row and column limits come from the constructor and are
 * checked as each reference is read. Any failure throws the FormatException built by Error.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace NativeExcel.Formula
{
	/// <summary>
	/// Reads formula text into a FormulaNode tree, by precedence from low to high: comparisons,
	/// &amp;, + and -, * and /, ^, %, unary + and -. Text it cannot read throws FormatException.
	/// </summary>
	internal class FormulaParser
	{
		/// <summary>
		/// Each pattern is anchored with \G, so it matches only at the position passed to Match.
		/// The groups alternate a '$' capture with letters or digits; for an area, groups 1 to 4
		/// are the first cell and 5 to 8 the second.
		/// </summary>
		private static readonly Regex _area = new Regex(@"\G(\$?)([A-Za-z]{1,3})(\$?)([0-9]+):(\$?)([A-Za-z]{1,3})(\$?)([0-9]+)");
		private static readonly Regex _cell = new Regex(@"\G(\$?)([A-Za-z]{1,3})(\$?)([0-9]+)");
		private static readonly Regex _columns = new Regex(@"\G(\$?)([A-Za-z]{1,3}):(\$?)([A-Za-z]{1,3})");
		private static readonly Regex _rows = new Regex(@"\G(\$?)([0-9]+):(\$?)([0-9]+)");
		/// <summary>
		/// Matches a number with no sign, since unary minus is read as an operator. "1.5e-3"
		/// matches whole, and so does "1.".
		/// </summary>
		private static readonly Regex _number = new Regex(@"\G([0-9]+\.?[0-9]*|\.[0-9]+)([eE][+-]?[0-9]+)?");
		private static readonly Regex _name = new Regex(@"\G[A-Za-z_\\][A-Za-z0-9_.\\?]*");
		/// <summary>
		/// A sheet prefix is either quoted, with doubled quotes inside, or plain word characters;
		/// the '!' is part of the match.
		/// </summary>
		private static readonly Regex _sheet = new Regex(@"\G('(?:[^']|'')+'|[A-Za-z0-9_.]+)!");
		/// <summary>
		/// The error literals, in the order of their CalcRetCode (1 to 7).
		/// </summary>
		internal static readonly string[] _errors = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };
		/// <summary>
		/// Precedence levels, lowest first. Within a level the longer operators come first, so
		/// "&lt;=" is taken before "&lt;" could leave "=" behind.
		/// </summary>
		private static readonly string[][] _operators = {
			new string[] { "<=", ">=", "<>", "<", ">", "=" },
			new string[] { "&" },
			new string[] { "+", "-" },
			new string[] { "*", "/" },
			new string[] { "^" } };

		private string _text;
		/// <summary>
		/// The cursor shared by all the readers.
		/// </summary>
		private int _pos;
		private int _maxrows;
		private int _maxcols;

		public FormulaParser(string text, int maxrows, int maxcols)
		{
			_text = text;
			_maxrows = maxrows;
			_maxcols = maxcols;
		}

		public FormulaNode Parse() {
			FormulaNode r = Operation(0);
			SkipSpaces();
			// Anything left after the expression, as in "1 2", throws instead of being dropped.
			if (_pos < _text.Length) throw Error();
			return r;
		}

		private FormatException Error() {
			return new FormatException("Cannot read the formula at " + _pos + ": " + _text);
		}

		private void SkipSpaces() {
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos])) _pos++;
		}

		/// <summary>
		/// The ordinal compare runs only to the text's end, so a partial s at the end of the text
		/// does not match.
		/// </summary>
		private bool Take(string s) {
			SkipSpaces();
			if (string.CompareOrdinal(_text, _pos, s, 0, s.Length) != 0) return false;
			_pos += s.Length;
			return true;
		}

		/// <summary>
		/// The binary operations of precedence level n and above.
		/// </summary>
		private FormulaNode Operation(int level) {
			if (level == _operators.Length) return Percent();
			FormulaNode left = Operation(level + 1);
			// The same level is tried again after each operand, which makes operators
			// left-associative: 1-2-3 becomes (1-2)-3.
			for (bool found = true; found; ) {
				found = false;
				foreach (string op in _operators[level]) {
					if (Take(op)) {
						left = new FormulaNode(FormulaNode.NodeKind.Binary, op, left, Operation(level + 1));
						found = true;
						break;
					}
				}
			}
			return left;
		}

		private FormulaNode Percent() {
			FormulaNode r = Unary();
			while (Take("%")) r = new FormulaNode(FormulaNode.NodeKind.Percent, "%", r);
			return r;
		}

		private FormulaNode Unary() {
			// Unary signs bind tighter than every binary operator, so -2^2 parses as (-2)^2.
			if (Take("-")) return new FormulaNode(FormulaNode.NodeKind.Unary, "-", Unary());
			if (Take("+")) return new FormulaNode(FormulaNode.NodeKind.Unary, "+", Unary());
			return Primary();
		}

		private FormulaNode Primary() {
			SkipSpaces();
			if (_pos >= _text.Length) throw Error();
			char ch = _text[_pos];
			if (Take("(")) {
				FormulaNode e = Operation(0);
				if (!Take(")")) throw Error();
				return new FormulaNode(FormulaNode.NodeKind.Paren, null, e);
			}
			if (ch == '"') return StringLiteral();
			if (ch == '#') return ErrorLiteral();
			if (Take("{")) return ArrayConstant();

			string sheet = null;
			// The prefix is consumed before the reference is tried, so "Sheet1!A1" leaves A1 for
			// Reference. With a prefix, a token that is not a reference can only become a name.
			Match m = _sheet.Match(_text, _pos);
			if (m.Success) {
				sheet = m.Value;
				_pos += m.Length;
			}
			FormulaNode r = Reference(sheet);
			if (r != null) return r;
			// A leading digit that the rows pattern rejects, as in "12" or "1.5", is read as a
			// number.
			if (sheet == null && (char.IsDigit(ch) || ch == '.')) return NumberLiteral();

			m = _name.Match(_text, _pos);
			if (!m.Success) throw Error();
			_pos += m.Length;
			string name = m.Value;
			if (sheet == null) {
				// TRUE and FALSE become booleans only without a prefix and when no '(' follows.
				// Every other case becomes a Name node that keeps its prefix.
				if (Take("(")) return FunctionCall(name);
				string upper = name.ToUpperInvariant();
				if (upper == "TRUE" || upper == "FALSE") return new FormulaNode(FormulaNode.NodeKind.Bool, upper);
			}
			r = new FormulaNode(FormulaNode.NodeKind.Name, name);
			r.Sheet = sheet;
			return r;
		}

		/// <summary>
		/// A1, A1:B2, A:C or 1:3 at the current position, followed by no other name character;
		/// else null. A reference beyond the rows and columns in force throws.
		/// </summary>
		private FormulaNode Reference(string sheet) {
			FormulaNode r = new FormulaNode(FormulaNode.NodeKind.Ref, null);
			r.Sheet = sheet;
			Match m;
			// The area pattern must be tried before the cell pattern. The cell pattern would match
			// the A1 of A1:B2, and the ':' after it then makes Reference return null.
			if ((m = Reference(_area)) != null) {
				r.Form = FormulaNode.RefForm.Area;
				r.Col1 = Column(m.Groups[2].Value, m.Groups[1].Value, out r.AbsCol1);
				r.Row1 = Row(m.Groups[4].Value, m.Groups[3].Value, out r.AbsRow1);
				r.Col2 = Column(m.Groups[6].Value, m.Groups[5].Value, out r.AbsCol2);
				r.Row2 = Row(m.Groups[8].Value, m.Groups[7].Value, out r.AbsRow2);
			} else if ((m = Reference(_cell)) != null) {
				r.Form = FormulaNode.RefForm.Cell;
				r.Col1 = r.Col2 = Column(m.Groups[2].Value, m.Groups[1].Value, out r.AbsCol1);
				r.Row1 = r.Row2 = Row(m.Groups[4].Value, m.Groups[3].Value, out r.AbsRow1);
				r.AbsCol2 = r.AbsCol1;
				r.AbsRow2 = r.AbsRow1;
			} else if ((m = Reference(_columns)) != null) {
				r.Form = FormulaNode.RefForm.Columns;
				r.Col1 = Column(m.Groups[2].Value, m.Groups[1].Value, out r.AbsCol1);
				r.Col2 = Column(m.Groups[4].Value, m.Groups[3].Value, out r.AbsCol2);
				// Whole columns span every row in force: with 65536 rows, A:C gets Row1 0 and Row2
				// 65535.
				r.Row2 = _maxrows - 1;
			} else if ((m = Reference(_rows)) != null) {
				r.Form = FormulaNode.RefForm.Rows;
				r.Row1 = Row(m.Groups[2].Value, m.Groups[1].Value, out r.AbsRow1);
				r.Row2 = Row(m.Groups[4].Value, m.Groups[3].Value, out r.AbsRow2);
				// Whole rows likewise span every column in force, 0 to _maxcols - 1.
				r.Col2 = _maxcols - 1;
			} else
				return null;
			_pos += m.Length;
			return r;
		}

		private Match Reference(Regex re) {
			Match m = re.Match(_text, _pos);
			if (!m.Success) return null;
			int next = _pos + m.Length;
			// A match followed by a letter, a digit or one of _.(!$: is only the start of a longer
			// token, so nothing is taken. For example "LOG10(" is left for the name reader.
			if (next < _text.Length && (char.IsLetterOrDigit(_text[next]) || "_.(!$:".IndexOf(_text[next]) >= 0)) return null;
			return m;
		}

		private int Column(string letters, string dollar, out bool absolute) {
			absolute = dollar == "$";
			int col = 0;
			// Letters count in base 26 with no zero digit: "AB" gives 1*26+2 = 28, returned as 27.
			// At 256 columns "IV" (256) passes and "IW" (257) throws.
			foreach (char ch in letters.ToUpperInvariant()) col = col * 26 + ch - 'A' + 1;
			if (col > _maxcols) throw Error();
			return col - 1;
		}

		private int Row(string digits, string dollar, out bool absolute) {
			absolute = dollar == "$";
			int row;
			// Rows are 1-based in the text and 0-based in the node. A digit string too long for
			// int fails TryParse and throws as well.
			if (!int.TryParse(digits, out row) || row < 1 || row > _maxrows) throw Error();
			return row - 1;
		}

		private FormulaNode NumberLiteral() {
			Match m = _number.Match(_text, _pos);
			if (!m.Success) throw Error();
			_pos += m.Length;
			return new FormulaNode(FormulaNode.NodeKind.Number, m.Value);
		}

		private FormulaNode StringLiteral() {
			StringBuilder sb = new StringBuilder();
			// The loop starts past the opening quote. A doubled quote adds one quote and skips the
			// second, so "a""b" reads as a"b. Running out of text throws.
			for (_pos++; ; _pos++) {
				if (_pos >= _text.Length) throw Error();
				if (_text[_pos] == '"') {
					if (_pos + 1 < _text.Length && _text[_pos + 1] == '"') _pos++;
					else break;
				}
				sb.Append(_text[_pos]);
			}
			// Steps past the closing quote.
			_pos++;
			return new FormulaNode(FormulaNode.NodeKind.Text, sb.ToString());
		}

		private FormulaNode ErrorLiteral() {
			foreach (string e in _errors) {
				// Errors are matched without regard to case but stored in the table's form,
				// because Evaluate finds the CalcRetCode by the entry's index.
				if (string.Compare(_text, _pos, e, 0, e.Length, StringComparison.OrdinalIgnoreCase) == 0) {
					_pos += e.Length;
					return new FormulaNode(FormulaNode.NodeKind.Error, e);
				}
			}
			throw Error();
		}

		private FormulaNode FunctionCall(string name) {
			ArrayList args = new ArrayList();
			if (!Take(")")) {
				while (true) {
					SkipSpaces();
					// An empty argument before ',' or ')' becomes a Missing node, so SUM(1,,2) has
					// three arguments. SUM() has none, because the ')' is taken first.
					if (_pos < _text.Length && (_text[_pos] == ',' || _text[_pos] == ')'))
						args.Add(new FormulaNode(FormulaNode.NodeKind.Missing, null));
					else
						args.Add(Operation(0));
					if (Take(",")) continue;
					if (Take(")")) break;
					throw Error();
				}
			}
			return new FormulaNode(FormulaNode.NodeKind.Func, name, (FormulaNode[])args.ToArray(typeof(FormulaNode)));
		}

		/// <summary>
		/// {1,2;3,4}: constants, rows separated by ';', all rows as long as the first.
		/// </summary>
		private FormulaNode ArrayConstant() {
			ArrayList items = new ArrayList();
			int columns = 0, inrow = 0;
			while (true) {
				items.Add(ArrayElement());
				inrow++;
				if (Take(",")) continue;
				// The first row's length fixes the column count, and each later row is checked
				// when it ends. For example, {1,2;3} throws at the '}'.
				if (columns == 0) columns = inrow;
				if (inrow != columns) throw Error();
				inrow = 0;
				if (Take(";")) continue;
				if (Take("}")) break;
				throw Error();
			}
			FormulaNode r = new FormulaNode(FormulaNode.NodeKind.Array, null, (FormulaNode[])items.ToArray(typeof(FormulaNode)));
			r.Columns = columns;
			return r;
		}

		private FormulaNode ArrayElement() {
			SkipSpaces();
			if (_pos >= _text.Length) throw Error();
			char ch = _text[_pos];
			if (ch == '"') return StringLiteral();
			if (ch == '#') return ErrorLiteral();
			// A minus sign is allowed only directly before a number literal.
			if (Take("-")) return new FormulaNode(FormulaNode.NodeKind.Unary, "-", NumberLiteral());
			if (char.IsDigit(ch) || ch == '.') return NumberLiteral();
			Match m = _name.Match(_text, _pos);
			string upper = m.Success ? m.Value.ToUpperInvariant() : null;
			// Apart from strings, errors and numbers, only TRUE and FALSE are accepted; references
			// and names throw.
			if (upper != "TRUE" && upper != "FALSE") throw Error();
			_pos += m.Length;
			return new FormulaNode(FormulaNode.NodeKind.Bool, upper);
		}
	}
}
