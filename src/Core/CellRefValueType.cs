namespace NativeExcel.Core
{
	/// <summary>
	/// What a cell holds.
	/// </summary>
	public enum CellRefValueType
	{
		Empty,
		String,
		DoubleNumber,
		DateTime,
		Boolean,
		Formula
	}
}
