namespace NativeExcel.Core
{
	/// <summary>
	/// Whether a sheet is shown, with the spreadsheet object model's values.
	/// </summary>
	public enum XlSheetVisibility
	{
		xlSheetVisible = -1,
		xlSheetHidden = 0,
		xlSheetVeryHidden = 2
	}
}
