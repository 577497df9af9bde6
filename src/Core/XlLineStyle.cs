namespace NativeExcel.Core
{
	/// <summary>
	/// Border line styles, with the spreadsheet object model's values.
	/// </summary>
	public enum XlLineStyle
	{
		xlContinuous = 1,
		xlDash = -4115,
		xlDot = -4118,
		xlDouble = -4119,
		xlDashDot = 4,
		xlDashDotDot = 5,
		xlSlantDashDot = 13,
		xlLineStyleNone = -4142
	}
}
