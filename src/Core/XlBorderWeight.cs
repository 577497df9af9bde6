namespace NativeExcel.Core
{
	/// <summary>
	/// Border line weights, with the spreadsheet object model's values.
	/// </summary>
	public enum XlBorderWeight
	{
		xlHairline = 1,
		xlThin = 2,
		xlMedium = -4138,
		xlThick = 4
	}
}
