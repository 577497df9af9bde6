using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A border: four edges and one diagonal line, which the up and down diagonals share.
	/// </summary>
	public class XLSStyleBorder : ICloneable
	{
		public XLSStyleBorderLine Left;
		public XLSStyleBorderLine Right;
		public XLSStyleBorderLine Top;
		public XLSStyleBorderLine Bottom;
		public XLSStyleBorderLine Diagonal;
		public bool DiagonalUp;
		public bool DiagonalDown;

		public XLSStyleBorder()
		{
			Left = new XLSStyleBorderLine();
			Right = new XLSStyleBorderLine();
			Top = new XLSStyleBorderLine();
			Bottom = new XLSStyleBorderLine();
			Diagonal = new XLSStyleBorderLine();
		}

		public object Clone() {
			XLSStyleBorder r = new XLSStyleBorder();
			r.Left = (XLSStyleBorderLine)Left.Clone();
			r.Right = (XLSStyleBorderLine)Right.Clone();
			r.Top = (XLSStyleBorderLine)Top.Clone();
			r.Bottom = (XLSStyleBorderLine)Bottom.Clone();
			r.Diagonal = (XLSStyleBorderLine)Diagonal.Clone();
			r.DiagonalUp = DiagonalUp;
			r.DiagonalDown = DiagonalDown;
			return r;
		}

		/// <summary>
		/// A copy whose line colours are palette indexes, tint 0, as the binary format keeps them.
		/// </summary>
		public XLSStyleBorder CloneBIFF8(ColorManager AColorManager) {
			XLSStyleBorder r = (XLSStyleBorder)Clone();
			foreach (XLSStyleBorderLine l in new XLSStyleBorderLine[] { r.Left, r.Right, r.Top, r.Bottom, r.Diagonal })
				l.Color.Assign(ColorType.ColorIndex, (uint)AColorManager.GetColorIndex(l.Color), 0);
			return r;
		}

		/// <summary>
		/// As CloneBIFF8, for the older format, which has no diagonal lines.
		/// </summary>
		public XLSStyleBorder CloneBIFF5(ColorManager AColorManager) {
			XLSStyleBorder r = CloneBIFF8(AColorManager);
			r.DiagonalUp = false;
			r.DiagonalDown = false;
			return r;
		}

		public override bool Equals(object obj) {
			XLSStyleBorder b = obj as XLSStyleBorder;
			return b != null && b.Left.Equals(Left) && b.Right.Equals(Right) && b.Top.Equals(Top) &&
				b.Bottom.Equals(Bottom) && b.Diagonal.Equals(Diagonal) &&
				b.DiagonalUp == DiagonalUp && b.DiagonalDown == DiagonalDown;
		}

		public override int GetHashCode() {
			return (((Left.GetHashCode() * 31 + Right.GetHashCode()) * 31 + Top.GetHashCode()) * 31 +
				Bottom.GetHashCode()) * 31 + Diagonal.GetHashCode() + (DiagonalUp ? 1 : 0) + (DiagonalDown ? 2 : 0);
		}
	}
}
