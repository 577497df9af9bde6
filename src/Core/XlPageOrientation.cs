namespace NativeExcel.Core
{
	/// <summary>
	/// Page orientation, with the spreadsheet object model's values.
	/// </summary>
	public enum XlPageOrientation
	{
		xlPortrait = 1,
		xlLandscape = 2
	}
}
