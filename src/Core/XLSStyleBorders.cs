/*
 * Keeps a keyed list of cell-border definitions that styles refer to by index, and edits them
 * copy-on-write. Each setter reads the border at an index, clones it, changes one side and passes
 * the clone to ChangeValue, returning that result as the index to use from then on; when nothing
 * would change it returns Index untouched. Getters read a side and translate its stored colour
 * through the shared ColorManager into a public colour index, theme index, tint or RGB value. One
 * Diagonal side is shared by the up and down diagonals, and the DiagonalUp/DiagonalDown flags
 * decide which of them are drawn. SetBorderData packs a border into BIFF5 or BIFF8 record bytes,
 * and TransformKey converts keys according to the base list's TransformMode.
 */
using System;
using System.Drawing;
using NativeExcel.Collections;


namespace NativeExcel.Core
{
	/// <summary>
	/// Border list built on ObjectKeyList. Callers must store the int returned by each setter,
	/// because after a change the border they meant may sit at a different index than the one they
	/// passed.
	/// </summary>
	public class XLSStyleBorders: ObjectKeyList
	{
		/// <summary>
		/// Colour manager shared with the rest of the style code; every conversion between stored
		/// colours and indexes, theme colours or RGB goes through it.
		/// </summary>
		private ColorManager _colormanager;

		/// <summary>
		/// The list starts at index 0 with no default entries. A freshly constructed XLSStyleBorder
		/// is the default key.
		/// </summary>
		public XLSStyleBorders(ColorManager AColorManager): base()
		{
			this._colormanager = AColorManager;
			this._StartIndex = 0;
			this._DefaultCount = 0;
			this._DefaultKey = new XLSStyleBorder();
		}

		/// <summary>
		/// Casts whatever GetValue returns, so an entry that is not an XLSStyleBorder raises
		/// InvalidCastException here.
		/// </summary>
		private XLSStyleBorder GetBorder(int Index) {
			return (XLSStyleBorder)this.GetValue(Index);
		}

		/// <summary>
		/// Thin wrapper over ChangeValue. Its result is what every public setter hands back to the
		/// caller.
		/// </summary>
		private int SetBorder(int Index, XLSStyleBorder Value) {
			return this.ChangeValue(Index, Value);
		}

		/// <summary>
		/// Read-only indexer. Changes must go through the Set* methods so that the list, not the
		/// caller, decides where the edited border lives.
		/// </summary>
		public XLSStyleBorder this[int Index] {
			get { return GetBorder(Index); }
		}

		/// <summary>
		/// Colour index getters ask the ColorManager for its internal index, then map it with
		/// InternalToBorderColorIndex. For example, an internal 10 comes back as 3.
		/// </summary>
		public int GetBottomColorIndex(int Index) {
			int r = _colormanager.GetColorIndex(GetBorder(Index).Bottom.Color);
			r = InternalToBorderColorIndex(r);
			return r;
		}

		public int GetLeftColorIndex(int Index) {
			int r = _colormanager.GetColorIndex(GetBorder(Index).Left.Color);
			r = InternalToBorderColorIndex(r);
			return r;
		}


		public int GetRightColorIndex(int Index) {
			int r = _colormanager.GetColorIndex(GetBorder(Index).Right.Color);
			r = InternalToBorderColorIndex(r);
			return r;
		}

		public int GetTopColorIndex(int Index) {
			int r = _colormanager.GetColorIndex(GetBorder(Index).Top.Color);
			r = InternalToBorderColorIndex(r);
			return r;
		}

		/// <summary>
		/// Diagonal getters first check the direction flag. The Diagonal colour may still be stored
		/// for the other direction, so when DiagonalUp is false the result is -2000 whatever
		/// Diagonal holds.
		/// </summary>
		public int GetDiagonalUpColorIndex(int Index) {
			int r;
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				r = _colormanager.GetColorIndex(b.Diagonal.Color);
				r = InternalToBorderColorIndex(r);
			} else {
				r = -2000;
			}
			return r;
		}

