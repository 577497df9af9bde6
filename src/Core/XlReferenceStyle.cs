namespace NativeExcel.Core
{
	/// <summary>
	/// How formulas name cells, with the spreadsheet object model's values.
	/// </summary>
	public enum XlReferenceStyle
	{
		xlA1 = 1,
		xlR1C1 = -4150
	}
}
