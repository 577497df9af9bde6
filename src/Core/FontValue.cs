using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A font of the workbook's fonts table; equal fonts are stored once.
	/// </summary>
	public class FontValue : ICloneable
	{
		public string FontName;
		public float Size;
		public byte Family;
		public byte Charset;
		public byte Underline;
		public bool Bold;
		public bool Italic;
		public bool Subscript;
		public bool Superscript;
		public bool OutlineFont;
		public bool Shadow;
		public bool Strikethrough;
		public StyleColor Color;

		public FontValue()
		{
			FontName = "Calibri";
			Size = 11;
			Color = new StyleColor();
			Color.Assign(ColorType.ColorIndex, 32767, 0);
		}

		public object Clone() {
			// MemberwiseClone would leave both fonts sharing one StyleColor, so the colour is
			// cloned. Otherwise a change to the copy's colour would change the original.
			FontValue r = (FontValue)MemberwiseClone();
			r.Color = (StyleColor)Color.Clone();
			return r;
		}

		public override bool Equals(object obj) {
			FontValue f = obj as FontValue;
			return f != null && f.FontName == FontName && f.Size == Size && f.Family == Family &&
				f.Charset == Charset && f.Underline == Underline && f.Bold == Bold && f.Italic == Italic &&
				f.Subscript == Subscript && f.Superscript == Superscript && f.OutlineFont == OutlineFont &&
				f.Shadow == Shadow && f.Strikethrough == Strikethrough && f.Color.Equals(Color);
		}

		public override int GetHashCode() {
			// Only fields that Equals also compares feed the hash, so equal fonts hash alike.
			// Fonts differing only in the other fields collide but still compare unequal.
			return ((FontName == null ? 0 : FontName.GetHashCode()) * 31 + Size.GetHashCode()) * 31 +
				Color.GetHashCode() + (Bold ? 1 : 0) + (Italic ? 2 : 0) + Underline * 4;
		}
	}
}
