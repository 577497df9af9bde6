using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A cell format or style record: indexes into the number formats, fonts, fills and borders,
	/// alignment and protection. styleIndex -1 marks a style record (cellStyleXfs); otherwise it is
	/// the slot of the parent style.
	/// </summary>
	public class FormatValue : ICloneable
	{
		public int numFormatIndex;
		public int fontIndex;
		public int borderIndex;
		public int fillIndex;
		public int styleIndex;
		public int relativeIndent;
		public byte horAlign;
		public byte verAlign = 2;
		public byte indentLevel;
		public byte readingOrder;
		public byte orientation;
		public bool applyNumFormat;
		public bool applyFont;
		public bool applyFill;
		public bool applyBorder;
		public bool applyAlignment;
		public bool applyProtection;
		public bool justifyLastLine;
		public bool shrinkToFit;
		public bool wrapText;
		public bool Hidden;
		public bool Locked = true;

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
