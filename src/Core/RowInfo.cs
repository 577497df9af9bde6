using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A row's settings, and the first and last column of its cells (-1 when none). The outline
	/// level is stored one up: 1 is level 0.
	/// </summary>
	public class RowInfo
	{
		public bool CustomFormat;
		public bool CustomHeight;
		public bool Hidden;
		public int xfindex;
		public byte outlinelevel;
		public int MinCol = -1;
		public int MaxCol = -1;
		/// <summary>
		/// Twips; 0 for none.
		/// </summary>
		internal ushort HeightTwips;
		/// <summary>
		/// Written back even with nothing else set.
		/// </summary>
		internal bool Defined;

		/// <summary>
		/// Points to twips.
		/// </summary>
		public static int height2excel(double points) {
			return (int)Math.Round(points * 20);
		}

		/// <summary>
		/// Points; -1 when no height is set.
		/// </summary>
		public double Height {
			get { return HeightTwips == 0 ? -1 : HeightTwips / 20.0; }
		}
	}
}
