namespace NativeExcel.Core
{
	/// <summary>
	/// A hyperlink on a range: an external address and/or a place in the workbook (SubAddress).
	/// </summary>
	public class CustomHyperlink
	{
		public CellRange Range;
		public string Address;
		public string SubAddress;
		public string ScreenTip;
		public string TextToDisplay;
	}
}
