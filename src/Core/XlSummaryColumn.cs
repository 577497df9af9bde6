namespace NativeExcel.Core
{
	/// <summary>
	/// Where outline summary columns stand, with the spreadsheet object model's values.
	/// </summary>
	public enum XlSummaryColumn
	{
		xlSummaryOnLeft = -4131,
		xlSummaryOnRight = -4152
	}
}
