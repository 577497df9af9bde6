/*
 * Reads two fixture workbooks and workbooks built in code, saves them and reads the result again.
 * The checks cover cell values, formulas, styles, merges, hyperlinks, page setup, names and sheet
 * views, which must all survive. SavePatchAndOpen edits saved XML through the framework's zip
 * writer to imitate other writers. The helpers read cells through both the 1-based Cells and the
 * 0-based cellsheap.
 */
using System;
using System.IO;
using NativeExcel.Core;
using Xunit;

public class WorkbookTests
{
    static Workbook Open(string path)
    {
        Workbook book = new Workbook();
        XlFileFormat format;
        // OpenXLSXFile returns 0 on success and reports the format it found.
        Assert.Equal(0, XLSXReader.OpenXLSXFile(book, path, "", out format));
        Assert.Equal(XlFileFormat.xlOpenXMLWorkbook, format);
        return book;
    }

    static Workbook SaveAndOpen(Workbook book)
    {
        MemoryStream ms = new MemoryStream();
        Assert.Equal(1, XLSXWriter.SaveXLSXStream(book, ms, "", XlFileFormat.xlOpenXMLWorkbook));
        Workbook again = new Workbook();
        XlFileFormat format;
        Assert.Equal(0, XLSXReader.OpenXLSXStream(again, new MemoryStream(ms.ToArray()), "", out format));
        return again;
    }

