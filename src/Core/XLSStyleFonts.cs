using NativeExcel.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The workbook's fonts. An index the table does not hold gives null.
	/// </summary>
	public class XLSStyleFonts : ObjectKeyList
	{
		public FontValue this[int Index] {
			get { return (FontValue)GetValue(Index); }
			set { SetItem(Index, value); }
		}
	}
}
