using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// One edge of a border: a colour (automatic, 64, when new) and a style number, 0 none,
	/// 1 thin, 2 medium, 3 dashed, 4 dotted, 5 thick, 6 double, 7 hair, 8 mediumDashed, 9 dashDot,
	/// 10 mediumDashDot, 11 dashDotDot, 12 mediumDashDotDot, 13 slantDashDot. LineStyle and
	/// Weight are read from and written into Style by the pairs of the tables below.
	/// </summary>
	public class XLSStyleBorderLine : ICloneable
	{
		private static readonly XlLineStyle[] _linestyles = {
			XlLineStyle.xlLineStyleNone, XlLineStyle.xlContinuous, XlLineStyle.xlContinuous,
			XlLineStyle.xlDash, XlLineStyle.xlDot, XlLineStyle.xlContinuous, XlLineStyle.xlDouble,
			XlLineStyle.xlContinuous, XlLineStyle.xlDash, XlLineStyle.xlDashDot, XlLineStyle.xlDashDot,
			XlLineStyle.xlDashDotDot, XlLineStyle.xlDashDotDot, XlLineStyle.xlSlantDashDot };
		private static readonly XlBorderWeight[] _weights = {
			XlBorderWeight.xlThin, XlBorderWeight.xlThin, XlBorderWeight.xlMedium,
			XlBorderWeight.xlThin, XlBorderWeight.xlThin, XlBorderWeight.xlThick, XlBorderWeight.xlThick,
			XlBorderWeight.xlHairline, XlBorderWeight.xlMedium, XlBorderWeight.xlThin, XlBorderWeight.xlMedium,
			XlBorderWeight.xlThin, XlBorderWeight.xlMedium, XlBorderWeight.xlMedium };

		public StyleColor Color;
		public byte Style;

		public XLSStyleBorderLine()
		{
			Color = new StyleColor();
			Color.Assign(ColorType.ColorIndex, 64, 0);
		}

		public XlLineStyle LineStyle {
			get { return Style < _linestyles.Length ? _linestyles[Style] : XlLineStyle.xlLineStyleNone; }
			set {
				if (value == XlLineStyle.xlLineStyleNone) Style = 0;
				else Style = FindStyle(value, Weight, true);
			}
		}

		public XlBorderWeight Weight {
			get { return Style < _weights.Length ? _weights[Style] : XlBorderWeight.xlThin; }
			set {
				XlLineStyle ls = Style == 0 ? XlLineStyle.xlContinuous : LineStyle;
				Style = FindStyle(ls, value, false);
			}
		}

		/// <summary>
		/// The style of the pair, else (keepLineStyle) the first style of that line style, else
		/// the continuous line of that weight.
		/// </summary>
		private static byte FindStyle(XlLineStyle ls, XlBorderWeight w, bool keepLineStyle) {
			for (byte i = 1; i < _linestyles.Length; i++)
				if (_linestyles[i] == ls && _weights[i] == w) return i;
			for (byte i = 1; i < _linestyles.Length; i++)
				if (keepLineStyle ? _linestyles[i] == ls : _linestyles[i] == XlLineStyle.xlContinuous && _weights[i] == w) return i;
			return 0;
		}

		/// <summary>
		/// A line whose colour has become no colour (palette index 0) loses its style.
		/// </summary>
		public void AfterChangeColor() {
			if (Color.IsEqual(ColorType.ColorIndex, 0, Color.TintAndShade)) Style = 0;
		}

		public object Clone() {
			XLSStyleBorderLine r = new XLSStyleBorderLine();
			r.Color.Assign(Color);
			r.Style = Style;
			return r;
		}

		public override bool Equals(object obj) {
			XLSStyleBorderLine l = obj as XLSStyleBorderLine;
			return l != null && l.Style == Style && l.Color.Equals(Color);
		}

		public override int GetHashCode() {
			return Color.GetHashCode() * 17 + Style;
		}
	}
}
