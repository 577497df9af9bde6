namespace NativeExcel.Core
{
	/// <summary>
	/// A manual page break before the row or column of Location.
	/// </summary>
	public class PageBreak
	{
		public CellRange Location;

		public PageBreak(CellRange ALocation)
		{
			Location = ALocation;
		}
	}
}
