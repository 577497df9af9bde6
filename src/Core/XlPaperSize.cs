namespace NativeExcel.Core
{
	/// <summary>
	/// Paper sizes, with the spreadsheet object model's values.
	/// </summary>
	public enum XlPaperSize
	{
		xlPaperLetter = 1,
		xlPaperA4 = 9,
		xlPaperUser = 256
	}
}
