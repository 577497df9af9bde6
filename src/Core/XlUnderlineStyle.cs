namespace NativeExcel.Core
{
	/// <summary>
	/// Underline styles as fonts keep them.
	/// </summary>
	public enum XlUnderlineStyle
	{
		xlUnderlineStyleNone = 0,
		xlUnderlineStyleSingle = 1,
		xlUnderlineStyleDouble = 2,
		xlUnderlineStyleSingleAccounting = 33,
		xlUnderlineStyleDoubleAccounting = 34
	}
}
