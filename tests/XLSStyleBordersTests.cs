/*
 * Checks a border table that hands out entry indexes. Each setter takes an entry index and returns
 * the index of an entry that holds the change, leaving the passed entry as it was, so the tests
 * feed each returned index into the next call. The tests also cover how a line's numeric style
 * maps to line style and weight, and the diagonal flag rules. They then check packing an entry
 * into two binary layouts, key transformation to palette indexes, and theme colours with tint.
 */
using System.Drawing;
using NativeExcel.Core;
using Xunit;

public class XLSStyleBordersTests
{
    /// <summary>
    /// Each table gets its own colour manager, passed back so a test can compare colour lookups
    /// against it.
    /// </summary>
    static XLSStyleBorders NewTable(out ColorManager cm)
    {
        cm = new ColorManager();
        return new XLSStyleBorders(cm);
    }

    [Fact]
    public void SetterOnSharedEntryReturnsNewIndexAndKeepsTheEntry()
    {
        XLSStyleBorders b = NewTable(out _);
        // Entry 0 is shared, so changing it must give a different index.
        int i = b.SetBottomColorIndex(0, 3);
        Assert.NotEqual(0, i);
        i = b.SetBottomStyle(i, 1);
        Assert.Equal(3, b.GetBottomColorIndex(i));
        Assert.Equal(XlLineStyle.xlContinuous, b.GetBottomLineStyle(i));
        Assert.Equal(XlBorderWeight.xlThin, b.GetBottomWeight(i));
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), b.GetBottomColor(i).ToArgb());
        // Entry 0 is as it was; the same change again finds the same entry.
        Assert.Equal(-1000, b.GetBottomColorIndex(0));  // automatic
        Assert.Equal(XlLineStyle.xlLineStyleNone, b.GetBottomLineStyle(0));
        // Making the same change in the other order from entry 0 lands on the existing entry, and
        // a setter that changes nothing returns its own index.
        Assert.Equal(i, b.SetBottomStyle(b.SetBottomColorIndex(0, 3), 1));
        Assert.Equal(i, b.SetBottomColorIndex(i, 3));
    }

    [Fact]
    public void LineStyleAndWeightFollowStyleBothWays()
    {
        XLSStyleBorderLine l = new XLSStyleBorderLine();
        l.Style = 6;
        Assert.Equal(XlLineStyle.xlDouble, l.LineStyle);
        Assert.Equal(XlBorderWeight.xlThick, l.Weight);
        l.Style = 8;
        Assert.Equal(XlLineStyle.xlDash, l.LineStyle);
        Assert.Equal(XlBorderWeight.xlMedium, l.Weight);
        l.LineStyle = XlLineStyle.xlDashDot;    // keeps medium
        Assert.Equal(10, l.Style);
        l.Weight = XlBorderWeight.xlThin;       // keeps dash-dot
        Assert.Equal(9, l.Style);
        l.Weight = XlBorderWeight.xlHairline;   // no dash-dot hairline: continuous
        Assert.Equal(7, l.Style);
        l.LineStyle = XlLineStyle.xlDouble;     // no double hairline: double's own weight
        Assert.Equal(6, l.Style);
        l.LineStyle = XlLineStyle.xlLineStyleNone;
        Assert.Equal(0, l.Style);
    }

    [Fact]
    public void DiagonalRules()
    {
        XLSStyleBorders b = NewTable(out _);
        // A colour on a diagonal without style shows neither diagonal.
        int i = b.SetDiagonalUpColorIndex(0, 3);
        Assert.Equal(-2000, b.GetDiagonalUpColorIndex(i));
        Assert.Equal(-2000, b.GetDiagonalDownColorIndex(i));
        i = b.SetDiagonalUpStyle(i, 2);
        i = b.SetDiagonalDownStyle(i, 2);
        Assert.Equal(3, b.GetDiagonalDownColorIndex(i));
        // Colour 0 clears only its own flag; the shared line stays for the other.
        i = b.SetDiagonalUpColorIndex(i, 0);
        Assert.False(b[i].DiagonalUp);
        Assert.True(b[i].DiagonalDown);
        Assert.Equal(XlBorderWeight.xlMedium, b.GetDiagonalDownWeight(i));
        i = b.SetDiagonalDownColorIndex(i, 0);
        // With both flags cleared, the shared diagonal line's style drops to 0.
        Assert.Equal(0, b[i].Diagonal.Style);
        // An edge colour of 0 removes the edge's line.
        i = b.SetTopColorIndex(b.SetTopStyle(0, 5), -2000);
        Assert.Equal(0, b[i].Top.Style);
    }

    [Fact]
    public void SetBorderDataPacksBothLayouts()
    {
        XLSStyleBorders b = NewTable(out _);
        int i = b.SetTopColorIndex(0, 1);           // palette 8
        i = b.SetBottomColorIndex(i, 2);            // palette 9
        i = b.SetTopStyle(i, 1);
        i = b.SetBottomStyle(i, 2);
        i = b.SetDiagonalUpStyle(i, 1);
        i = b.SetDiagonalUpColorIndex(i, 3);        // palette 10
        // Listing the entries as referred gives i a save index for the writes below.
        b.CreateReferredList(new[] { 0, i });
        int save = b.GetSaveIndex(i);

        Blob data = new Blob(24);
        data.SetLong(0xFFFFFFFF, 18);
        b.SetBorderData(save, data, XlFileFormat.xlOpenXMLWorkbook);
        // Top colour 8 sits in bits 0-6, bottom colour 9 from bit 7 (0x480), diagonal colour 10
        // from bit 14 (0x28000) and diagonal style 1 at bit 21 (0x200000), summing to 0x228488,
        // while bits 26-31 keep their prefilled ones.
        Assert.Equal(0xFC000000u | 0x228488u, data.GetLong(18));
        // Styles top 1, bottom 2; left and right automatic (64); the up diagonal.
        Assert.Equal(0x80000000u | (64u << 23) | (64u << 16) | 0x2000u | 0x100u, data.GetLong(14));

        data = new Blob(24);
        data.SetLong(0xFFFFFFFF, 12);   // fill bits 0-21 and an earlier border in 22-31
        b.SetBorderData(save, data, XlFileFormat.xlExcel5);
        // In this layout the prefilled bits 0-21 survive while bits 22-31 get bottom style 2 and
        // bottom colour 9, and the next word holds top colour 8 at bit 9 beside top style 1, with
        // no diagonal.
        Assert.Equal(0x003FFFFFu | (9u << 25) | (2u << 22), data.GetLong(12));
        Assert.Equal((64u << 23) | (64u << 16) | (8u << 9) | 1u, data.GetLong(16));
    }

    [Fact]
    public void TransformKeyGivesPaletteIndexes()
    {
        XLSStyleBorders b = NewTable(out ColorManager cm);
        int i = b.SetLeftColor(0, Color.FromArgb(0, 0, 254));
        i = b.SetRightThemeColor(i, 5);
        // Under mode 1536 the RGB left colour becomes palette index 12, and the theme right colour
        // gets the manager's index for it.
        b.TransformMode = 1536;
        XLSStyleBorder t = (XLSStyleBorder)b.TransformKey(b[i]);
        Assert.True(t.Left.Color.IsEqual(ColorType.ColorIndex, 12, 0));
        Assert.Equal(ColorType.ColorIndex, t.Right.Color.ColorType);
        Assert.Equal(cm.GetColorIndex(b[i].Right.Color), (int)t.Right.Color.ColorValue);
        b[i].DiagonalUp = true;
        b.TransformMode = 1280;
        // Under mode 1280 the diagonal-up flag set on the stored entry is dropped from the key,
        // and mode 0 leaves the RGB colour as it was.
        Assert.False(((XLSStyleBorder)b.TransformKey(b[i])).DiagonalUp);
        b.TransformMode = 0;
        Assert.Equal(ColorType.RGBValue, ((XLSStyleBorder)b.TransformKey(b[i])).Left.Color.ColorType);
    }

    [Fact]
    public void ThemeColourWithTint()
    {
        ColorManager cm = new ColorManager();
        StyleColor c = new StyleColor();
        c.Assign(ColorType.ThemeIndex, 4, 0.4);     // accent1 4F81BD, 40% lighter
        // The expected channels each move 40% of the way toward 255, e.g. red 0x4F (79) plus 0.4 ×
        // 176 gives 149 (0x95).
        Assert.Equal(Color.FromArgb(0x95, 0xB3, 0xD7).ToArgb(), cm.GetRGBColor(c).ToArgb());
        c.Assign(ColorType.ThemeIndex, 0, -0.5);    // white, 50% darker
        // Half of 255 is expected as 128, so the result rounds up.
        Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), cm.GetRGBColor(c).ToArgb());
    }
}
