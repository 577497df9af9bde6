namespace NativeExcel.Core
{
	/// <summary>
	/// Where outline summary rows stand, with the spreadsheet object model's values.
	/// </summary>
	public enum XlSummaryRow
	{
		xlSummaryAbove = 0,
		xlSummaryBelow = 1
	}
}
