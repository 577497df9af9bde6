namespace NativeExcel.Core
{
	/// <summary>
	/// How a StyleColor's value is read: a palette index, a theme colour index or an RGB value.
	/// </summary>
	public enum ColorType
	{
		ColorIndex = 0,
		ThemeIndex = 1,
		RGBValue = 2
	}
}
