/*
 * Exercises the format table and the shared string table as they prepare a save. Reference counts
 * decide which format records, fonts, fills and strings are written. Save indexes and external
 * indexes map an internal position to its place in the written list, with -1 for anything left
 * out. Each test builds its own tables, so no state is shared between them.
 */
using NativeExcel.Core;
using Xunit;

public class FormatsAndStringsTests
{
    [Fact]
    public void DefaultsSaveTheTwoRequiredRecordsAndFills()
    {
        XFList list = new XFList();
        list.Colors.SetColor(8, System.Drawing.Color.Red);
        Assert.True(list.Colors.PaletteIsChanged);
        list.Clear();   // tables and palette as new
        Assert.False(list.Colors.PaletteIsChanged);
        list.FillDefault2007();
        // The predicate reports no font as used elsewhere, so only the defaults are counted:
        // records 0 and 15 are saved as 0 and 1, and the next index, 16, maps to -1.
        list.CreateAllReferredList(0, i => false);
        Assert.Equal(2, list.ReferredListSize);
        Assert.Equal(-1, ((FormatValue)list.GetReferredListItem(0).Value).styleIndex);
        Assert.Equal(0, ((FormatValue)list.GetReferredListItem(1).Value).styleIndex);
        Assert.Equal(0, list.GetSaveIndex(0));
        Assert.Equal(1, list.GetSaveIndex(15));
        Assert.Equal(-1, list.GetSaveIndex(16));
        Assert.Equal(1, list.Fonts.ReferredListSize);
        Assert.Equal(2, list.Fills.ReferredListSize);
        // Two fills are saved by default, and the second carries the gray-125 pattern.
        Assert.Equal((byte)ColorPattern.PatternGray125, ((XLSStyleFill)list.Fills.GetReferredListItem(1).Value).PatternType);
        Assert.Equal(1, list.Borders.ReferredListSize);
    }

    [Fact]
    public void OnlyReferencedFormatsAndWhatTheyUseAreSaved()
    {
        XFList list = new XFList();
        list.FillDefault2007();
        FontValue bold = new FontValue();
        bold.Bold = true;
        FontValue italic = new FontValue();
        italic.Italic = true;
        int fBold = list.Fonts.NewValue(bold);
        int fItalic = list.Fonts.NewValue(italic);
        int fRun = list.Fonts.NewValue(new FontValue { Size = 20 });
        // An equal font, even a separate clone, returns the index already held instead of adding a
        // new entry.
        Assert.Equal(fBold, list.Fonts.NewValue(bold.Clone()));

        FormatValue a = new FormatValue { fontIndex = fItalic, styleIndex = 0 };
        FormatValue b = new FormatValue { fontIndex = fBold, fillIndex = 1, styleIndex = 0 };
        list.SetItem(30, a);
        list.SetItem(25, b);
        list.SetItem(27, new FormatValue { fontIndex = fBold });
        list.DecReferredCount(27);      // not used: not saved
        list.DecReferredCount(27);      // and never below 0
        // This pair leaves the count of 27 where the clamp left it, at 0, so 27 is still not
        // saved.
        list.IncReferredCount(27);
        list.DecReferredCount(27);

        // Saved records keep index order: 0, 15, 25 and 30 become 0 to 3, while 16 and the
        // unreferenced 27 map to -1. The predicate marks fRun as used, which is the only way that
        // font enters the saved fonts.
        list.CreateAllReferredList(0, i => i == fRun);
        Assert.Equal(4, list.ReferredListSize);
        Assert.Equal(new[] { 0, 1, -1, 2, -1, 3 },
            new[] { list.GetSaveIndex(0), list.GetSaveIndex(15), list.GetSaveIndex(16),
                    list.GetSaveIndex(25), list.GetSaveIndex(27), list.GetSaveIndex(30) });
        Assert.Same(b, list.GetReferredListItem(2).Value);
        // Fonts 0, bold, italic and the run's font, in index order; ids are save index - 1.
        Assert.Equal(4, list.Fonts.ReferredListSize);
        Assert.Equal(2, list.Fonts.GetSaveIndex(fBold));
        Assert.True(((FontValue)list.Fonts.GetReferredListItem(2).Value).Italic);
        // Fill 1, used by b, is already one of the two default fills, so the fill count stays at
        // 2.
        Assert.Equal(2, list.Fills.ReferredListSize);
    }

    [Fact]
    public void ExternalIndexesSkipUnreferencedStrings()
    {
        SharedStringTable sst = new SharedStringTable();
        foreach (string s in new[] { "a", "b", "c" })
        {
            SSTItem item = new SSTItem("");
            item.Append(s, -1);
            // A new item starts with one reference, so this brings it to zero; the loop leaves a,
            // b and c unreferenced.
            item.DecRefCount();
            sst.InternalAddItem(item);
        }
        sst[2].IncRefCount();
        Assert.Equal(0, sst.AddString("a"));
        Assert.Equal(0, sst.AddString("a"));
        // Finding "a" returns its existing index and adds a reference each time; the new "d"
        // follows the three items at index 3.
        Assert.Equal(3, sst.AddString("d"));
        // External indexes skip b, the only string still at zero: a keeps 0, c moves to 1 and d to
        // 2. TotalCount sums the references, 2 for a plus 1 each for c and d, which gives 4.
        sst.InitExternalIndexes();
        Assert.Equal(new[] { 0, -1, 1, 2 },
            new[] { sst.GetExternalIndex(0), sst.GetExternalIndex(1), sst.GetExternalIndex(2), sst.GetExternalIndex(3) });
        Assert.Equal(3, sst.UniqueCount);
        Assert.Equal(4, sst.TotalCount);
    }

    [Fact]
    public void AppendStartsRunsWhereTheFontChanges()
    {
        SSTItem item = new SSTItem("");
        item.Append("Plain ", -1);
        item.Append("bold red", 5);
        item.Append(" more", 5);
        item.Append(" end", -1);
        Assert.Equal("Plain bold red more end", item.Value);
        // A run starts only where the font changes: "bold red" opens one at 6 with font 5, " more"
        // continues it, and " end" opens the second at 6 + 8 + 5 = 19 with font -1.
        Assert.Equal(2, item.FormatingRunsCount);
        Assert.Equal(new[] { 6, 5, 19, -1 },
            new[] { item.fr[0].StartIndex, item.fr[0].FontIndex, item.fr[1].StartIndex, item.fr[1].FontIndex });

        SharedStringTable sst = new SharedStringTable();
        sst.InternalAddItem(item);
        Assert.True(sst.FontIsUsed(5));
        // A font counts as used only through strings that are still referenced, so dropping the
        // item's single reference frees font 5.
        item.DecRefCount();
        Assert.False(sst.FontIsUsed(5));
    }
}
