/*
 * Holds a fill's pattern type and its two colours. Clone copies the colours into the new fill's
 * own StyleColor objects through Assign. Equals and GetHashCode use the same three fields, so
 * equal fills hash alike.
 */
using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A fill: a pattern (ColorPattern) with its foreground and background colours.
	/// </summary>
	public class XLSStyleFill : ICloneable
	{
		public StyleColor BgColor;
		public StyleColor FgColor;
		public byte PatternType;

		public XLSStyleFill()
		{
			BgColor = new StyleColor();
			BgColor.Assign(ColorType.ColorIndex, 65, 0);
			FgColor = new StyleColor();
			FgColor.Assign(ColorType.ColorIndex, 64, 0);
		}

		public object Clone() {
			XLSStyleFill r = new XLSStyleFill();
			r.BgColor.Assign(BgColor);
			r.FgColor.Assign(FgColor);
			r.PatternType = PatternType;
			return r;
		}

		public override bool Equals(object obj) {
			XLSStyleFill f = obj as XLSStyleFill;
			return f != null && f.PatternType == PatternType && f.BgColor.Equals(BgColor) && f.FgColor.Equals(FgColor);
		}

		public override int GetHashCode() {
			// With colour hashes 1 and 2 and pattern 3 this gives (1*31+2)*31+3 = 1026.
			return (BgColor.GetHashCode() * 31 + FgColor.GetHashCode()) * 31 + PatternType;
		}
	}
}
