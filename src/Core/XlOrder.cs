namespace NativeExcel.Core
{
	/// <summary>
	/// The order pages are printed in, with the spreadsheet object model's values.
	/// </summary>
	public enum XlOrder
	{
		xlDownThenOver = 1,
		xlOverThenDown = 2
	}
}
