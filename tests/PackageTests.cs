/*
 * Tests the package layer. Parts written with XLSXFileWriter must be readable by the framework's
 * zip reader and must read back without regard to case. Stored and deflated entries must both be
 * read, and relationships must reuse ids for equal items.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using NativeExcel.Core;
using Xunit;

public class PackageTests
{
    [Fact]
    public void WrittenPartsReadBack()
    {
        MemoryStream ms = new MemoryStream();
        XLSXFileWriter writer = new XLSXFileWriter();
        writer.CreateArchive(ms);
        writer.CreateFolder("xl");
        writer.AddDefaultContentType("xml", "application/xml");
        writer.AddOverrideContentType("/xl/a.xml", "text/a");
        foreach (string name in new[] { "/xl/a.xml", "/xl/b.xml" })
        {
            XmlTextWriter x = writer.CreateXMLFile(name);
            x.WriteStartElement("root");
            // The repeated characters give the deflater something to shrink, and the appended name
            // makes the two parts differ.
            x.WriteString(new string('x', 5000) + name);
            x.WriteEndElement();
            // Closing the XML writer is what writes the part into the archive.
            x.Close();
        }
        writer.Close();

        byte[] zip = ms.ToArray();
        // Another reader sees the folder, the parts and the content types.
        using (var other = new System.IO.Compression.ZipArchive(new MemoryStream(zip)))
        {
            // The content types part comes last, after the folder and the parts in the order they
            // were created.
            Assert.Equal(new[] { "xl/", "xl/a.xml", "xl/b.xml", "[Content_Types].xml" },
                Array.ConvertAll(other.Entries.ToArray(), e => e.FullName));
            string types = new StreamReader(other.GetEntry("[Content_Types].xml").Open()).ReadToEnd();
            Assert.Contains("<Override PartName=\"/xl/a.xml\" ContentType=\"text/a\" />", types);
        }

        XLSXFileReader reader = new XLSXFileReader();
        reader.OpenArchive(new MemoryStream(zip));
        // Upper case in the name still finds xl/b.xml.
        XmlTextReader xr = reader.OpenXMLFile("/XL/B.xml");
        xr.MoveToContent();
        Assert.Equal(new string('x', 5000) + "/xl/b.xml", xr.ReadElementContentAsString());
        // A missing XML part throws, whereas OpenFile returns null for a missing entry.
        Assert.Throws<Exception>(() => reader.OpenXMLFile("/xl/missing.xml"));
    }

    [Fact]
    public void ReadsStoredAndDeflatedEntries()
    {
        XLSXFileReader reader = new XLSXFileReader();
        reader.OpenArchive("data/parts.zip");
        Assert.Equal("stored entry\n", new StreamReader(reader.OpenFile("docs/stored.txt")).ReadToEnd());
        MemoryStream words = new MemoryStream();
        // A leading '/' is accepted, just as the name without one above.
        reader.OpenFile("/docs/words.txt").CopyTo(words);
        Assert.Equal("bc862733bc032478985d5d5910945f6683db3bcc0b7dfbced17bd1e60401fda3",
            Convert.ToHexString(SHA256.HashData(words.ToArray())).ToLowerInvariant());
        Assert.Null(reader.OpenFile("docs/none.txt"));
    }

    [Fact]
    public void RelationsReuseEqualItemsAndWriteTargetModeWhenSet()
    {
        XLSXRelations rels = new XLSXRelations();
        Assert.Equal("rId1", rels.AddItem("t", "sheet1.xml", ""));
        Assert.Equal("rId2", rels.AddItem("t", "http://a", "External"));
        // The same type, target and mode return the existing id, so the count stays at 2.
        Assert.Equal("rId1", rels.AddItem("t", "sheet1.xml", ""));
        Assert.Equal(2, rels.Count);

        StringWriter sw = new StringWriter();
        rels.Store(new XmlTextWriter(sw));
        string xml = sw.ToString();
        Assert.Contains("<Relationship Id=\"rId1\" Type=\"t\" Target=\"sheet1.xml\" />", xml);
        // TargetMode is written only for the relation that set it.
        Assert.Contains("<Relationship Id=\"rId2\" Type=\"t\" Target=\"http://a\" TargetMode=\"External\" />", xml);
    }
}
