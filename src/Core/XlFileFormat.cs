namespace NativeExcel.Core
{
	/// <summary>
	/// File formats, with the spreadsheet object model's values.
	/// </summary>
	public enum XlFileFormat
	{
		xlNormal = -4143,
		xlExcel5 = 39,
		xlOpenXMLWorkbook = 51
	}
}
