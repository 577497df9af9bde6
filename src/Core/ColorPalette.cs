using System.Drawing;

namespace NativeExcel.Core
{
	/// <summary>
	/// The 64 indexed colours of the file format: 0-7 black, white, red, green, blue, yellow,
	/// magenta, cyan, and 8-63 the standard 56.
	/// </summary>
	public class ColorPalette
	{
		private static readonly int[] _default = {
			0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
			0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
			0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
			0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
			0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
			0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
			0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
			0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333 };

		private Color[] _colors;

		public ColorPalette()
		{
			_colors = new Color[64];
			for (int i = 0; i < 64; i++) _colors[i] = Color.FromArgb(unchecked((int)0xFF000000) | _default[i]);
		}

		public Color GetColor(int Index) {
			return _colors[Index];
		}

		public void SetColor(int Index, Color Value) {
			_colors[Index] = Value;
		}

		/// <summary>
		/// True when a colour differs from the default palette.
		/// </summary>
		public bool PaletteIsChanged {
			get {
				for (int i = 0; i < 64; i++)
					if (_colors[i].ToArgb() != (unchecked((int)0xFF000000) | _default[i])) return true;
				return false;
			}
		}
	}
}
