/*
 * Checks the values the formula engine computes. Saved sheets must carry cached results with the
 * matching cell type, and direct evaluation must return the listed values or error codes. Save
 * writes a workbook to bytes, and Part reads one entry back through the framework's zip reader, so
 * the save tests compare XML text.
 */
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using NativeExcel.Core;
using NativeExcel.Formula;
using Xunit;

public class FormulaValueTests
{
    static string Part(byte[] xlsx, string name)
    {
        // Whitespace between tags is removed, so the expected fragments match whatever the
        // indentation.
        using (ZipArchive zip = new ZipArchive(new MemoryStream(xlsx)))
            return Regex.Replace(new StreamReader(zip.GetEntry(name).Open()).ReadToEnd(), @">\s+<", "><");
    }

    static byte[] Save(Workbook book)
    {
        MemoryStream ms = new MemoryStream();
        // SaveXLSXStream returns 1 on success here.
        Assert.Equal(1, XLSXWriter.SaveXLSXStream(book, ms, "", XlFileFormat.xlOpenXMLWorkbook));
        return ms.ToArray();
    }

    [Fact]
    public void SavedFormulasCarryTheirValues()
    {
        Workbook book = new Workbook();
        Worksheet sheet = book.Worksheets.Add();
        sheet.Cells[1, 1].Value = 2;
        sheet.Cells[1, 2].Value = "=A1*3";
        sheet.Cells[1, 3].Value = "=A1>1";
        sheet.Cells[1, 4].Value = "=\"x\"&A1";
        sheet.Cells[1, 5].Value = "=1/0";
        byte[] xlsx = Save(book);
        string xml = Part(xlsx, "xl/worksheets/sheet1.xml");
        // Each kind of result gets its own cell type: a number needs none, a boolean is t="b" with
        // 1, text is t="str" and an error is t="e".
        Assert.Contains("<c r=\"B1\"><f>A1*3</f><v>6</v></c>", xml);
        Assert.Contains("<c r=\"C1\" t=\"b\"><f>A1&gt;1</f><v>1</v></c>", xml);
        Assert.Contains("<c r=\"D1\" t=\"str\"><f>\"x\"&amp;A1</f><v>x2</v></c>", xml);
        Assert.Contains("<c r=\"E1\" t=\"e\"><f>1/0</f><v>#DIV/0!</v></c>", xml);
        // When every formula has been computed, the workbook is not flagged for recalculation.
        Assert.DoesNotContain("fullCalcOnLoad", Part(xlsx, "xl/workbook.xml"));

        sheet.Cells[1, 6].Value = "=NOW()";
        xlsx = Save(book);
        // NOW() is not computed, so its cell has no cached value and the workbook is flagged to
        // recalculate on load.
        Assert.Contains("<c r=\"F1\"><f>NOW()</f></c>", Part(xlsx, "xl/worksheets/sheet1.xml"));
        Assert.Contains("fullCalcOnLoad=\"1\"", Part(xlsx, "xl/workbook.xml"));
    }

    [Fact]
    public void OpenpyxlFileIsSavedWithComputedValues()
    {
        Workbook book = new Workbook();
        XlFileFormat format;
        Assert.Equal(0, XLSXReader.OpenXLSXFile(book, "data/made-by-openpyxl.xlsx", "", out format));
        byte[] xlsx = Save(book);
        string data = Part(xlsx, "xl/worksheets/sheet1.xml");
        foreach (string v in new[] { "D2\"><f>B2*C2</f><v>1.5", "D3\"><f>B3*C3</f><v>3", "D4\"><f>B4*C4</f><v>2", "<f>SUM(D2:D4)</f><v>6.5" })
            Assert.Contains(v, data);
        // The hidden sheet's A1 holds 42 and Data!B2 holds 3, which gives the cached 45.
        Assert.Contains("<f>'Hidden Sheet'!A1+Data!B2</f><v>45</v>", Part(xlsx, "xl/worksheets/sheet2.xml"));
        Assert.DoesNotContain("fullCalcOnLoad", Part(xlsx, "xl/workbook.xml"));
    }

