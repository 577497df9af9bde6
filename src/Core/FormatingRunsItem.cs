namespace NativeExcel.Core
{
	/// <summary>
	/// A rich-text run: from StartIndex on, the text is in font FontIndex (-1: no run font).
	/// </summary>
	public class FormatingRunsItem
	{
		public int StartIndex;
		public int FontIndex;

		public FormatingRunsItem(int AStartIndex, int AFontIndex)
		{
			StartIndex = AStartIndex;
			FontIndex = AFontIndex;
		}
	}
}
