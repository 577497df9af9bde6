using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A column's settings. The width is kept in 1/256 characters, 65535 for none; the outline
	/// level is stored one up.
	/// </summary>
	public class ColumnInfo
	{
		public byte outlinelevel;
		public int xfindex;
		public bool Hidden;
		internal ushort WidthUnits = 65535;

		public static double excel2width(ushort Value) {
			return Value / 256.0;
		}

		public static int width2excel(double Value) {
			return (int)Math.Round(Value * 256);
		}

		/// <summary>
		/// Characters; -1 when no width is set.
		/// </summary>
		public double Width {
			get { return WidthUnits == 65535 ? -1 : excel2width(WidthUnits); }
		}

		internal bool IsDefault {
			get { return WidthUnits == 65535 && !Hidden && xfindex == 0 && outlinelevel <= 1; }
		}

		internal bool SameAs(ColumnInfo c) {
			return c.WidthUnits == WidthUnits && c.Hidden == Hidden && c.xfindex == xfindex && c.outlinelevel == outlinelevel;
		}
	}
}