    static object Calc(string formula, out CalcRetCode code)
    {
        Workbook book = new Workbook();
        Worksheet sheet = book.Worksheets.Add();
        Worksheet other = book.Worksheets.Add();
        other.Name = "My Sheet";
        other.Cells[1, 1].Value = 10;
        sheet.Cells[1, 1].Value = 1;
        sheet.Cells[2, 1].Value = 2;
        sheet.Cells[3, 1].Value = "text";
        sheet.Cells[4, 1].Value = true;
        sheet.Cells[1, 2].Value = "=A1+A2";     // B1 = 3
        sheet.Cells[2, 2].Value = "=B1*2";      // B2 = 6
        sheet.Cells[1, 3].Value = "=C2";        // a circle
        sheet.Cells[2, 3].Value = "=C1";
        sheet.Cells[1, 4].Value = "=1/0";
        // The formula under test goes in J10, which cellsheap addresses from zero as 9, 9.
        sheet.Cells[10, 10].Value = "=" + formula;
        object value;
        code = sheet.cellsheap.GetValue(9, 9).GetCellValue(sheet, out value);
        return value;
    }

    [Theory]
    [InlineData("B2+1", 7.0)]                          // formula cells computed in turn
    [InlineData("'My Sheet'!A1*A2", 20.0)]
    [InlineData("\"2\"+TRUE", 3.0)]                    // numeric text and booleans as numbers
    [InlineData("-2^2+50%", 4.5)]
    [InlineData("A3&1.5&A4", "text1.5TRUE")]
    [InlineData("Z99&\"\"", "")]
    [InlineData("\"abc\"=\"ABC\"", true)]
    [InlineData("A3>A2", true)]                        // text after numbers
    [InlineData("A4>A3", true)]                        // booleans after text
    [InlineData("Z99<1", true)]                        // empty as 0
    [InlineData("SUM(A1:B4,10,\"5\")", 27.0)]          // only numbers in ranges count
    [InlineData("AVERAGE(A1:A4)", 1.5)]
    [InlineData("COUNT(A1:A4,\"x\",3)", 3.0)]
    [InlineData("MIN(A1:B2)+MAX(A1:B2)*10", 61.0)]
    [InlineData("MAX(Z1:Z9)", 0.0)]
    [InlineData("SUM(A:A)", 3.0)]
    [InlineData("IF(A1>1,\"big\",\"small\")", "small")]
    [InlineData("IF(A2>1,)", 0.0)]
    [InlineData("IF(A2<1,5)", false)]
    public void ComputesTheRules(string formula, object expected)
    {
        // Some worked cases. SUM over A1:B4 takes only 1, 2, 3 and 6, then adds 10 and the
        // directly given text "5", for 27 in all. MIN(A1:B2) is 1 and MAX is 6, so the result is 1
        // + 60 = 61. In -2^2 the negation comes before the power, so 4 plus 0.5. An empty IF
        // branch gives 0, and a missing one gives false.
        CalcRetCode code;
        object value = Calc(formula, out code);
        Assert.Equal(CalcRetCode.Ok, code);
        Assert.Equal(expected, value);
    }

    [Theory]
    [InlineData("A3+1", CalcRetCode.xlsErrorValue)]            // other text
    [InlineData("A1:A2", CalcRetCode.xlsErrorValue)]           // a range for one value
    [InlineData("A1/(A2-2)", CalcRetCode.xlsErrorDIV0)]
    [InlineData("AVERAGE(Z1:Z2)", CalcRetCode.xlsErrorDIV0)]
    [InlineData("D1&\"x\"", CalcRetCode.xlsErrorDIV0)]         // an error operand
    [InlineData("SUM(A1,D1:D2)", CalcRetCode.xlsErrorDIV0)]       // an error in a range
    [InlineData("#N/A+1", CalcRetCode.xlsErrorNA)]
    [InlineData("IF(A3,1,2)", CalcRetCode.xlsErrorValue)]
    [InlineData("Nowhere!A1", CalcRetCode.xlsErrorRef)]
    [InlineData("10^400", CalcRetCode.xlsErrorNum)]
    [InlineData("C1+1", CalcRetCode.NotCalculated)]            // a circular reference
    [InlineData("Rate*2", CalcRetCode.NotCalculated)]
    [InlineData("SUM({1,2})", CalcRetCode.NotCalculated)]
    [InlineData("ROUND(1.5,0)", CalcRetCode.NotCalculated)]
    public void ErrorsAndWhatIsNotComputed(string formula, CalcRetCode expected)
    {
        // Each of these cases yields no value, only a code. D1's error carries through both
        // operators and ranges. The circular pair C1 and C2, a name, an array constant and ROUND
        // are reported as not calculated.
        CalcRetCode code;
        Assert.Null(Calc(formula, out code));
        Assert.Equal(expected, code);
    }
}
