namespace NativeExcel.Formula
{
	/// <summary>
	/// Kinds of computed values.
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
	}
}
