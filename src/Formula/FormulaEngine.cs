using System;
using System.Collections;

namespace NativeExcel.Formula
{
	/// <summary>
	/// Compiles formula text. References are checked against 65536 rows by 256 columns, or
	/// 1048576 by 16384 between Set2007Settings and RestoreSettings.
	/// </summary>
	public class FormulaEngine
	{
		private bool _is2007;
		private Stack _saved = new Stack();

		public void Set2007Settings() {
			_saved.Push(_is2007);
			_is2007 = true;
		}

		/// <summary>
		/// Puts back the settings in force before the last Set2007Settings.
		/// </summary>
		public void RestoreSettings() {
			if (_saved.Count > 0) _is2007 = (bool)_saved.Pop();
		}

		/// <summary>
		/// Text without the leading "=". Text that cannot be read gives null, or with raiseError an
		/// exception.
		/// </summary>
		public CompiledFormula Compile(string text, int sheetID, bool raiseError) {
			try {
				return new CompiledFormula(new FormulaParser(text, _is2007 ? 1048576 : 65536, _is2007 ? 16384 : 256).Parse());
			} catch (FormatException) {
				if (raiseError) throw;
				return null;
			}
		}
	}
}
