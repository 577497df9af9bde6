namespace NativeExcel.Core
{
	/// <summary>
	/// A split or frozen window pane: the rows and columns before the split (fractions for a
	/// split pane) and the first row and column of the lower right pane (-1 until set).
	/// </summary>
	public class Pane
	{
		public double SplitRow;
		public double SplitColumn;
		public int RowTop = -1;
		public int ColLeft = -1;
	}
}