    /// <summary>
    /// Saves the book, replaces text in its parts as another writer would have put it, and opens
    /// the result.
    /// </summary>
    static Workbook SavePatchAndOpen(Workbook book, params (string part, string find, string replace)[] patches)
    {
        MemoryStream saved = new MemoryStream();
        Assert.Equal(1, XLSXWriter.SaveXLSXStream(book, saved, "", XlFileFormat.xlOpenXMLWorkbook));
        MemoryStream ms = new MemoryStream();
        // The saved bytes are copied into a fresh stream, which the framework's zip then updates
        // in place.
        ms.Write(saved.ToArray());
        // leaveOpen keeps ms usable after the zip is disposed, which is when the edits are written
        // into it.
        using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Update, true))
            foreach (var p in patches)
            {
                var entry = zip.GetEntry(p.part);
                string xml;
                using (StreamReader r = new StreamReader(entry.Open())) xml = r.ReadToEnd();
                // Asserting that the text is present stops a patch from silently doing nothing.
                Assert.Contains(p.find, xml);
                // The entry is deleted and created again with the patched text, and a later patch
                // on the same part reads this new entry.
                entry.Delete();
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(p.part).Open()))
                    w.Write(xml.Replace(p.find, p.replace));
            }
        Workbook again = new Workbook();
        XlFileFormat format;
        Assert.Equal(0, XLSXReader.OpenXLSXStream(again, new MemoryStream(ms.ToArray()), "", out format));
        return again;
    }

    static object Value(Worksheet sheet, int row, int col)
    {
        return sheet.Cells[row, col].Value;
    }

    static string Formula(Worksheet sheet, int row, int col)
    {
        // cellsheap counts from 0 while Cells counts from 1, hence the minus one.
        return (string)sheet.cellsheap.GetValue(row - 1, col - 1).GetFormula(sheet);
    }

    static FormatValue Format(Worksheet sheet, int row, int col)
    {
        return sheet.Workbook._XFList[sheet.cellsheap.GetValue(row - 1, col - 1).XFIndex];
    }

    /// <summary>
    /// What both fixtures hold, checked on the file as read and again after a save.
    /// </summary>
    static void CheckFixture(Workbook book, bool libreoffice)
    {
        // Worksheets is 1-based here, so 1 is Data and 2 is the hidden sheet.
        Assert.Equal(2, book.Worksheets.Count);
        Worksheet data = book.Worksheets[1];
        Worksheet hidden = book.Worksheets[2];
        Assert.Equal("Data", data.Name);
        Assert.Equal(XlSheetVisibility.xlSheetHidden, hidden.Visible);

        Assert.Equal("Item", Value(data, 1, 1));
        Assert.Equal(3.0, Value(data, 2, 2));
        Assert.Equal(0.2, Value(data, 4, 3));
        Assert.Equal("  padded text  ", Value(data, 6, 2));
        Assert.Equal("=B3*C3", Formula(data, 3, 4));
        Assert.Equal("=SUM(D2:D4)", Formula(data, 5, 4));
        Assert.Equal("='Hidden Sheet'!A1+Data!B2", Formula(hidden, 2, 1));
        Assert.Equal(42.0, Value(hidden, 1, 1));
        // One fixture stores A6 as the formula TRUE(), the other as a plain boolean.
        if (libreoffice) Assert.Equal("=TRUE()", Formula(data, 6, 1));
        else Assert.Equal(true, Value(data, 6, 1));

        // Styles: the header's bold white font on a solid fill, the price format, the borders.
        FormatValue header = Format(data, 1, 1);
        Assert.True(book._XFList.Fonts[header.fontIndex].Bold);
        Assert.Equal(1, ((XLSStyleFill)book._XFList.Fills.GetValue(header.fillIndex)).PatternType);
        // Only the flagged fixture gives C2 the custom format 0.00; in the other, the format index
        // maps to null.
        Assert.Equal(libreoffice ? "0.00" : null, book._XFList.numformats[Format(data, 2, 3).numFormatIndex]);
        XLSStyleBorder sum = book._XFList.Borders[Format(data, 5, 4).borderIndex];
        Assert.Equal(new byte[] { 1, 6 }, new[] { sum.Top.Style, sum.Bottom.Style });
        Assert.Equal(2, Format(data, 8, 1).horAlign);
        Assert.True(Format(data, 8, 1).wrapText);

        // cellsheap 7, 2 is C8. Its merge covers A8:D8, given from zero as row 7, columns 0 to 3.
        CellRef merged = data.cellsheap.GetValue(7, 2);
        Assert.True(merged.Merged);
        Assert.Equal(new[] { 7, 0, 7, 3 }, new[] { merged.MergeCell.MergedAreaRow1, merged.MergeCell.MergedAreaCol1,
            merged.MergeCell.MergedAreaRow2, merged.MergeCell.MergedAreaCol2 });

        Assert.Equal(2, data.CustomHyperlinks.Count);
        Assert.Equal("https://example.com/page", data.CustomHyperlinks[1].Address);
        Assert.Equal(8, data.CustomHyperlinks[2].Range.FirstRow);
        Assert.Equal(19.29, data.columnlist.GetColumn(0).Width, 2);
        Assert.Equal(24.0, data.rowlist.GetRow(0).Height);
        // Row 9 is hidden only in the flagged fixture.
        Assert.Equal(libreoffice, data.rowlist.GetRow(8).Hidden);

        // PrintArea carries a sheet prefix, so everything up to the '!' is cut before comparing.
        Assert.Equal("$A$1:$D$5", data.PageSetup.PrintArea.Substring(data.PageSetup.PrintArea.IndexOf('!') + 1));
        Assert.EndsWith("!1:1", data.PageSetup.PrintTitleRows);
        Assert.Equal(XlPageOrientation.xlLandscape, data.PageSetup.Orientation);
        Assert.Equal(0.5, data.PageSetup.LeftMargin);
        Assert.Equal("Report", data.PageSetup.CenterHeader);
        Assert.Equal("Page &P", data.PageSetup.RightFooter);
        Assert.Equal(1, data.HPageBreaks.Count);
        Assert.Equal(6, data.HPageBreaks[1].Location.Row);
        Assert.True(data.protect.IsProtected);
        Assert.Equal("Rate", book.Names[1].Name);
        Assert.Equal("=Data!$C$2", book.Names[1].GetFullRefersTo());
        // Frozen panes are checked only on the fixture without the flag, with a split of one row
        // and one column.
        if (!libreoffice)
        {
            Assert.True(data.FreezePanes);
            Assert.Equal(new[] { 1.0, 1.0 }, new[] { data.Pane.SplitRow, data.Pane.SplitColumn });
            Assert.Equal(1, data.Pane.RowTop);
        }
    }

    [Fact]
    public void ReadsAndRewritesTheOpenpyxlFile()
    {
        Workbook book = Open("data/made-by-openpyxl.xlsx");
        CheckFixture(book, false);
        // The second check runs on a copy that was saved and read back, so writing must keep
        // everything reading found.
        CheckFixture(SaveAndOpen(book), false);
    }

    [Fact]
    public void ReadsAndRewritesTheLibreOfficeFile()
    {
        Workbook book = Open("data/made-by-libreoffice-edited.xlsx");
        CheckFixture(book, true);
        Worksheet data = book.Worksheets[1];
        Assert.Equal("Data!A1", data.CustomHyperlinks[2].SubAddress);
        // C6 holds a rich string whose first run starts after the six characters of "Plain " in a
        // bold font.
        SSTItem rich = book.SST[data.cellsheap.GetValue(5, 2).StringIndex];
        Assert.Equal("Plain bold red", rich.Value);
        Assert.Equal(6, rich.fr[0].StartIndex);
        Assert.True(book._XFList.Fonts[rich.fr[0].FontIndex].Bold);

        book = SaveAndOpen(book);
        CheckFixture(book, true);
        data = book.Worksheets[1];
        rich = book.SST[data.cellsheap.GetValue(5, 2).StringIndex];
        Assert.Equal("Plain bold red", rich.Value);
        // After the round trip, the run's font is looked up in the saved font table and must still
        // be bold.
        Assert.True(book._XFList.Fonts[rich.fr[0].FontIndex].Bold);
    }

    [Fact]
    public void WorkbookBuiltInCodeSavesToAStreamThatCannotSeek()
    {
        Workbook book = new Workbook();
        Worksheet sheet = book.Worksheets.Add();
        sheet.Cells[1, 1].Value = "Title";
        sheet.Cells[1, 1, 1, 3].Merge(false);
        sheet.Cells[2, 1].Value = 1.5;
        sheet.Cells[2, 2].Value = "2.5";
        sheet.Cells[2, 3].Value = "=A2+B2";
        sheet.Cells[3, 1].Value = "'007";
        sheet.Cells[3, 2].Value = new DateTime(2024, 1, 2);
        sheet.Cells[3, 3].Value = false;
        sheet.Cells[4, 1, 4, 2].Value = "x";
        Assert.Throws<FormatException>(() => sheet.Cells[5, 1].Value = "=SUM(");

        ForwardOnly target = new ForwardOnly();
        // ForwardOnly reports CanSeek as false, so the save must write the package without seeking
        // back.
        Assert.Equal(1, XLSXWriter.SaveXLSXStream(book, target, "", XlFileFormat.xlOpenXMLWorkbook));
        Workbook again = new Workbook();
        XlFileFormat format;
        Assert.Equal(0, XLSXReader.OpenXLSXStream(again, new MemoryStream(target.ToArray()), "", out format));

        Worksheet s = again.Worksheets[1];
        Assert.Equal("Sheet1", s.Name);
        Assert.Equal("Title", Value(s, 1, 1));
        // Merging A1:C1 records the last column as 2, counting from 0.
        Assert.Equal(2, s.cellsheap.GetValue(0, 0).MergedAreaCol2);
        // The text "2.5" was stored as the number 2.5.
        Assert.Equal(2.5, Value(s, 2, 2));
        Assert.Equal("=A2+B2", Formula(s, 2, 3));
        // A leading apostrophe keeps "007" as text and is not part of the value.
        Assert.Equal("007", Value(s, 3, 1));
        // The date comes back as its serial day number.
        Assert.Equal(45293.0, Value(s, 3, 2));
        Assert.Equal(false, Value(s, 3, 3));
        Assert.Equal("x", Value(s, 4, 2));
        // Title, 007 and x make 3 unique strings; x fills two cells, so the total is 4.
        Assert.Equal(new[] { 3, 4 }, new[] { again.SST.UniqueCount, again.SST.TotalCount });   // "x" once
        // UsedRange reaches from the merged title in A1 to the last filled row and column.
        Assert.Equal("A1:C4", XLSXWriter.Range2ST_Ref(s.UsedRange));
    }

    /// <summary>
    /// What other writers put in: an unknown element after workbookPr, array formulas with and
    /// without a cached value, and a shared string with a phonetic reading.
    /// </summary>
    [Fact]
    public void ReadsWhatOtherWritersAdd()
    {
        Workbook book = new Workbook();
        book._1904 = 1;
        Worksheet sheet = book.Worksheets.Add();
        sheet.Cells[1, 1].Value = "Kanji";
        sheet.Cells[1, 2].Value = 7.0;
        sheet.Cells[1, 3].Value = 8.0;
        // The patches add a foreign element before bookViews, and replace the plain values 7 and 8
        // with array formulas, one with a cached 22 and one with an empty cached value. They also
        // put a phonetic reading after the string.
        Worksheet s = SavePatchAndOpen(book,
            ("xl/workbook.xml", "<bookViews>", "<fileRecoveryPr repairLoad=\"1\" /><bookViews>"),
            ("xl/worksheets/sheet1.xml", "<v>7</v>", "<f t=\"array\" ref=\"B1\">A2:A3*2</f><v>22</v>"),
            ("xl/worksheets/sheet1.xml", "<v>8</v>", "<f t=\"array\" ref=\"C1\">A2:A3*3</f><v></v>"),
            ("xl/sharedStrings.xml", "<t>Kanji</t>", "<t>Kanji</t><rPh sb=\"0\" eb=\"5\"><t>kana</t></rPh>")).Worksheets[1];
        // The 1904 date setting set on the book survives the save and the foreign element.
        Assert.Equal(1, s.Workbook._1904);
        Assert.Equal(22.0, Value(s, 1, 2));
        // An empty cached value leaves the cell without a value.
        Assert.Null(Value(s, 1, 3));
        // The phonetic reading is not added to the string's text.
        Assert.Equal("Kanji", Value(s, 1, 1));
    }

    [Fact]
    public void FileThatIsNotAPackageReturnsMinusOne()
    {
        string path = Path.GetTempFileName() + ".xlsx";
        File.WriteAllText(path, "just text");
        XlFileFormat format;
        // A file that is not a package gives -1 and reports the format as xlNormal.
        Assert.Equal(-1, XLSXReader.OpenXLSXFile(new Workbook(), path, "", out format));
        Assert.Equal(XlFileFormat.xlNormal, format);
    }

    [Fact]
    public void CellReferenceHelpers()
    {
        int row, col;
        // Mode 0 reads a full cell reference: dollar signs are ignored and the result counts from
        // 0, so $B$3 gives row 2, column 1.
        Assert.True(XLSXReader.ST_CellRef2RowCol(0, "$B$3", out row, out col));
        Assert.Equal(new[] { 2, 1 }, new[] { row, col });
        // Letters are read without regard to case, and AB is 26 + 1 = 27.
        Assert.True(XLSXReader.ST_CellRef2RowCol(0, "ab1", out row, out col));
        Assert.Equal(27, col);
        // Mode 2 takes a column alone and sets the row to the last one, 1048575. Mode 1 takes a
        // row alone and sets column 0.
        Assert.True(XLSXReader.ST_CellRef2RowCol(2, "C", out row, out col));
        Assert.Equal(new[] { 1048575, 2 }, new[] { row, col });
        Assert.True(XLSXReader.ST_CellRef2RowCol(1, "4", out row, out col));
        Assert.Equal(new[] { 3, 0 }, new[] { row, col });
        // Refused: empty text, a sign, a column past XFD, a row past 1048576, trailing characters,
        // and a bare row in mode 0.
        foreach (string bad in new[] { "", "A-1", "XFE1", "A1048577", "A1x", "5" })
            Assert.False(XLSXReader.ST_CellRef2RowCol(0, bad, out row, out col));

        Worksheet sheet = new Workbook().Worksheets.Add();
        Assert.Equal("B2:AB30", XLSXWriter.Range2ST_Ref(sheet.Cells[2, 2, 30, 28]));
        // Indexing a range is relative to its top-left cell, so [2, 2] of the range starting at B2
        // is C3.
        Assert.Equal("C3", XLSXWriter.Range2ST_Ref(sheet.Cells[2, 2, 3, 3][2, 2]));
        // A null range renders as empty text.
        Assert.Equal("", XLSXWriter.Range2ST_Ref(null));
    }

    /// <summary>
    /// A stream that can only be written forward.
    /// </summary>
    class ForwardOnly : MemoryStream
    {
        /// <summary>
        /// Only CanSeek is overridden, so the stream still takes writes and the test can read its
        /// bytes afterwards.
        /// </summary>
        public override bool CanSeek { get { return false; } }
    }
}
