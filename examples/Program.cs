using System;
using System.IO;
using NativeExcel.Core;

/// <summary>
/// Without an argument, builds a small workbook and saves it as example.xlsx. Given an .xlsx,
/// prints each sheet's name and used range and saves a copy beside it.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length > 0) return Copy(args[0]);

        Workbook book = new Workbook();
        Worksheet sheet = book.Worksheets.Add();
        sheet.Name = "Sales";

        // A merged title over four columns.
        sheet.Cells[1, 1].Value = "Fruit sales";
        sheet.Cells[1, 1, 1, 4].Merge(false);

        // A bold header: a bold font, a cell format using it, and the header cells in that format.
        FontValue bold = new FontValue();
        bold.Bold = true;
        FormatValue header = new FormatValue();
        header.fontIndex = book._XFList.Fonts.NewValue(bold);
        header.applyFont = true;
        int slot = book._XFList.Count;
        book._XFList.SetItem(slot, header);
        book._XFList.DecReferredCount(slot);    // the cells below count their own references
        string[] titles = { "Item", "Qty", "Price", "Total" };
        for (int col = 1; col <= 4; col++)
        {
            sheet.Cells[2, col].Value = titles[col - 1];
            sheet.SetXFIndex(1, col - 1, slot);
        }

        // Numbers, a formula on each row and a sum; the values are computed when saving.
        object[,] rows = { { "Apples", 3, 0.5 }, { "Pears", 4, 0.75 }, { "Plums", 10, 0.2 } };
        for (int i = 0; i < 3; i++)
        {
            int row = i + 3;
            sheet.Cells[row, 1].Value = rows[i, 0];
            sheet.Cells[row, 2].Value = rows[i, 1];
            sheet.Cells[row, 3].Value = rows[i, 2];
            sheet.Cells[row, 4].Value = "=B" + row + "*C" + row;
        }
        sheet.Cells[6, 1].Value = "Sum";
        sheet.Cells[6, 4].Value = "=SUM(D3:D5)";

        // A hyperlink.
        sheet.Cells[8, 1].Value = "More";
        sheet.CustomHyperlinks.Add(sheet.Cells[8, 1], "https://example.com/", "", "Opens the web page", "More");

        int result = XLSXWriter.SaveXLSXFile(book, "example.xlsx", "", XlFileFormat.xlOpenXMLWorkbook);
        Console.WriteLine(result == 1 ? "Saved example.xlsx" : "Saving failed");
        return result == 1 ? 0 : 1;
    }

    static int Copy(string fileName)
    {
        Workbook book = new Workbook();
        XlFileFormat format;
        if (XLSXReader.OpenXLSXFile(book, fileName, "", out format) != 0)
        {
            Console.WriteLine("Cannot open " + fileName);
            return 1;
        }
        for (int i = 1; i <= book.Worksheets.Count; i++)
        {
            Worksheet sheet = book.Worksheets[i];
            Console.WriteLine(sheet.Name + ": " + XLSXWriter.Range2ST_Ref(sheet.UsedRange));
        }
        string copy = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)),
            Path.GetFileNameWithoutExtension(fileName) + "-copy.xlsx");
        int result = XLSXWriter.SaveXLSXFile(book, copy, "", format);
        Console.WriteLine(result == 1 ? "Saved " + copy : "Saving failed");
        return result == 1 ? 0 : 1;
    }
}
