namespace NativeExcel.Formula
{
	/// <summary>
	/// A formula as a tree, which renders back to A1 text.
	/// </summary>
	public class CompiledFormula
	{
		internal FormulaNode Root;

		internal CompiledFormula(FormulaNode root)
		{
			Root = root;
		}

		/// <summary>
		/// A copy with the relative parts of references (those without '$') moved by the offsets,
		/// as for a shared formula; a reference moved off the sheet becomes #REF!.
		/// </summary>
		public CompiledFormula GetCopy(int rows, int cols) {
			return new CompiledFormula(Root.Copy(rows, cols));
		}

		/// <summary>
		/// The A1 text, without the leading "=".
		/// </summary>
		public override string ToString() {
			return Root.ToString();
		}
	}
}
