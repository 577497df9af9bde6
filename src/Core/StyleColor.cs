using System;
using System.Drawing;

namespace NativeExcel.Core
{
	/// <summary>
	/// A colour of a font, fill or border line: a palette index (0 is no colour, 64 and 32767
	/// automatic), a theme colour index or an RGB value, and a tint from -1 (darker) to 1
	/// (lighter). RGB values are kept as opaque ARGB, top byte FF.
	/// </summary>
	public class StyleColor : ICloneable
	{
		private ColorType _colortype;
		private uint _colorvalue;
		private double _tintandshade;

		public StyleColor()
		{
		}

		public StyleColor(Color AColor)
		{
			Assign(ColorType.RGBValue, (uint)AColor.ToArgb(), 0);
		}

		public ColorType ColorType {
			get { return _colortype; }
		}

		public uint ColorValue {
			get { return _colorvalue; }
		}

		public double TintAndShade {
			get { return _tintandshade; }
			set { _tintandshade = value; }
		}

		public void Assign(ColorType AType, uint AValue, double ATint) {
			_colortype = AType;
			_colorvalue = AType == ColorType.RGBValue ? AValue | 0xFF000000 : AValue;
			_tintandshade = ATint;
		}

		public void Assign(StyleColor AColor) {
			Assign(AColor._colortype, AColor._colorvalue, AColor._tintandshade);
		}

		/// <summary>
		/// Palette index 0, which the border code takes as no colour.
		/// </summary>
		public void AssignNone() {
			Assign(ColorType.ColorIndex, 0, 0);
		}

		public bool IsEqual(ColorType AType, uint AValue, double ATint) {
			return _colortype == AType && _colorvalue == AValue && _tintandshade == ATint;
		}

		public object Clone() {
			StyleColor r = new StyleColor();
			r.Assign(this);
			return r;
		}

		public override bool Equals(object obj) {
			StyleColor c = obj as StyleColor;
			return c != null && IsEqual(c._colortype, c._colorvalue, c._tintandshade);
		}

		public override int GetHashCode() {
			return ((int)_colortype * 31 + (int)_colorvalue) * 31 + _tintandshade.GetHashCode();
		}
	}
}