		public int GetDiagonalDownColorIndex(int Index) {
			int r;
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				r = _colormanager.GetColorIndex(b.Diagonal.Color);
				r = InternalToBorderColorIndex(r);
			} else {
				r = -2000;
			}
			return r;
		}


		/// <summary>
		/// Maps internal palette indexes to the public numbering: 0 becomes -2000, 64 becomes
		/// -1000, anything above 7 loses 7 (10 gives 3, 63 gives 56), and values up to 7, including
		/// negatives, pass through unchanged. BorderColorIndexToInternal is its inverse for 1..56.
		/// </summary>
		private int InternalToBorderColorIndex(int Value) {
			switch (Value) {
				case 0:
					return -2000;
				case 64:
					return -1000;
			}
			if (Value > 7)
				return Value - 7;
			else
				return Value;
		}

		/// <summary>
		/// Theme colour getters pass the side's StyleColor straight to ColorManager.GetThemeColor,
		/// with no remapping.
		/// </summary>
		public int GetBottomThemeColor(int Index) {
			return _colormanager.GetThemeColor(GetBorder(Index).Bottom.Color);
		}

		public int GetTopThemeColor(int Index) {
			return _colormanager.GetThemeColor(GetBorder(Index).Top.Color);
		}

		public int GetLeftThemeColor(int Index) {
			return _colormanager.GetThemeColor(GetBorder(Index).Left.Color);
		}

		public int GetRightThemeColor(int Index) {
			return _colormanager.GetThemeColor(GetBorder(Index).Right.Color);
		}

		/// <summary>
		/// Returns 0 when DiagonalUp is off, the same fallback the down variant uses.
		/// </summary>
		public int GetDiagonalUpThemeColor(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return _colormanager.GetThemeColor(b.Diagonal.Color);
			} else {
				return 0;
			}
		}

		public int GetDiagonalDownThemeColor(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return _colormanager.GetThemeColor(b.Diagonal.Color);
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Tint is read straight off the StyleColor, without the ColorManager.
		/// </summary>
		public double GetBottomTintAndShade(int Index) {
			return GetBorder(Index).Bottom.Color.TintAndShade;
		}

		public double GetTopTintAndShade(int Index) {
			return GetBorder(Index).Top.Color.TintAndShade;
		}

		public double GetLeftTintAndShade(int Index) {
			return GetBorder(Index).Left.Color.TintAndShade;
		}

		public double GetRightTintAndShade(int Index) {
			return GetBorder(Index).Right.Color.TintAndShade;
		}

		/// <summary>
		/// Returns 0.0 when DiagonalUp is off, so a tint left from the down diagonal does not show
		/// here.
		/// </summary>
		public double GetDiagonalUpTintAndShade(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return b.Diagonal.Color.TintAndShade;
			} else {
				return 0.0d;
			}
		}

		public double GetDiagonalDownTintAndShade(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return b.Diagonal.Color.TintAndShade;
			} else {
				return 0.0d;
			}
		}

		/// <summary>
		/// RGB getters let the ColorManager resolve whatever kind of colour is stored (index, theme
		/// or RGB) into a Color.
		/// </summary>
		public Color GetBottomColor(int Index) {
			return _colormanager.GetRGBColor(GetBorder(Index).Bottom.Color);
		}

		public Color GetTopColor(int Index) {
			return _colormanager.GetRGBColor(GetBorder(Index).Top.Color);
		}

		public Color GetLeftColor(int Index) {
			return _colormanager.GetRGBColor(GetBorder(Index).Left.Color);
		}

		public Color GetRightColor(int Index) {
			return _colormanager.GetRGBColor(GetBorder(Index).Right.Color);
		}

		/// <summary>
		/// Returns Color.Black when DiagonalUp is off, not the stored Diagonal colour.
		/// </summary>
		public Color GetDiagonalUpColor(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return _colormanager.GetRGBColor(b.Diagonal.Color);
			} else {
				return Color.Black;
			}
		}

		public Color GetDiagonalDownColor(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return _colormanager.GetRGBColor(b.Diagonal.Color);
			} else {
				return Color.Black;
			}
		}

		/// <summary>
		/// Raw style bytes as stored on each side. These are the values SetBorderData packs into
		/// the record.
		/// </summary>
		private byte GetBottomStyle(int Index) {
			return GetBorder(Index).Bottom.Style;
		}

		private byte GetTopStyle(int Index) {
			return GetBorder(Index).Top.Style;
		}

		private byte GetLeftStyle(int Index) {
			return GetBorder(Index).Left.Style;
		}

		private byte GetRightStyle(int Index) {
			return GetBorder(Index).Right.Style;
		}

		/// <summary>
		/// Gives 0 when DiagonalUp is off, so callers see no line even though Diagonal.Style may be
		/// nonzero for the down direction.
		/// </summary>
		private byte GetDiagonalUpStyle(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return b.Diagonal.Style;
			} else {
				return 0;
			}
		}

		private byte GetDiagonalDownStyle(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return b.Diagonal.Style;
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Line style getters return the side's LineStyle property as it stands, without checking
		/// any flags.
		/// </summary>
		public XlLineStyle GetBottomLineStyle(int Index) {
			return GetBorder(Index).Bottom.LineStyle;
		}

		public XlLineStyle GetLeftLineStyle(int Index) {
			return GetBorder(Index).Left.LineStyle;
		}

		public XlLineStyle GetRightLineStyle(int Index) {
			return GetBorder(Index).Right.LineStyle;
		}

		public XlLineStyle GetTopLineStyle(int Index) {
			return GetBorder(Index).Top.LineStyle;
		}

		/// <summary>
		/// xlLineStyleNone when DiagonalUp is off. The down variant uses the same rule with
		/// DiagonalDown.
		/// </summary>
		public XlLineStyle GetDiagonalUpLineStyle(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return b.Diagonal.LineStyle;
			} else {
				return XlLineStyle.xlLineStyleNone;
			}
		}

		public XlLineStyle GetDiagonalDownLineStyle(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return GetBorder(Index).Diagonal.LineStyle;
			} else {
				return XlLineStyle.xlLineStyleNone;
			}
		}


		/// <summary>
		/// Weight getters read each side's Weight property directly.
		/// </summary>
		public XlBorderWeight GetBottomWeight(int Index) {
			return GetBorder(Index).Bottom.Weight;
		}

		public XlBorderWeight GetLeftWeight(int Index) {
			return GetBorder(Index).Left.Weight;
		}

		public XlBorderWeight GetRightWeight(int Index) {
			return GetBorder(Index).Right.Weight;
		}

		public XlBorderWeight GetTopWeight(int Index) {
			return GetBorder(Index).Top.Weight;
		}

		/// <summary>
		/// Falls back to xlThin, not to a "none" weight, when DiagonalUp is off.
		/// </summary>
		public XlBorderWeight GetDiagonalUpWeight(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalUp) {
				return b.Diagonal.Weight;
			} else {
				return XlBorderWeight.xlThin;
			}
		}

		public XlBorderWeight GetDiagonalDownWeight(int Index) {
			XLSStyleBorder b = GetBorder(Index);
			if (b.DiagonalDown) {
				return b.Diagonal.Weight;
			} else {
				return XlBorderWeight.xlThin;
			}
		}


		/// <summary>
		/// Public-to-internal mapping: 1..56 gain 7 (3 gives 10), -1000 gives 64, and 0, -2000 and
		/// every other value give 0. So 57 or -5 clear the colour just as 0 does, and 3 survives a
		/// round trip through here and back (3, 10, 3).
		/// </summary>
		private byte BorderColorIndexToInternal(int Value) {
			if (Value == 0)
				return 0;
			else if (Value > 0 && Value <= 56)
				return (byte)(Value + 7);
			else if (Value == -2000)
				return 0;
			else if (Value == -1000)
				return 64;
			return 0;
		}

		/// <summary>
		/// Setters compare before cloning. An equal value returns Index with no clone and no
		/// ChangeValue call. Otherwise the stored border is never changed in place: the clone is
		/// edited and handed to SetBorder. Index colours are always stored with a tint of 0.0.
		/// </summary>
		public int SetBottomColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.Color.IsEqual(ColorType.ColorIndex, i, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				// AfterChangeColor is called on the side after every colour change, before the
				// clone is handed to SetBorder; the style, line style and weight setters do not
				// call it.
				b.Bottom.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Bottom.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// The RGB value is wrapped in a StyleColor first, so the comparison and the assignment
		/// both use the same StyleColor form.
		/// </summary>
		public int SetBottomColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			if (!(b.Bottom.Color.Equals(c))) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.Color.Assign(c);
				b.Bottom.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// The int is cast to uint, so in the default unchecked context a negative theme index
		/// wraps to a large value instead of failing. The tint is reset to 0.0.
		/// </summary>
		public int SetBottomThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.Color.IsEqual(ColorType.ThemeIndex, (uint)Value, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
				b.Bottom.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// Exact double equality decides whether to clone. Only the tint changes; the colour's type
		/// and value stay as they were.
		/// </summary>
		public int SetBottomTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.Color.TintAndShade == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.Color.TintAndShade = Value;
				b.Bottom.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		/// <summary>
		/// Style, LineStyle and Weight setters change just that one property. They follow the same
		/// compare, clone and SetBorder steps without AfterChangeColor.
		/// </summary>
		public int SetBottomStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.Style == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.Style = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetBottomLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.LineStyle == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.LineStyle = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetBottomWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Bottom.Weight == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Bottom.Weight = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// Left side setters repeat the bottom-side pattern one for one. Value goes through
		/// BorderColorIndexToInternal before the comparison, so 0 and -2000 count as the same
		/// colour.
		/// </summary>
		public int SetLeftColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.Color.IsEqual(ColorType.ColorIndex, i, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Left.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// Compares using StyleColor.Equals, as the bottom variant does.
		/// </summary>
		public int SetLeftColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			if (!(b.Left.Color.Equals(c))) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Color.Assign(c);
				b.Left.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		/// <summary>
		/// Same uint cast and tint reset as SetBottomThemeColor.
		/// </summary>
		public int SetLeftThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.Color.IsEqual(ColorType.ThemeIndex, (uint)Value, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
				b.Left.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// Only the tint changes here; the colour type stays as it is.
		/// </summary>
		public int SetLeftTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.Color.TintAndShade == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Color.TintAndShade = Value;
				b.Left.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		public int SetLeftStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.Style == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Style = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetLeftLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.LineStyle == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.LineStyle = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetLeftWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Left.Weight == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Left.Weight = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		/// <summary>
		/// Top side setters follow the same compare, clone and SetBorder pattern.
		/// </summary>
		public int SetTopColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.Color.IsEqual(ColorType.ColorIndex, i, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Top.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetTopColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			if (!(b.Top.Color.Equals(c))) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Color.Assign(c);
				b.Top.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetTopThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.Color.IsEqual(ColorType.ThemeIndex, (uint)Value, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
				b.Top.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetTopTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.Color.TintAndShade == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Color.TintAndShade = Value;
				b.Top.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		public int SetTopStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.Style == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Style = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetTopLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.LineStyle == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.LineStyle = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetTopWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Top.Weight == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Top.Weight = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		/// <summary>
		/// Right side setters follow the same pattern as the other three sides.
		/// </summary>
		public int SetRightColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.Color.IsEqual(ColorType.ColorIndex, i, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Right.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			if (!(b.Right.Color.Equals(c))) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Color.Assign(c);
				b.Right.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.Color.IsEqual(ColorType.ThemeIndex, (uint)Value, 0.0d))) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
				b.Right.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.Color.TintAndShade == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Color.TintAndShade = Value;
				b.Right.AfterChangeColor();
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.Style == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Style = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.LineStyle == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.LineStyle = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}

		public int SetRightWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			if (!(b.Right.Weight == Value)) {
				b = (XLSStyleBorder)b.Clone();
				b.Right.Weight = Value;
				return SetBorder(Index, b);
			} else {
				return Index;
			}
		}


		/// <summary>
		/// Diagonal setters always clone and call SetBorder, with no equality shortcut. A colour
		/// that maps to internal 0 turns off only the up flag, and clears the shared colour and
		/// style only if the down line is off too. Otherwise the colour is stored, but the up flag
		/// is raised only if a style already exists. For example, with Style 0, setting 3 stores
		/// internal 10 yet clears both flags, so GetDiagonalUpColorIndex still reports -2000.
		/// </summary>
		public int SetDiagonalUpColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (i == 0) {
				b.DiagonalUp = false;
				if (!b.DiagonalDown) {
					b.Diagonal.Color.AssignNone();
					b.Diagonal.Style = 0;
				}
			} else {
				b.Diagonal.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Diagonal.AfterChangeColor();
				if (b.Diagonal.Style > 0) {
					b.DiagonalUp = true;
				} else {
					b.DiagonalUp = false;
					b.DiagonalDown = false;
				}
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Unlike the index variant there is no "clear" case: any RGB is stored, and the Style
		/// check alone decides whether the up flag is set or both flags are cleared.
		/// </summary>
		public int SetDiagonalUpColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.Assign(c);
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalUp = true;
			} else {
				b.DiagonalUp = false;
				b.DiagonalDown = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Theme variant of the same rule: store the colour, then set DiagonalUp only when
		/// Diagonal.Style is above 0.
		/// </summary>
		public int SetDiagonalUpThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalUp = true;
			} else {
				b.DiagonalUp = false;
				b.DiagonalDown = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Changing the tint also re-evaluates the flags, so on a styleless diagonal it clears both
		/// directions.
		/// </summary>
		public int SetDiagonalUpTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.TintAndShade = Value;
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalUp = true;
			} else {
				b.DiagonalUp = false;
				b.DiagonalDown = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Style 0 switches off only the up direction. The shared style is zeroed only when the
		/// down diagonal is also off, so a drawn down line keeps its style. Any nonzero style is
		/// stored and turns the up line on.
		/// </summary>
		public int SetDiagonalUpStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (Value == 0) {
				b.DiagonalUp = false;
				if (!b.DiagonalDown)
					b.Diagonal.Style = Value;
			} else {
				b.Diagonal.Style = Value;
				b.DiagonalUp = true;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// xlLineStyleNone behaves like style 0 above. Any other line style is stored and turns the
		/// up line on without checking the resulting Style.
		/// </summary>
		public int SetDiagonalUpLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (Value == XlLineStyle.xlLineStyleNone) {
				b.DiagonalUp = false;
				if (!b.DiagonalDown)
					b.Diagonal.Style = 0;
			} else {
				b.Diagonal.LineStyle = Value;
				b.DiagonalUp = true;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Weight is stored whatever the flags are, then the same Style test sets DiagonalUp or
		/// clears both flags.
		/// </summary>
		public int SetDiagonalUpWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Weight = Value;
			if (b.Diagonal.Style > 0) {
				b.DiagonalUp = true;
			} else {
				b.DiagonalUp = false;
				b.DiagonalDown = false;
			}
			return SetBorder(Index, b);
		}


		/// <summary>
		/// Mirror of SetDiagonalUpColorIndex with the roles of the two flags swapped.
		/// </summary>
		public int SetDiagonalDownColorIndex(int Index, int Value) {
			uint i = BorderColorIndexToInternal(Value);
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (i == 0) {
				b.DiagonalDown = false;
				if (!b.DiagonalUp) {
					b.Diagonal.Color.AssignNone();
					b.Diagonal.Style = 0;
				}
			} else {
				b.Diagonal.Color.Assign(ColorType.ColorIndex, i, 0.0d);
				b.Diagonal.AfterChangeColor();
				if (b.Diagonal.Style > 0) {
					b.DiagonalDown = true;
				} else {
					b.DiagonalDown = false;
					b.DiagonalUp = false;
				}
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Mirror of SetDiagonalUpColor for the down direction.
		/// </summary>
		public int SetDiagonalDownColor(int Index, Color Value) {
			XLSStyleBorder b = GetBorder(Index);
			StyleColor c = new StyleColor(Value);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.Assign(c);
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalDown = true;
			} else {
				b.DiagonalDown = false;
				b.DiagonalUp = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Mirror of SetDiagonalUpThemeColor for the down direction.
		/// </summary>
		public int SetDiagonalDownThemeColor(int Index, int Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.Assign(ColorType.ThemeIndex, (uint)Value, 0.0d);
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalDown = true;
			} else {
				b.DiagonalDown = false;
				b.DiagonalUp = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Mirror of SetDiagonalUpTintAndShade for the down direction.
		/// </summary>
		public int SetDiagonalDownTintAndShade(int Index, double Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Color.TintAndShade = Value;
			b.Diagonal.AfterChangeColor();
			if (b.Diagonal.Style > 0) {
				b.DiagonalDown = true;
			} else {
				b.DiagonalDown = false;
				b.DiagonalUp = false;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Style 0 clears the down flag; the shared style is kept while the up diagonal is drawn.
		/// </summary>
		public int SetDiagonalDownStyle(int Index, byte Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (Value == 0) {
				b.DiagonalDown = false;
				if (!b.DiagonalUp)
					b.Diagonal.Style = Value;
			} else {
				b.Diagonal.Style = Value;
				b.DiagonalDown = true;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Mirror of SetDiagonalUpLineStyle for the down direction.
		/// </summary>
		public int SetDiagonalDownLineStyle(int Index, XlLineStyle Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			if (Value == XlLineStyle.xlLineStyleNone) {
				b.DiagonalDown = false;
				if (!b.DiagonalUp)
					b.Diagonal.Style = 0;
			} else {
				b.Diagonal.LineStyle = Value;
				b.DiagonalDown = true;
			}
			return SetBorder(Index, b);
		}

		/// <summary>
		/// Mirror of SetDiagonalUpWeight for the down direction.
		/// </summary>
		public int SetDiagonalDownWeight(int Index, XlBorderWeight Value) {
			XLSStyleBorder b = GetBorder(Index);
			b = (XLSStyleBorder)b.Clone();
			b.Diagonal.Weight = Value;
			if (b.Diagonal.Style > 0) {
				b.DiagonalDown = true;
			} else {
				b.DiagonalDown = false;
				b.DiagonalUp = false;
			}
			return SetBorder(Index, b);
		}


		/// <summary>
		/// Writes a border into an existing record buffer. The item is read at Index - 1, so Index
		/// 1 reads item 0. It is first cloned into the target format's form, and then its styles
		/// and stored colour indexes are packed into fixed bit fields. Colours are masked to 7 bits
		/// and styles to 3 (BIFF5) or 4 (BIFF8) bits, so wider values are silently cut.
		/// </summary>
		public void SetBorderData(int Index, Blob Data, XlFileFormat FileFormat) {
			uint flags1, flags2;
			byte style;
			XLSStyleBorder b = GetReferredBorder(Index - 1);
			if (FileFormat == XlFileFormat.xlExcel5) {
				b = b.CloneBIFF5(_colormanager);
				// In the long at offset 12, bottom style goes to bits 22-24 and bottom colour to
				// bits 25-31; bits 0-21 keep their value.
				flags1 = Data.GetLong(12);
				style = b.Bottom.Style;
				flags2 = _colormanager.GetColorIndexToStore(b.Bottom.Color);
				flags1 = (flags1 & 0x003FFFFF) | ((uint)(style & 7) << 22);
				flags1 = flags1 | ((flags2 & 127) << 25);
				Data.SetLong(flags1, 12);

				// Second BIFF5 long at offset 16 is rebuilt from zero: top, left and right styles
				// in bits 0-2, 3-5 and 6-8, then top, left and right colours in bits 9-15, 16-22
				// and 23-29. For example, top style 1 and left style 2 give 0x11 before the
				// colours. No diagonal data is written in this format.
				flags1 = (uint)(b.Top.Style & 7);
				flags1 |= (uint)(b.Left.Style & 7) << 3;
				flags1 |= (uint)(b.Right.Style & 7) << 6;

				flags2 = _colormanager.GetColorIndexToStore(b.Top.Color);
				flags1 |= (flags2 & 127) << 9;
				flags2 = _colormanager.GetColorIndexToStore(b.Left.Color);
				flags1 |= (flags2 & 127) << 16;
				flags2 = _colormanager.GetColorIndexToStore(b.Right.Color);
				flags1 |= (flags2 & 127) << 23;
				Data.SetLong(flags1, 16);
			} else {
				b = b.CloneBIFF8(_colormanager);
				//Store left/right/top/bottom line style and color
				flags1 = (uint)(b.Left.Style & 15);
				flags1 |= (uint)(b.Right.Style & 15) << 4;
				flags1 |= (uint)(b.Top.Style & 15) << 8;
				flags1 |= (uint)(b.Bottom.Style & 15) << 12;

				flags2 = _colormanager.GetColorIndexToStore(b.Left.Color);
				flags1 |= (flags2 & 127) << 16;
				flags2 = _colormanager.GetColorIndexToStore(b.Right.Color);
				flags1 |= (flags2 & 127) << 23;

				// Bit 30 marks the down diagonal and bit 31 the up diagonal. Both can be set at
				// once, sharing one diagonal style and colour.
				if (b.DiagonalDown)
					flags1 |= 0x40000000;
				if (b.DiagonalUp)
					flags1 |= 0x80000000;
				Data.SetLong(flags1, 14);

				//Store Color indexes of the Diagonal/Bottom/Top line
				flags1 = Data.GetLong(18);
				// Only bits 26-31 of the old value survive. Top, bottom and diagonal colours then
				// fill bits 0-20 and the diagonal style bits 21-24, while bit 25 ends up cleared.
				flags1 = flags1 & 0xFC000000;

				flags2 = _colormanager.GetColorIndexToStore(b.Top.Color);
				flags1 |= flags2 & 127;
				flags2 = _colormanager.GetColorIndexToStore(b.Bottom.Color);
				flags1 |= (flags2 & 127) << 7;
				flags2 = _colormanager.GetColorIndexToStore(b.Diagonal.Color);
				flags1 |= (flags2 & 127) << 14;

				flags1 |= (uint)(b.Diagonal.Style & 15) << 21;
				Data.SetLong(flags1, 18);
			}
		}

		/// <summary>
		/// Mode 1280 yields the CloneBIFF5 form and mode 1536 the CloneBIFF8 form, the same
		/// conversions SetBorderData uses for xlExcel5 and for other formats. Those two modes
		/// return null for a null key. In any other mode Key is cloned directly, so a null key
		/// there raises NullReferenceException.
		/// </summary>
		public override object TransformKey(object Key) {
			object r;
			XLSStyleBorder b;
			if (base.TransformMode == 1280) {
				if (Key != null) {
					b = ((XLSStyleBorder)Key).CloneBIFF5(_colormanager);
					r = b;
				} else {
					r = null;
				}
			} else if (base.TransformMode == 1536) {
				if (Key != null) {
					b = ((XLSStyleBorder)Key).CloneBIFF8(_colormanager);
					r = b;
				} else {
					r = null;
				}
			} else {
				r = ((XLSStyleBorder)Key).Clone();
			}
			return r;
		}

		/// <summary>
		/// Reads the border through GetReferredListItem rather than GetValue; SetBorderData calls
		/// it with Index - 1.
		/// </summary>
		public XLSStyleBorder GetReferredBorder(int Index) {
			return (XLSStyleBorder)GetReferredListItem(Index).Value;
		}
	}
}
