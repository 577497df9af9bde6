namespace NativeExcel.Formula
{
	/// <summary>
	/// The result of computing a formula: Ok, one of the spreadsheet's seven errors, or
	/// NotCalculated for a value that is not computed here.
	/// </summary>
	public enum CalcRetCode
	{
		Ok = 0,
		xlsErrorNull = 1,
		xlsErrorDIV0 = 2,
		xlsErrorValue = 3,
		xlsErrorRef = 4,
		xlsErrorName = 5,
		xlsErrorNum = 6,
		xlsErrorNA = 7,
		NotCalculated = -1
	}
}
