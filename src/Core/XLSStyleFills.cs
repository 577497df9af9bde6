using NativeExcel.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// The workbook's fills. The first two, none and gray125, are always saved: the file format
	/// requires them.
	/// </summary>
	public class XLSStyleFills : ObjectKeyList
	{
		public XLSStyleFills() : base()
		{
			this._DefaultCount = 2;
			this._DefaultKey = new XLSStyleFill();
		}
	}
}
