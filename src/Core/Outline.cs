namespace NativeExcel.Core
{
	/// <summary>
	/// Where a sheet's outline summary rows and columns stand.
	/// </summary>
	public class Outline
	{
		public XlSummaryRow SummaryRow = XlSummaryRow.xlSummaryBelow;
		public XlSummaryColumn SummaryColumn = XlSummaryColumn.xlSummaryOnRight;
	}
}
