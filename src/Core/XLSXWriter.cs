/*
 * Writes a Workbook as a SpreadsheetML package: workbook, worksheet, styles and shared-string
 * parts, plus the relationship and content-type entries that link them. The static Save methods
 * create an XLSXWriter, which opens the archive through XLSXFileWriter and runs Store. Store
 * writes styles, shared strings, worksheets, the workbook and the relationship parts in that
 * order, because later parts use state that earlier ones leave in fields. All XML goes through one
 * shared XmlTextWriter, opened and closed once per part. Helpers return 1 on success, and a
 * failing result stops the steps after it.
 */
namespace NativeExcel.Core
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections;
    using System.Drawing;
    using NativeExcel.Formula;
    using NativeExcel.Collections;

    /// <summary>
    /// An instance serves a single save of one workbook. Its fields carry state between the passes
    /// of that save, and Close drops the file writer, so the instance cannot be used again.
    /// </summary>
    public class XLSXWriter
    {
        #region Constants
        /// <summary>
        /// Namespace and relationship-type URIs. The main namespace is the default xmlns of the
        /// workbook, worksheet, styles and shared-string parts, and the relationship types tag the
        /// entries placed in the .rels parts.
        /// </summary>
        private const string XMLNS_MAIN        = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string XMLNS_RS          = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string XMLNS_RS_WS       = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
        private const string XMLNS_RS_OD	   = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string XMLNS_RS_ST       = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
        private const string XMLNS_RS_SST      = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";
        private const string XMLNS_RS_HL    = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        /// <summary>
        /// Content types for the package: the relationships type is a default for the .rels
        /// extension, and the others are overrides for the single part each one names.
        /// </summary>
        private const string CT_PKG_RS         = "application/vnd.openxmlformats-package.relationships+xml";
        private const string CT_OD_MAIN = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
        private	const string CT_OD_WS   = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
        private	const string CT_OD_ST   = "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml";
        private	const string CT_OD_SST  = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
        #endregion

        #region Fields
        /// <summary>
        /// Builds the zip archive and its content-type list; the static entry points always release
        /// it through Close in a finally block.
        /// </summary>
        private XLSXFileWriter FFileWriter;
        private Workbook FBook;
        /// <summary>
        /// Sheet currently being written; StoreWorksheet sets it before any Store_WS_ helper reads
        /// it.
        /// </summary>
        private Worksheet FSheet;
        /// <summary>
        /// The one XML writer open at a time. CreateXMLWriter refuses to open a second, so every
        /// part must be closed before the next one starts.
        /// </summary>
        private XmlTextWriter FXMLWriter;
        /// <summary>
        /// Relationships of workbook.xml. Styles and shared strings add theirs during their own
        /// passes, and each sheet adds one in Store_WB_sheets. Store_WB_rels writes them all out
        /// last.
        /// </summary>
        private XLSXRelations FWBRelations;
        /// <summary>
        /// Relationships of the sheet being written, cleared at the start of each sheet. Only
        /// hyperlink targets are added, and the sheet's .rels part is written only when some exist.
        /// </summary>
        private XLSXRelations FWSRelations;
        /// <summary>
        /// Maps a position in the format list's referred list to that record's index within
        /// cellStyleXfs or cellXfs, whichever group it belongs to. Store_ST_cellStyleXfs builds it,
        /// and every style attribute written afterwards reads it.
        /// </summary>
        private int[] FXFTranslation;
        /// <summary>
        /// Pane name chosen by Store_WS_pane for the current sheet; Store_WS_selection reads and
        /// clears it so the selection names the same pane.
        /// </summary>
        private string FActivePane;
        /// <summary>
        /// Set while writing cells when a formula has no usable cached value. StoreWorkbook runs
        /// after the sheets, so calcPr can then ask for a full calculation on load.
        /// </summary>
        private bool FNeedRecalc;
        /// <summary>
        /// Anchor cells of merged areas found while writing sheetData, one per area;
        /// Store_WS_mergeCells consumes them for the same sheet.
        /// </summary>
        private ArrayList FMergedCells;
        #endregion

        #region Public interface
        /// <summary>
        /// Turns a range into an A1 reference such as "B2:D4", or a single cell such as "C3". The
        /// first and last row and column go straight to EncodeCellRange, so they are read as
        /// 0-based. A null range, or one outside the sheet bounds, yields an empty string.
        /// </summary>
        public static string Range2ST_Ref(CellRange Range)
        {
            if (Range != null)
            {
                return EncodeCellRange(Range.FirstRow, Range.FirstCol, Range.LastRow, Range.LastCol);
            }
            else
                return "";

        }
        #endregion

        #region Output file functions
        /// <summary>
        /// A workbook with no sheets first gets one added, so the package always holds at least one
        /// sheet. Returns Store's result, and the writer is closed even when saving throws.
        /// </summary>
        public static int SaveXLSXFile(Workbook ABook, string FileName, string Password, XlFileFormat FileFormat)
        {
            int result = -1;
            XLSXWriter Writer = new XLSXWriter(ABook, Password);
            try
            {
                if (ABook.Worksheets.Count == 0)
                    ABook.Worksheets.Add();
                result = Writer.Save(FileName);
            }
            finally
            {
                Writer.Close();
                Writer = null;
            }
            return result;
        }
        public static int SaveXLSXStream(Workbook ABook, Stream AStream, string Password, XlFileFormat FileFormat)
        {
            int result = -1;
            // The zip output needs a seekable stream. An unseekable target gets a MemoryStream to
            // build the package in, and the bytes are copied over only when the save returned 1.
            if (AStream.CanSeek)
            {
                result = SaveToStream(ABook, AStream, Password, FileFormat);
            }
            else
            {
                MemoryStream ms = new MemoryStream(10000);
                try
                {
                    result = SaveToStream(ABook, ms, Password, FileFormat);
                    if (result == 1)
                    {
                        // GetBuffer can return more bytes than were written, so only ms.Length
                        // bytes are copied.
                        AStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        AStream.Flush();
                    }
                }
                finally
                {
                    ms.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Same sequence as SaveXLSXFile, but the archive is built on the given stream through
        /// Save(Stream).
        /// </summary>
        private static int SaveToStream(Workbook book, Stream outputstream, string password, XlFileFormat fileformat)
        {
            int result = -1;
            XLSXWriter xlw = new XLSXWriter(book, password);
            try
            {
                if (book.Worksheets.Count == 0)
                    book.Worksheets.Add();
                result = xlw.Save(outputstream);
            }
            finally
            {
                xlw.Close();
                xlw = null;
            }
            return result;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// The password is not kept. The file writer and merged-cell list are created here; the
        /// relation lists, translation table and XML writer are created during Store.
        /// </summary>
        public XLSXWriter(Workbook ABook, string Password)
        {
            FFileWriter = new XLSXFileWriter();
            FMergedCells = new ArrayList();
            FBook = ABook;
        }

        /// <summary>
        /// Releases the open XML writer and the archive and drops per-save state. The fields are
        /// set to null, so a second call does nothing more.
        /// </summary>
        public void Close()
        {
            if (FXMLWriter != null)
            {
                FXMLWriter.Close();
                FXMLWriter = null;
            }
            if (FFileWriter != null)
            {
                FFileWriter.Close();
                FFileWriter = null;
            }
            FWBRelations = null;
            FWSRelations = null;
            FMergedCells = null;
        }

        /// <summary>
        /// Creates the archive at the path and writes every part into it.
        /// </summary>
        internal int Save(string FileName)
        {
            FFileWriter.CreateArchive(FileName);
            return Store();
        }
        internal int Save(System.IO.Stream AStream)
        {
            int result = -1;
            // As in SaveXLSXStream, an unseekable stream gets an in-memory archive whose bytes are
            // copied out only on success.
            if (AStream.CanSeek)
            {
                FFileWriter.CreateArchive(AStream);
                result = Store();
            }
            else
            {
                MemoryStream ms = new MemoryStream(10000);
                try
                {
                    FFileWriter.CreateArchive(ms);
                    result = Store();
                    if (result == 1)
                    {
                        AStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
                        AStream.Flush();
                    }
                }
                finally
                {
                    ms.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Makes sure a worksheet exists before sheets and workbook views are written; always
        /// returns 1.
        /// </summary>
        private int PrepareStore()
        {
            int count = FBook.Worksheets.Count;
            if (count == 0)
            {
                FBook.Worksheets.Add();
                count = 1;
            }
            return 1;
        }

        /// <summary>
        /// Runs the part writers in an order they depend on. Styles build FXFTranslation, which
        /// cell, row and column styles need. Store_SST numbers the strings that cells point at.
        /// Worksheets set FNeedRecalc before the workbook writes calcPr. The workbook's sheet list
        /// registers the relationships that Store_WB_rels writes. A negative result skips the
        /// remaining steps, and an exception propagates after the formula settings are restored.
        /// </summary>
        private int Store()
        {
            if (FBook == null)
                throw new Exception("Workbook is not asssigned");

            // Reset on every save, so a flag left by an earlier run cannot reach calcPr.
            FNeedRecalc = false;

            // Fresh relation lists for each save, so relationship ids start anew.
            FWBRelations = new XLSXRelations();
            FWSRelations = new XLSXRelations();

            // Formula text is produced with the engine switched to its 2007 settings.
            // RestoreSettings then switches it back, also when a step throws.
            FBook.FormulaEngine.Set2007Settings();
            int result;
            try
            {
                result = FillContentTypes();
                if (result >= 0)
                    result = PrepareStore();

                if (result >= 0)
                    result = StoreStyles();

                if (result >= 0)
                    result = Store_SST();

                if (result >= 0)
                    result = StoreWorksheets();

                if (result >= 0)
                    result = StoreWorkbook();

                if (result >= 0)
                    result = Store_WB_rels();

                if (result >= 0)
                    result = StoreRootRels();
            }
            finally
            {
                FBook.FormulaEngine.RestoreSettings();
            }

            return result;
        }

        /// <summary>
        /// Registers default content types by extension. Parts that need a specific type get an
        /// override as they are created.
        /// </summary>
        private int FillContentTypes()
        {
            FFileWriter.AddDefaultContentType("rels", CT_PKG_RS);
            FFileWriter.AddDefaultContentType("xml", "application/xml");
            FFileWriter.AddDefaultContentType("bin", "application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings");
            return 1;
        }

        /// <summary>
        /// Opens a new part in the archive for writing. Returns 1 on success, or -1 if the file
        /// writer gave back no writer. Calling it while another part is open throws.
        /// </summary>
        private int CreateXMLWriter(string filename)
        {
            int result = 1;
            if (FXMLWriter != null)
            {
                throw new Exception("Cannot open other xml Writer");
            }
            FXMLWriter = FFileWriter.CreateXMLFile(filename);
            if (FXMLWriter == null)
            {
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// Closing ends the current part and clears the field, so the next CreateXMLWriter can open
        /// another.
        /// </summary>
        private void CloseXMLWriter()
        {
            if (FXMLWriter != null)
            {
                FXMLWriter.Close();
                FXMLWriter = null;
            }
        }
        private void SetAttrInt32(string attrname, int Value)
        {
            FXMLWriter.WriteAttributeString(attrname, Value.ToString());
        }
        private void SetAttrString(string attrname, string Value)
        {
            FXMLWriter.WriteAttributeString(attrname, Value);
        }
        /// <summary>
        /// Booleans are written as "1" or "0".
        /// </summary>
        private void SetAttrBoolean(string attrname, bool Value)
        {
            if (Value)
                FXMLWriter.WriteAttributeString(attrname, "1");
            else
                FXMLWriter.WriteAttributeString(attrname, "0");
        }
        /// <summary>
        /// XmlConvert formats with the invariant culture, so 12.5 is written as "12.5" whatever the
        /// machine's decimal separator is.
        /// </summary>
        private void SetAttrDouble(string attrname, double Value)
        {
            FXMLWriter.WriteAttributeString(attrname, XmlConvert.ToString(Value));
        }

        private void WriteDouble(double Value)
        {
            FXMLWriter.WriteString(XmlConvert.ToString(Value));
        }
        private void WriteBoolean(bool Value)
        {
            if (Value)
                FXMLWriter.WriteString("1");
            else
                FXMLWriter.WriteString("0");
        }
        private void WriteInt32(int Value)
        {
            FXMLWriter.WriteString(Value.ToString());
        }
        /// <summary>
        /// Writes the display text of a formula error code; for example, the division-by-zero code
        /// becomes "#DIV/0!". A code not listed writes nothing, leaving the enclosing element
        /// empty.
        /// </summary>
        private void WriteError(int Value)
        {
            switch ((CalcRetCode)Value)
            {
                case CalcRetCode.xlsErrorDIV0:
                    this.WriteString("#DIV/0!");
                    break;
                case CalcRetCode.xlsErrorNA:
                    this.WriteString("#N/A");
                    break;
                case CalcRetCode.xlsErrorName:
                    this.WriteString("#NAME?");
                    break;
                case CalcRetCode.xlsErrorNull:
                    this.WriteString("#NULL!");
                    break;
                case CalcRetCode.xlsErrorNum:
                    this.WriteString("#NUM!");
                    break;
                case CalcRetCode.xlsErrorRef:
                    this.WriteString("#REF!");
                    break;
                case CalcRetCode.xlsErrorValue:
                    this.WriteString("#VALUE!");
                    break;
            }
        }


        /// <summary>
        /// Adds xml:space="preserve" when the first or last character is a space, CR, LF or tab, so
        /// readers keep that whitespace. "  a" and "a\t" get the attribute and "a b" does not; an
        /// empty string gets neither text nor attribute. Value must not be null, since its Length
        /// is read.
        /// </summary>
        private void WriteTextElement(string tagname, string Value)
        {
            FXMLWriter.WriteStartElement(tagname);
            bool space_preserve;
            int len = Value.Length;
            if (len > 0)
            {
                space_preserve = false;
                if ((Value[0] == ' ') || (Value[0] == '\r') || (Value[0] == '\n') || (Value[0] == '\t'))
                {
                    space_preserve = true;
                }
                if (!space_preserve)
                {
                    // A one-character value was already checked as the first character.
                    if (len > 1)
                    {
                        if ((Value[len - 1] == ' ') || (Value[len - 1] == '\r') || (Value[len - 1] == '\n') || (Value[len - 1] == '\t'))
                        {
                            space_preserve = true;
                        }
                    }
                }
                if (space_preserve)
                {
                    SetAttrString("xml:space", "preserve");
                }
            }
            FXMLWriter.WriteString(Value);
            FXMLWriter.WriteEndElement();
        }


        private void WriteString(string Value)
        {
            FXMLWriter.WriteString(Value);
        }

        /// <summary>
        /// Writes xl/workbook.xml. SpreadsheetML fixes the order of the workbook's children, so the
        /// step order matches it. The override content type is registered before the part is
        /// created.
        /// </summary>
        private int StoreWorkbook()
        {
            int result;

            try
            {
                string filename = "/xl/workbook.xml";
                FFileWriter.AddOverrideContentType(filename, CT_OD_MAIN);
                result = CreateXMLWriter(filename);
                // Failing to open the part throws instead of returning, and the finally block
                // still closes any open writer.
                if (result != 1)
                    throw new Exception("Can't to create " + filename);

                if (result == 1)
                    result = StoreWorkbookHeader();

                if (result == 1)
                    result = Store_WB_fileVersion();

                if (result == 1)
                    result = Store_WB_fileSharing();

                if (result == 1)
                    result = Store_WB_workbookPr();

                if (result == 1)
                    result = Store_WB_workbookProtection();

                if (result == 1)
                    result = Store_WB_bookViews();

                if (result == 1)
                    result = Store_WB_sheets();

                if (result == 1)
                    result = Store_WB_externalReferences();

                if (result == 1)
                    result = Store_WB_definedNames();

                if (result == 1)
                    result = Store_WB_calcPr();

                if (result == 1)
                    result = StoreWorkbookFooter();
            }
            finally
            {
                CloseXMLWriter();
            }
            return result;
        }

        /// <summary>
        /// Opens the root element with the main namespace as default and the r prefix bound to the
        /// relationships namespace, which the sheets' r:id attributes use.
        /// </summary>
        private int StoreWorkbookHeader()
        {
            FXMLWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"");

            FXMLWriter.WriteStartElement("workbook");
            FXMLWriter.WriteAttributeString("xmlns", XMLNS_MAIN);
            FXMLWriter.WriteAttributeString("xmlns:r", XMLNS_RS);
            return 1;
        }

        /// <summary>
        /// Closes the root element opened by StoreWorkbookHeader.
        /// </summary>
        private int StoreWorkbookFooter()
        {
            FXMLWriter.WriteEndElement();
            return 1;
        }

        /// <summary>
        /// Fixed application version attributes, written the same for every workbook.
        /// </summary>
        private int Store_WB_fileVersion()
        {
            FXMLWriter.WriteStartElement("fileVersion");
            SetAttrString("appName", "xl");
            SetAttrString("lastEdited", "4");
            SetAttrString("lowestEdited", "4");
            SetAttrString("rupBuild", "4505");
            FXMLWriter.WriteEndElement();
            return 1;
        }

        private int Store_WB_workbookPr()
        {
            FXMLWriter.WriteStartElement("workbookPr");
            // codeName is written only when the workbook has a VBA object name, and date1904 only
            // when the 1904 date system is on.
            if (FBook.VBAObjectName != String.Empty)
                SetAttrString("codeName", FBook.VBAObjectName);
            if (FBook._1904>0)
                SetAttrBoolean("date1904", true);
            SetAttrString("defaultThemeVersion", "124226");
            FXMLWriter.WriteEndElement();
            return 1;
        }

        private int Store_WB_bookViews()
        {
            FXMLWriter.WriteStartElement("bookViews");
            int result = Store_WB_workbookView();
            FXMLWriter.WriteEndElement();
            return result;
        }

        /// <summary>
        /// The active sheet's Index is 1-based while activeTab is 0-based, so activeTab is written
        /// only when the first sheet is not active. For example, Index 3 gives activeTab 2.
        /// </summary>
        private int Store_WB_workbookView()
        {
            FXMLWriter.WriteStartElement("workbookView");
            if (FBook.ActiveSheet.Index > 1)
                SetAttrInt32("activeTab", FBook.ActiveSheet.Index - 1);
            if (FBook.Worksheets._firstsheet>0)
                SetAttrInt32("firstSheet", FBook.Worksheets._firstsheet);
            // Fixed window position and size, the same for every save.
            SetAttrString("xWindow", "120");
            SetAttrString("yWindow", "120");
            SetAttrString("windowWidth", "17040");
            SetAttrString("windowHeight", "10560");
            FXMLWriter.WriteEndElement();
            return 1;
        }

        /// <summary>
        /// Lists sheets in collection order using 1-based indexes. The loop stops at the first
        /// sheet that does not return 1.
        /// </summary>
        private int Store_WB_sheets()
        {
            int result = 1;
            FXMLWriter.WriteStartElement("sheets");
            int count = FBook.Worksheets.Count;
            if (count > 0)
            {
                for (int i = 1; i <= count; i++)
                {
                    result = Store_WB_sheet(i);
                    if (result != 1)
                        break;
                }
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

        private int Store_WB_sheet(int index)
        {
            Worksheet sheet = FBook.Worksheets[index];
            FXMLWriter.WriteStartElement("sheet");
            SetAttrString("name", sheet.Name);
            SetAttrInt32("sheetId", sheet.SheetID);
            XlSheetVisibility Vis = sheet.Visible;
            if (Vis == XlSheetVisibility.xlSheetHidden)
            {
                SetAttrString("state", "hidden");
            }
            else if (Vis == XlSheetVisibility.xlSheetVeryHidden)
            {
                SetAttrString("state", "veryHidden");
            }
            // The relationship target uses the same 1-based index as StoreWorksheet's part name,
            // so sheet 2 points at worksheets/sheet2.xml. The returned id links this sheet element
            // to that part.
            string rid = FWBRelations.AddItem(XMLNS_RS_WS, "worksheets/sheet" + index.ToString() + ".xml", "");
            SetAttrString("r:id", rid);
            FXMLWriter.WriteEndElement();
            return 1;

        }
        /// <summary>
        /// Runs after StoreWorkbook, so it includes the sheet relationships added there as well as
        /// the styles and shared-string entries added earlier.
        /// </summary>
        private int Store_WB_rels()
        {
            int result;
            try
            {
                result = CreateXMLWriter("/xl/_rels/workbook.xml.rels");
                if (result != 1)
                    throw new System.Exception("Can't to create /xl/_rels/workbook.xml.rels");
                FWBRelations.Store(FXMLWriter);
            }
            finally
            {
                CloseXMLWriter();
            }
            return result;
        }

        /// <summary>
        /// Writes the current sheet's .rels part only if the sheet registered relationships; a
        /// sheet without hyperlinks gets none.
        /// </summary>
        private int Store_WS_rels(string filename)
        {
            int result = 1;
            if (FWSRelations.Count > 0)
            {
                try
                {
                    result = CreateXMLWriter(filename);
                    if (result != 1)
                        throw new System.Exception("Can't to create " + filename);
                    FWSRelations.Store(FXMLWriter);
                }
                finally
                {
                    CloseXMLWriter();
                }
            }
            return result;
        }

        /// <summary>
        /// fullCalcOnLoad is written only when some formula lacked a cached value, and refMode only
        /// for a reference style other than A1.
        /// </summary>
        private int Store_WB_calcPr()
        {
            int result = 1;
            FXMLWriter.WriteStartElement("calcPr");
            SetAttrString("calcId", "124519");
            if (FNeedRecalc)
                SetAttrBoolean("fullCalcOnLoad", FNeedRecalc);
            if (FBook.ReferenceStyle != XlReferenceStyle.xlA1)
                SetAttrString("refMode", "R1C1");

            FXMLWriter.WriteEndElement();
            return result;
        }

        private int Store_WB_externalReferences()
        {
            return 1;
        }

        private int Store_WB_fileSharing()
        {
            return 1;
        }

        /// <summary>
        /// Workbook-level names are written first, with no localSheetId. After them come each
        /// sheet's print area, print titles and own names, with localSheetId set to the sheet's
        /// 0-based position.
        /// &lt;definedNames&gt; is opened on the first name, so it is never written empty.
        /// </summary>
        private int Store_WB_definedNames()
        {
            int result = 1;
            DefinedNames nms = FBook.Names;
            bool nameexist = false;
            // When the workbook has no Names collection, print areas and print titles are not
            // written either, because the sheet loop sits inside this test.
            if (nms != null)
            {
                int count = nms.Count;
                if (count > 0)
                {
                    for (int i = 1; i <= count; i++)
                    {
                        DefinedName nm = nms[i];
                        // Workbook-level names pass sheet index 0, which Store_WB_definedName
                        // treats as "no localSheetId".
                        if (nm != null)
                            Store_WB_definedName(nm, 0, ref nameexist);
                    }
                }
                int wcount = FBook.Worksheets.Count;
                for (int wi = 1; wi <= wcount; wi++)
                {
                    Store_WB_PrintArea(wi, ref nameexist);
                    Store_WB_PrintTitle(wi, ref nameexist);
                    // Sheet-scoped names are looked up by the sheet's SheetID, while their
                    // localSheetId uses the position wi - 1.
                    DefinedNames wnms = nms.GetChild(FBook.Worksheets[wi].SheetID);
                    if (wnms != null)
                    {
                        count = wnms.Count;
                        if (count > 0)
                        {
                            for (int i = 1; i <= count; i++)
                            {
                                DefinedName nm = wnms[i];
                                if (nm != null)
                                    Store_WB_definedName(nm, wi, ref nameexist);
                            }
                        }
                    }
                }
            }
            // Closes <definedNames> only if one of the writers opened it.
            if (nameexist)
            {
                FXMLWriter.WriteEndElement();
            }
            return result;
        }
        /// <summary>
        /// Writes one name. nameexist is shared by reference with the print-area and print-title
        /// writers, so whichever writes first opens &lt;definedNames&gt;. Built-in names get the
        /// _xlnm. prefix; for example, Print_Area becomes _xlnm.Print_Area.
        /// </summary>
        private int Store_WB_definedName(DefinedName nm, int sheetindex, ref bool nameexist)
        {
            int result = 1;
            if (!nameexist)
            {
                nameexist = true;
                FXMLWriter.WriteStartElement("definedNames");
            }
            FXMLWriter.WriteStartElement("definedName");
            // hidden is written only for names that are not visible, and then as true.
            if (!nm.Visible)
                SetAttrBoolean("hidden", !nm.Visible);
            if (sheetindex > 0)
            {
                SetAttrInt32("localSheetId", sheetindex - 1);
            }
            string nm_name = nm.Name;
            if (nm.isBuiltinName)
            {
                nm_name = "_xlnm." + nm_name;
            }
            SetAttrString("name", nm_name);
            // The refers-to text carries a leading character the element does not take, so the
            // first character is dropped. An empty text is written empty.
            string refToRef = nm.GetFullRefersTo();
            if (refToRef.Length > 0)
            {
                refToRef = refToRef.Substring(1);
            }
            WriteString(refToRef);
            FXMLWriter.WriteEndElement();
            return result;
        }
        /// <summary>
        /// A print area without a sheet qualifier gets the quoted sheet name as a prefix: "A1:C10"
        /// on sheet Data becomes "'Data'!A1:C10". Any text containing "!" is kept as it is.
        /// </summary>
        private int Store_WB_PrintArea(int sheetindex, ref bool nameexist)
        {
            int result = 1;
            if (FBook.Worksheets[sheetindex].PageSetup.PrintArea != "")
            {
                string Parea = FBook.Worksheets[sheetindex].PageSetup.PrintArea;
                if (Parea.IndexOf("!") < 0)
                {
                    Parea = "'" + FBook.Worksheets[sheetindex].Name + "'!" + Parea;
                }
                if (!nameexist)
                {
                    nameexist = true;
                    FXMLWriter.WriteStartElement("definedNames");
                }
                FXMLWriter.WriteStartElement("definedName");
                SetAttrString("name", "_xlnm.Print_Area");
                SetAttrInt32("localSheetId", sheetindex - 1);
                WriteString(Parea);
                FXMLWriter.WriteEndElement();
            }
            return result;
        }
        /// <summary>
        /// Rows and columns are qualified separately the same way, then joined with a comma. Rows
        /// "$1:$2" and columns "$A:$B" on sheet S give "'S'!$1:$2,'S'!$A:$B". When either is empty,
        /// only the other is written.
        /// </summary>
        private int Store_WB_PrintTitle(int sheetindex, ref bool nameexist)
        {
            int result = 1;
            if ((FBook.Worksheets[sheetindex].PageSetup.PrintTitleRows != "") || (FBook.Worksheets[sheetindex].PageSetup.PrintTitleColumns != ""))
            {
                string TitleRows = FBook.Worksheets[sheetindex].PageSetup.PrintTitleRows;
                if (TitleRows != String.Empty)
                {
                    if (TitleRows.IndexOf("!") < 0)
                    {
                        TitleRows = "'" + FBook.Worksheets[sheetindex].Name + "'!" + TitleRows;
                    }
                }
                string TitleColumns = FBook.Worksheets[sheetindex].PageSetup.PrintTitleColumns;
                if (TitleColumns != String.Empty)
                {
                    if (TitleColumns.IndexOf("!") < 0)
                    {
                        TitleColumns = "'" + FBook.Worksheets[sheetindex].Name + "'!" + TitleColumns;
                    }
                }
                string TitleRef = TitleRows;
                if (TitleColumns != String.Empty)
                {
                    if (TitleRef != String.Empty)
                        TitleRef = TitleRef + "," + TitleColumns;
                    else
                        TitleRef = TitleColumns;
                }
                if (!nameexist)
                {
                    nameexist = true;
                    FXMLWriter.WriteStartElement("definedNames");
                }
                FXMLWriter.WriteStartElement("definedName");
                SetAttrString("name", "_xlnm.Print_Titles");
                SetAttrInt32("localSheetId", sheetindex - 1);
                WriteString(TitleRef);
                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// Writes sheets in order and stops at the first negative result.
        /// </summary>
        private int StoreWorksheets()
        {
            int result = 1;
            int count = FBook.Worksheets.Count;
            if (count > 0)
            {
                for (int i = 1; i <= count; i++)
                {
                    result = StoreWorksheet(i);
                    if (result < 0)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one worksheet part, then its relationships. The element order follows the
        /// worksheet schema. sheetData must come before mergeCells because merged areas are
        /// collected while cells are written, and pane and selection share FActivePane.
        /// </summary>
        private int StoreWorksheet(int index)
        {
            // Relationships, the current sheet and the active pane are per-sheet state, so they
            // are reset here.
            FWSRelations.Clear();
            FSheet = FBook.Worksheets[index];
            FActivePane = "";
            int result;
            string xmlname = "sheet" + index.ToString() + ".xml";
            string filename = "/xl/worksheets/" + xmlname;
            try
            {
                FFileWriter.AddOverrideContentType(filename, CT_OD_WS);
                result = CreateXMLWriter(filename);
                if (result != 1)
                    throw new System.Exception("Can't to create " + filename);

                if (result == 1)
                    result = StoreWorksheetHeader();

                if (result == 1) 
                    result = Store_WS_sheetPr();

                if (result == 1)
                    result = Store_WS_dimension();

                if (result == 1)
                    result = Store_WS_sheetViews();

                if (result == 1)
                    result = Store_WS_sheetFormatPr();

                if (result == 1)
                    result = Store_WS_cols();

                if (result == 1)
                    result = Store_WS_sheetData();

                if (result == 1)
                    result = Store_WS_sheetProtection();

                if (result == 1)
                    result = Store_WS_mergeCells();

                if (result == 1)
                    result = Store_WS_hyperlinks();

                if (result == 1)
                    result = Store_WS_printOptions();

                if (result == 1)
                    result = Store_WS_pageMargins();

                if (result == 1)
                    result = Store_WS_pageSetup();

                if (result == 1)
                    result = Store_WS_headerFooter();

                if (result == 1)
                    result = Store_WS_rowBreaks();

                if (result == 1)
                    result = Store_WS_colBreaks();

                if (result == 1)
                    result = Store_WS_drawing();

                if (result == 1)
                    result = StoreWorksheetFooter();

            }
            finally
            {
                CloseXMLWriter();
            }

            // The .rels part is written after the sheet's writer is closed, because only one XML
            // writer may be open. By then the hyperlinks have added their relationships.
            if (result == 1)
                result = Store_WS_rels("/xl/worksheets/_rels/" + xmlname + ".rels");
            return result;
        }

        private int StoreWorksheetHeader()
        {
            FXMLWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"");

            FXMLWriter.WriteStartElement("worksheet");
            FXMLWriter.WriteAttributeString("xmlns", XMLNS_MAIN);
            FXMLWriter.WriteAttributeString("xmlns:r", XMLNS_RS);

            return 1;
        }

        private int StoreWorksheetFooter()
        {
            FXMLWriter.WriteEndElement();
            return 1;
        }

        /// <summary>
        /// sheetPr is always written. It holds the outline settings and, when fit-to-page is on,
        /// pageSetUpPr.
        /// </summary>
        private int Store_WS_sheetPr()
        {
            int result = 1;

            FXMLWriter.WriteStartElement("sheetPr");
            if (FSheet.VBAObjectName != "")
                SetAttrString("codeName", FSheet.VBAObjectName);

            if (result == 1)
                result = Store_WS_outlinePr();

            if (result == 1)
                result = Store_WS_pageSetUpPr();

            FXMLWriter.WriteEndElement();
            return result;
        }

        /// <summary>
        /// Both outline flags are always written. Each is 1 when the summary row is below or the
        /// summary column is on the right, and 0 otherwise.
        /// </summary>
        private int Store_WS_outlinePr()
        {
            int result = 1;

            FXMLWriter.WriteStartElement("outlinePr");

            SetAttrBoolean("summaryBelow", (FSheet.Outline.SummaryRow == XlSummaryRow.xlSummaryBelow));
            SetAttrBoolean("summaryRight", (FSheet.Outline.SummaryColumn == XlSummaryColumn.xlSummaryOnRight));

            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// pageSetUpPr is written only when fit-to-page is on.
        /// </summary>
        private int Store_WS_pageSetUpPr()
        {
            int result = 1;
            if (FSheet.PageSetup.FitToPages)
            {
                FXMLWriter.WriteStartElement("pageSetUpPr");
                if (FSheet.PageSetup.FitToPages)
                    SetAttrBoolean("fitToPage", FSheet.PageSetup.FitToPages);

                FXMLWriter.WriteEndElement();
            }

            return result;
        }

        /// <summary>
        /// UsedRange row and column are 1-based, but the ref is built from 0-based values. A used
        /// range starting at row 2, column 3, four rows by two columns, gives r1=1, c1=2, r2=4,
        /// c2=3, which encodes to "C2:D5". A range outside the sheet bounds gives an empty ref.
        /// </summary>
        private int Store_WS_dimension()
        {
            int int_r1;
            int int_c1;
            int int_r2;
            int int_c2;
            int result = 1;

            FXMLWriter.WriteStartElement("dimension");

            int_r1 = FSheet.UsedRange.Row - 1;
            int_c1 = FSheet.UsedRange.Column - 1;
            int_r2 = int_r1 + FSheet.UsedRange.RowsCount - 1;
            int_c2 = int_c1 + FSheet.UsedRange.ColumnsCount - 1;

            string dim = EncodeCellRange(int_r1, int_c1, int_r2, int_c2);
            SetAttrString("ref", dim);
         
            FXMLWriter.WriteEndElement();

            return result;
        }

//      sheetViews  (Sheet Views)

        private int Store_WS_sheetViews()
        {
            // One sheetView per sheet, tied to the single workbookView by workbookViewId 0.
            FXMLWriter.WriteStartElement("sheetViews");

            int result = Store_WS_sheetView();

            FXMLWriter.WriteEndElement();

            return result;
        }

//      sheetView  (Worksheet View)

        private int Store_WS_sheetView()
        {
            int result = 1;

            // Attributes are written only when they differ from the defaults: right-to-left,
            // hidden gridlines, hidden zeros, a selected tab, a scroll position other than A1, and
            // a zoom other than 100.
            FXMLWriter.WriteStartElement("sheetView");

            if (FSheet.DisplayRightToLeft)
                SetAttrBoolean("rightToLeft", FSheet.DisplayRightToLeft);
            if (!FSheet.DisplayGridlines)
                SetAttrBoolean("showGridLines", FSheet.DisplayGridlines);
            if (!FSheet.DisplayZeros)
                SetAttrBoolean("showZeros", FSheet.DisplayZeros);
            if (FSheet.Selected)
                SetAttrBoolean("tabSelected", FSheet.Selected);
            if (FSheet.ScrollRow != 1 || FSheet.ScrollColumn != 1)
            {
                // ScrollRow and ScrollColumn are 1-based, so ScrollRow 5 with ScrollColumn 3 gives
                // topLeftCell "C5".
                string sref = EncodeCellRef(FSheet.ScrollRow - 1, FSheet.ScrollColumn - 1);
                if (sref != "")
                {
                    SetAttrString("topLeftCell", sref);
                }
            }
            SetAttrInt32("workbookViewId", 0);
            if (FSheet.Zoom != 100)
            {
                SetAttrInt32("zoomScale", FSheet.Zoom);
            }

//      pane  (Window Pane)
            if (result == 1)
                result = Store_WS_pane();

            // The pane goes first because it records the active pane that the selection element
            // then names.
            if (result == 1)
                result = Store_WS_selection();

            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// Nothing is written for an empty selection or one that is just A1. activeCell comes from
        /// the selection's 1-based Row and Column, and sqref covers the whole range. A B2:C4
        /// selection writes activeCell B2 and sqref B2:C4.
        /// </summary>
        private int Store_WS_selection()
        {
            string sqref = Range2ST_Ref(FSheet.Selection);
            if (sqref != "" && sqref != "A1")
            {
                FXMLWriter.WriteStartElement("selection");
                string acell = EncodeCellRef(FSheet.Selection.Row - 1, FSheet.Selection.Column - 1);
                SetAttrString("activeCell", acell);
                SetAttrString("sqref", sqref);
                // The pane name is consumed here, so it is written once per sheet.
                if (FActivePane != "")
                {
                    SetAttrString("pane", FActivePane);
                    FActivePane = "";
                }
                FXMLWriter.WriteEndElement(); // selection
            }
            return 1;
        }

//      pane  (Window Pane)

        private int Store_WS_pane()
        {
            // Writes the pane element. For frozen panes the splits are whole row and column
            // counts. For split panes they are computed from the sizes of the rows and columns
            // inside the split. Nothing is written when both splits come out as zero.
            int result = 1;
            int row, col, ypos, xpos;
            string activepane;
            string state;
            bool writeit = (FSheet.Pane != null);
            if (writeit)
            {
                if (FSheet.FreezePanes)
                {
                    // Frozen panes: the split counts are the floored SplitRow and SplitColumn. The
                    // top-left cell defaults to the split position unless RowTop or ColLeft is 0
                    // or more. SplitRow 3 and SplitColumn 1, with neither set, give ySplit 3,
                    // xSplit 1 and topLeftCell B4.
                    ypos = (int)System.Math.Floor(FSheet.Pane.SplitRow);
                    xpos = (int)System.Math.Floor(FSheet.Pane.SplitColumn);
                    row = ypos;
                    col = xpos;
                    if (FSheet.Pane.RowTop >= 0)
                        row = FSheet.Pane.RowTop;
                    if (FSheet.Pane.ColLeft >= 0)
                        col = FSheet.Pane.ColLeft;
                    state = "frozen";
                }
                else
                {
                    // Split panes: measuring starts at the first visible row and column, moved to
                    // the scroll position when that lies further on; both values are 0-based.
                    row = FSheet.rowlist.GetFirstVisible();
                    if (row < (FSheet.ScrollRow - 1))
                        row = (FSheet.ScrollRow - 1);
                    col = FSheet.columnlist.GetFirstVisible();
                    if (col < (FSheet.ScrollColumn - 1))
                        col = (FSheet.ScrollColumn - 1);

                    int divrow, divcol;
                    divrow = (int)System.Math.Floor(FSheet.Pane.SplitRow);
                    divcol = (int)System.Math.Floor(FSheet.Pane.SplitColumn);

                    double heights, widths;
                    double crow, ccol;
                    heights = 0;
                    if (divrow > 0)
                    {
                        // Adds the heights of the whole rows inside the split, taken from the
                        // 1-based Cells range that starts just after the measuring row.
                        heights = FSheet.Cells[row + 1, 1, row + divrow, 1].Height;
                    }
                    // The fractional part of SplitRow adds that share of the next row's height.
                    // SplitRow 2.5 over rows of height 15 gives 15 + 15 + 0.5 × 15 = 37.5.
                    crow = FSheet.Pane.SplitRow - divrow;
                    if (crow > 0)
                        heights += crow * FSheet.Cells[row + divrow + 1, 1].Height;


                    widths = 0;
                    if (divcol > 0)
                    {
                        widths = FSheet.Cells[1, col + 1, 1, col + divcol].Width;
                    }
                    ccol = FSheet.Pane.SplitColumn - divcol;
                    if (ccol > 0)
                        widths += ccol * FSheet.Cells[1, col + divcol + 1].Width;


                    // The sizes are scaled into split offsets, and a zero size means no split in
                    // that direction. Heights of 37.5 give round(20 × 37.5 + 255) = 1005, and a
                    // width of 8.43 gives round(113.879 × 8.43 + 390) = 1350.
                    ypos = heights>0 ? (int)System.Math.Round(20 * heights + 255) : 0;
                    xpos = widths>0 ? (int)System.Math.Round(113.879 * widths + 390) : 0;
                    // The measuring position is not reused as the top-left cell. Only a positive
                    // RowTop or ColLeft sets it; otherwise it stays at A1.
                    row = 0; col = 0;
                    if (FSheet.Pane.RowTop > 0)
                        row = FSheet.Pane.RowTop;
                    if (FSheet.Pane.ColLeft > 0)
                        col = FSheet.Pane.ColLeft;
                    state = "split";
                }

                // The active pane follows which splits exist: both give bottomRight, a column
                // split alone gives topRight, and a row split alone gives bottomLeft. With no
                // split the pane element is skipped and FActivePane stays empty.
                activepane = "topLeft";
                if ((xpos > 0) || (ypos > 0))
                {
                    if ((xpos != 0) && (ypos != 0))
                        activepane = "bottomRight";
                    else
                        if ((xpos != 0) && (ypos == 0))
                        activepane = "topRight";
                    else
                        if ((xpos == 0) && (ypos != 0))
                        activepane = "bottomLeft";
                }
                else
                {
                    writeit = false;
                }
                if (writeit)
                {

                    FXMLWriter.WriteStartElement("pane");
                    SetAttrString("activePane", activepane);
                    FActivePane = activepane;
                    SetAttrString("state", state);
                    string cellstr = EncodeCellRef(row, col);
                    if (cellstr != "")
                    {
                        SetAttrString("topLeftCell", cellstr);
                    }
                    SetAttrInt32("xSplit", xpos);
                    SetAttrInt32("ySplit", ypos);
                    FXMLWriter.WriteEndElement();
                }
            }
            return result;
        }

//      sheetFormatPr  (Sheet Format Properties)

        private int Store_WS_sheetFormatPr()
        {
            // Writes the sheet-wide defaults and the highest outline levels.
            int result = 1;

            FXMLWriter.WriteStartElement("sheetFormatPr");

            if (FSheet.StandardWidth > 0)
            {
                // The standard width is converted with (w × 7 + 5) / 7 and rounded to two places,
                // so 8.43 becomes 9.14.
                double sw = System.Math.Round(((FSheet.StandardWidth * 7) + 5) / 7, 2);

                SetAttrDouble("defaultColWidth", sw);
            }

            
            // When there is no positive standard height, 15 is written.
            if (FSheet.StandardHeight > 0)
            {
                SetAttrDouble("defaultRowHeight", FSheet.StandardHeight);
            }
            else
            {
                SetAttrInt32("defaultRowHeight", 15);
            }

            // The maximum outline levels are recalculated before they are read, so they reflect
            // the current rows and columns.
            FSheet.columnlist.CalcMaxOutlineLevel();
            if (FSheet.columnlist.MaxOutlineLevel > 0)
                SetAttrInt32("outlineLevelCol", FSheet.columnlist.MaxOutlineLevel);

            FSheet.rowlist.CalcMaxOutlineLevel();
            if (FSheet.rowlist.MaxOutlineLevel > 0)
                SetAttrInt32("outlineLevelRow", FSheet.rowlist.MaxOutlineLevel);

            FXMLWriter.WriteEndElement();

            return result;
        }

//      cols  (Column Information)

        private int Store_WS_cols()
        {
            // Writes one col element for each run of columns that FindNextColToStore reports,
            // searching from index onward. The run's first column supplies the settings for the
            // whole run. <cols> is opened on the first run, so a sheet with no runs gets no empty
            // element.
            int result = 1;
            int f, l;
            ColumnInfo c;
            ColumnList list = FSheet.columnlist;
            int index = 0;
            bool colsStarted = false;

            while (list.FindNextColToStore(index, out f, out l))
            {
                // The next search starts after the run just written, so runs neither overlap nor
                // repeat.
                index = l+1;
                c = list.GetColumn(f);
                if (!colsStarted)
                {
                    colsStarted = true;
                    FXMLWriter.WriteStartElement("cols");
                }
                Store_WS_col(c, f, l);
            }

            if (colsStarted)
            {
                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// min and max are 1-based, so internal columns 0 to 2 are written as min 1, max 3.
        /// </summary>
        private int Store_WS_col(ColumnInfo c, int mincol, int maxcol)
        {
            int result = 1;

            FXMLWriter.WriteStartElement("col");

            SetAttrInt32("min", mincol + 1);
            SetAttrInt32("max", maxcol + 1);

            // Internal outline levels are one above the written ones: level 2 is written as
            // outlineLevel 1, and levels 0 and 1 write nothing.
            if (c.outlinelevel > 1)
            {
                SetAttrInt32("outlineLevel", c.outlinelevel-1);
            }

            int xf = 0;

            // The format's save index is turned into its cellXfs index through FXFTranslation. A
            // negative save index, or a translated index of 0, writes no style attribute, since 0
            // is the default.
            xf = FBook._XFList.GetSaveIndex(c.xfindex);
            if (xf >= 0)
                xf = FXFTranslation[xf];

            if (xf > 0)
                SetAttrInt32("style", xf);

            // Same width conversion as the sheet default, but unrounded: 8.43 gives 9.1443. A
            // result that is not positive is not written.
            double dWidth = (c.Width * 7 + 5) / 7;
            if (dWidth > 0)
            {
                SetAttrDouble("width", dWidth);
            }

            if (c.Hidden)
                SetAttrBoolean("hidden", c.Hidden);



            FXMLWriter.WriteEndElement();

            return result;
        }

//      sheetData  (Sheet Data)

        private int Store_WS_sheetData()
        {
            // Clears the merged list for this sheet, then writes rows from MinRow onward in the
            // order GetNextDefinedRow gives, until it returns a negative value.
            int result = 1;
            FMergedCells.Clear();
            FXMLWriter.WriteStartElement("sheetData");

            RowInfo r;
            RowList RL = FSheet.rowlist;
            int row = RL.MinRow;
            while (row >= 0)
            {
                // MinRow itself is written only if it is defined; every later row comes from
                // GetNextDefinedRow.
                if ((row > RL.MinRow) || RL.RowDefined(row)) {
                    r = RL.GetRow(row);
                    Store_WS_row(row, r);
                }
                row = RL.GetNextDefinedRow(row);
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

        /// <summary>
        /// Depends on sheetData having run first, since that is where merged areas are collected.
        /// </summary>
        private int Store_WS_mergeCells()
        {
            int result = 1;
            int count = FMergedCells.Count;
            if (count > 0)
            {
                FXMLWriter.WriteStartElement("mergeCells");
                SetAttrInt32("count", count);
                for (int i = 0; i < count; i++)
                {
                    Store_WS_mergeCell((CellRef)FMergedCells[i]);
                }
                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        private int Store_WS_mergeCell(CellRef c)
        {
            int result = 1;

            FXMLWriter.WriteStartElement("mergeCell");

            // The merged area's corners are stored on the anchor cell; EncodeCellRange orders them
            // and checks their bounds.
            string rref = EncodeCellRange(c.MergedAreaRow1, c.MergedAreaCol1
                                        , c.MergedAreaRow2, c.MergedAreaCol2);
            SetAttrString("ref", rref);

            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// Writes one row and its cells. r is 1-based, so internal row 0 is written as r="1". The
        /// style attribute s appears only when the translated index is above the default 0, and ht
        /// whenever the height is 0 or more.
        /// </summary>
        private int Store_WS_row(int row, RowInfo r)
        {
            int result = 1;

            FXMLWriter.WriteStartElement("row");

            SetAttrInt32("r", row + 1);

            if (r.CustomFormat)
            {
                SetAttrBoolean("customFormat", r.CustomFormat);
            }

            int xf = FBook._XFList.GetSaveIndex(r.xfindex);
            if (xf >= 0)
                xf = FXFTranslation[xf];
            if (xf > 0)
                SetAttrInt32("s", xf);

            if (r.CustomHeight)
                SetAttrBoolean("customHeight", r.CustomHeight);

            if (r.Height >= 0)
            {
                SetAttrDouble("ht", r.Height);
            }
            
            if (r.Hidden)
                SetAttrBoolean("hidden", r.Hidden);

            if (r.outlinelevel > 1)
            {
                SetAttrInt32("outlineLevel", r.outlinelevel-1);
            }

            // Columns
            int mincol = r.MinCol, maxcol = r.MaxCol;
            // Cells are visited from MinCol to MaxCol inclusive, and gaps with no cell are
            // skipped. A row with no columns writes no cells.
            if (mincol >= 0 && maxcol >=0)
            {
                for (int col = mincol; col <= maxcol; col++) {
                    CellRef c = FSheet.cellsheap.GetValue(row, col);
                    if (c != null) 
                    {
                        Store_WS_c(row, col, c);                  
                        // Only the anchor cell, the one that is its own MergeCell, is recorded.
                        // Each merged area is therefore added once, however many cells it spans.
                        if (c.Merged && (c == c.MergeCell) )
                        {
                            FMergedCells.Add(c);
                        }
                    }
                }
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

        /// <summary>
        /// Writes one cell. Its 0-based position becomes an A1 ref (row 0, column 1 gives "B1"),
        /// its format becomes s through FXFTranslation, and its value is written according to its
        /// type.
        /// </summary>
        private int Store_WS_c(int row, int col, CellRef c)
        {
            int result = 1;

            FXMLWriter.WriteStartElement("c");

            string rref = EncodeCellRef(row, col);
            SetAttrString("r", rref);

            int xf = FBook._XFList.GetSaveIndex(c.XFIndex);
            if (xf >= 0)
                xf = FXFTranslation[xf];
            if (xf > 0)
                SetAttrInt32("s", xf);


            double db;
            string f;
            object resultvalue;
            NativeExcel.Formula.CalcRetCode er;
            string s;

            switch (c.ValueType)
            {
                case CellRefValueType.Empty:
                    break;
                case CellRefValueType.String:
                    // Strings are written as their index in the shared-string part, using the
                    // numbering that Store_SST set up before the sheets were written.
                    SetAttrString("t", "s");
                    FXMLWriter.WriteStartElement("v");
                    WriteInt32(FBook.SST.GetExternalIndex(c.StringIndex));
                    FXMLWriter.WriteEndElement();
                    break;
                case CellRefValueType.DoubleNumber:
                // Numbers and dates share this branch: whatever GetValue returns is converted to a
                // double and written without a t attribute.
                case CellRefValueType.DateTime:
                    db = System.Convert.ToDouble(c.GetValue(FSheet));

                    FXMLWriter.WriteStartElement("v");
                    WriteDouble(db);
                    FXMLWriter.WriteEndElement();
                    break;
                case CellRefValueType.Boolean:
                    SetAttrString("t", "b");
                    FXMLWriter.WriteStartElement("v");
                    WriteBoolean(c.BoolValue);
                    FXMLWriter.WriteEndElement();
                    break;
                case CellRefValueType.Formula:
                    // The formula text carries a leading character the f element does not hold, so
                    // the first character is dropped. An empty formula writes no f and no value.
                    f = (string)c.GetFormula(FSheet);
                    if (f != "")
                    {
                        f = f.Substring(1);
                        // The cached value decides the cell type. Numbers get no t, booleans get
                        // t="b", and strings get t="str" with edge whitespace kept. Empty or other
                        // results keep only the formula.
                        er = c.GetCellValue(FSheet, out resultvalue);

                        if (er == CalcRetCode.Ok)
                        {
                            // The workbook's date system is passed to the number test.
                            if (CalculationEngine.ValueIsNumber(resultvalue, FBook._1904 != 0))
                            {
                                db = System.Convert.ToDouble(resultvalue);
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                                FXMLWriter.WriteStartElement("v");
                                WriteDouble(db);
                                FXMLWriter.WriteEndElement();
                            }
                            else if (CalculationEngine.ValueIsBoolean(resultvalue))
                            {
                                SetAttrString("t", "b");
                            FXMLWriter.WriteStartElement("f");
                            WriteString(f);
                            FXMLWriter.WriteEndElement();
                            FXMLWriter.WriteStartElement("v");
                            WriteBoolean(System.Convert.ToBoolean(resultvalue));
                            FXMLWriter.WriteEndElement();
                            }
                            else if (CalculationEngine.ValueIsEmpty(resultvalue))
                            {
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                            }
                            else if (CalculationEngine.ValueIsString(resultvalue))
                            {
                                s = (string)resultvalue;
                                SetAttrString("t", "str");
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                                WriteTextElement("v", s);
                            }
                            else
                            {
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                            }
                        }
                        else
                        {
                            // A positive error code writes t="e" with the error text as the cached
                            // value. Any other failure writes the formula alone and sets
                            // FNeedRecalc, which makes calcPr ask for a full recalculation on
                            // load.
                            if (((int)er > 0) && (er != CalcRetCode.Ok))
                            {
                                SetAttrString("t", "e");
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                                FXMLWriter.WriteStartElement("v");
                                WriteError((int)er);
                                FXMLWriter.WriteEndElement();
                            }
                            else
                            {
                                FXMLWriter.WriteStartElement("f");
                                WriteString(f);
                                FXMLWriter.WriteEndElement();
                                FNeedRecalc = true;
                            }
                        }
                    }
                    break;
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

//      pageMargins  (Page Margins)

        private int Store_WS_pageMargins()
        {
            // All six margins are always written, taken directly from PageSetup.
            int result = 1;

            FXMLWriter.WriteStartElement("pageMargins");

            SetAttrDouble("left", FSheet.PageSetup.LeftMargin);
            SetAttrDouble("right", FSheet.PageSetup.RightMargin);
            SetAttrDouble("top", FSheet.PageSetup.TopMargin);
            SetAttrDouble("bottom", FSheet.PageSetup.BottomMargin);
            SetAttrDouble("header", FSheet.PageSetup.HeaderMargin);
            SetAttrDouble("footer", FSheet.PageSetup.FooterMargin);
            
            FXMLWriter.WriteEndElement();

            return result;
        }


//      pageSetup  (Page Setup Settings)

        private int Store_WS_pageSetup()
        {
            int result = 1;

            // Only non-default settings are written: black and white, draft, a scale other than
            // 100, fit-to counts above 0, and paper sizes above 1 other than the user-defined
            // size. Orientation and page order are written only when they match one of their two
            // known values.
            FXMLWriter.WriteStartElement("pageSetup");

            if (FSheet.PageSetup.BlackAndWhite)
            {
                SetAttrBoolean("blackAndWhite", true);
            }
            if (FSheet.PageSetup.Draft)
            {
                SetAttrBoolean("draft", true);
            }
            if (FSheet.PageSetup.Zoom != 100)
            {
                SetAttrInt32("scale", FSheet.PageSetup.Zoom);
            }

            if (FSheet.PageSetup.FitToPagesTall > 0 )
            {
                SetAttrInt32("fitToHeight", FSheet.PageSetup.FitToPagesTall);
            }

            if ( FSheet.PageSetup.FitToPagesWide > 0 )
            {
                SetAttrInt32("fitToWidth", FSheet.PageSetup.FitToPagesWide);
            }

            if (FSheet.PageSetup.Orientation == XlPageOrientation.xlPortrait)
            {
                SetAttrString("orientation", "portrait");
            }
            else if (FSheet.PageSetup.Orientation == XlPageOrientation.xlLandscape)
            {
                SetAttrString("orientation", "landscape");
            }

            if (FSheet.PageSetup.Order == XlOrder.xlOverThenDown)
            {
                SetAttrString("pageOrder", "overThenDown");
            }
            else if (FSheet.PageSetup.Order == XlOrder.xlDownThenOver)
            {
                SetAttrString("pageOrder", "downThenOver");
            }

            if (((int)FSheet.PageSetup.PaperSize) > 1 && FSheet.PageSetup.PaperSize != XlPaperSize.xlPaperUser)
            {
                SetAttrInt32("paperSize", (int)FSheet.PageSetup.PaperSize);
            }


            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// Builds the odd-page header and footer by prefixing each non-empty section with its code:
        /// left "Page" and right "Total" give "&amp;LPage&amp;RTotal". The element is skipped when
        /// both are empty, and WriteTextElement keeps whitespace at the edges.
        /// </summary>
        private int Store_WS_headerFooter()
        {
            int result = 1;
            string oddfoot;
            string oddhead;
            string LFoot, CFoot, RFoot;
            LFoot = FSheet.PageSetup.LeftFooter;
            if (LFoot != "")
                LFoot = "&L" + LFoot;
            CFoot = FSheet.PageSetup.CenterFooter;
            if (CFoot != "")
                CFoot = "&C" + CFoot;
            RFoot = FSheet.PageSetup.RightFooter;
            if (RFoot != "")
                RFoot = "&R" + RFoot;
            oddfoot = LFoot + CFoot + RFoot;

            string LHead, CHead, RHead;
            LHead = FSheet.PageSetup.LeftHeader;
            if (LHead != "")
                LHead = "&L" + LHead;
            CHead = FSheet.PageSetup.CenterHeader;
            if (CHead != "")
                CHead = "&C" + CHead;
            RHead = FSheet.PageSetup.RightHeader;
            if (RHead != "")
                RHead = "&R" + RHead;

            oddhead = LHead + CHead + RHead;
            if (oddfoot != "" || oddhead != "")
            {
                FXMLWriter.WriteStartElement("headerFooter");
                if (oddhead != "")
                    WriteTextElement("oddHeader", oddhead);
                if (oddfoot != "")
                    WriteTextElement("oddFooter", oddfoot);

                FXMLWriter.WriteEndElement();
            }
            return result;
        }
        private int Store_WS_drawing()
        {
            int result = 1;
            return result;
        }
        /// <summary>
        /// Writes the package-level relationship part, pointing the officeDocument relationship at
        /// xl/workbook.xml. It uses its own relation list, separate from the workbook's.
        /// </summary>
        private int StoreRootRels()
        {
            int result;
            XLSXRelations rels = null;
            try
            {
                result = CreateXMLWriter("/_rels/.rels");
                if (result != 1)
                    throw new System.Exception("Can't to create /_rels/.rels");
                rels = new XLSXRelations();
                rels.AddItem(XMLNS_RS_OD, "xl/workbook.xml", "");
                rels.Store(FXMLWriter);
            }
            finally
            {
                CloseXMLWriter();
                rels = null;
            }
            return result;
        }

        private int StoreStyles()
        {
            // Builds the referred lists of formats, fonts, fills and borders before anything is
            // written. The shared-string table reports which fonts its rich text uses, so those
            // fonts are kept. Every count and save index below comes from these lists.
            FBook._XFList.CreateAllReferredList(0, new ItemIsReferred(FBook.SST.FontIsUsed));
            // The styles relationship is registered first, ahead of the shared-string and sheet
            // entries.
            FWBRelations.AddItem(XMLNS_RS_ST, "styles.xml", "");
            int result;
            string filename = "/xl/styles.xml";
            try
            {
                FFileWriter.AddOverrideContentType(filename, CT_OD_ST);
                result = CreateXMLWriter(filename);
                if (result != 1)
                    throw new System.Exception("Can't to create " + filename);

                // The child order follows the styleSheet schema. cellStyleXfs must run before
                // cellXfs and cellStyles because it builds FXFTranslation.
                if (result == 1) 
                    result = StoreStylesHeader();

                if (result == 1)
                    result = Store_ST_numFmts();

                if (result == 1)
                    result = Store_ST_fonts();

                if (result == 1)
                    result = Store_ST_fills();

                if (result == 1)
                    result = Store_ST_borders();

                if (result == 1)
                    result = Store_ST_cellStyleXfs();

                if (result == 1)
                    result = Store_ST_cellXfs();

                if (result == 1)
                    result = Store_ST_cellStyles();

                if (result == 1)
                    result = Store_ST_dxfs();

                if (result == 1)
                    result = Store_ST_tableStyles();

                if (result == 1)
                    result = Store_ST_indexedColors();

                if (result == 1)
                    result = StoreStylesFooter();

            }
            finally
            {
                CloseXMLWriter();
            }
            return result;
        }

        private int StoreStylesHeader()
        {
            int result = 1;
            FXMLWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"");
            FXMLWriter.WriteStartElement("styleSheet");
            FXMLWriter.WriteAttributeString("xmlns", XMLNS_MAIN);
            return result;
        }

        private int StoreStylesFooter()
        {
            int result = 1;

            FXMLWriter.WriteEndElement();

            return result;
        }

//      fonts  (Fonts)

        private int Store_ST_fonts()
        {
            int result = 1;

            // Fonts are written in referred-list order, so a font's position here is its fontId.
            // Store_ST_xf turns the 1-based save indexes into these 0-based ids.
            int count = FBook._XFList.Fonts.ReferredListSize;
            if (count > 0)
            {
                FXMLWriter.WriteStartElement("fonts");
                SetAttrInt32("count", count);

                for (int i = 1; i <= count; i++)
                {
                    result = Store_ST_font(i - 1);
                    if (result != 1)
                        break;
                }

                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// Writes the value as eight lowercase hex digits; for example, 0xFF336699 becomes
        /// "ff336699".
        /// </summary>
        private void StoreRGBValue(string attrname, uint cv)
        {
            SetAttrString(attrname, String.Format("{0:x8}", cv));
        }        

        /// <summary>
        /// Writes a color element as indexed, theme or rgb, with tint when it is not zero. Nothing
        /// is written for a null color or one that IsEqual reports as the given default index, so
        /// callers pass the default that the element assumes.
        /// </summary>
        private int Store_ST_color(string tagname, StyleColor color, uint defColorIndex)
        {
            int result = 1;

            if (color == null) return result;
            
            // A colour equal to the default index is not written.

            if (color.IsEqual(ColorType.ColorIndex, defColorIndex, 0)) return result;

            FXMLWriter.WriteStartElement(tagname);
            switch (color.ColorType)
            {
                case ColorType.ColorIndex:
                    // auto is written when the index equals the default but IsEqual did not report
                    // a match.
                    if (color.ColorValue == defColorIndex)
                    {
                        SetAttrBoolean("auto", true);
                    } 
                    else
                    {
                        SetAttrInt32("indexed", (int)color.ColorValue);
                    }
                    break;
                case ColorType.ThemeIndex:
                    SetAttrInt32("theme", (int)color.ColorValue);
                    break;
                case ColorType.RGBValue:
                    uint rgbval = color.ColorValue;
                    StoreRGBValue("rgb", rgbval);
                    break;
                    
            }
            if (color.TintAndShade != 0)
            {
                SetAttrDouble("tint", color.TintAndShade);
            }
            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// Writes one font from the referred list. The name is always written, charset and family
        /// when they are not zero, and flag elements only when set; then come color, size,
        /// underline and vertical alignment.
        /// </summary>
        private int Store_ST_font(int index)
        {
            int result = 1;

            FXMLWriter.WriteStartElement("font");

            FontValue font = (FontValue)FBook._XFList.Fonts.GetReferredListItem(index).Value;

            FXMLWriter.WriteStartElement("name");
            SetAttrString("val", font.FontName);
            FXMLWriter.WriteEndElement();

            if (font.Charset != 0)
            {
                FXMLWriter.WriteStartElement("charset");
                SetAttrInt32("val", font.Charset);
                FXMLWriter.WriteEndElement();
            }

            if (font.Family != 0)
            {
                FXMLWriter.WriteStartElement("family");
                SetAttrInt32("val", font.Family);
                FXMLWriter.WriteEndElement();
            }

            if (font.Bold)
            {
                FXMLWriter.WriteStartElement("b");
                FXMLWriter.WriteEndElement();
            }

            if (font.Italic)
            {
                FXMLWriter.WriteStartElement("i");
                FXMLWriter.WriteEndElement();
            }

            if (font.Strikethrough)
            {
                FXMLWriter.WriteStartElement("strike");
                FXMLWriter.WriteEndElement();
            }

            if (font.OutlineFont)
            {
                FXMLWriter.WriteStartElement("outline");
                FXMLWriter.WriteEndElement();
            }

            if (font.Shadow)
            {
                FXMLWriter.WriteStartElement("shadow");
                FXMLWriter.WriteEndElement();
            }


            // The font color uses 32767 as its default index, so a color at that index is left
            // out.
            Store_ST_color("color", font.Color, 32767);

            FXMLWriter.WriteStartElement("sz");
            SetAttrDouble("val", font.Size);
            FXMLWriter.WriteEndElement();

            // Only the double and accounting underline styles get a val. Any other non-zero
            // underline writes <u/> with no val.
            if (font.Underline != 0)
            {
                FXMLWriter.WriteStartElement("u");
                switch ((XlUnderlineStyle)font.Underline)
                {
                    case XlUnderlineStyle.xlUnderlineStyleDouble:
                        SetAttrString("val", "double");
                        break;
                    case XlUnderlineStyle.xlUnderlineStyleSingleAccounting:
                        SetAttrString("val", "singleAccounting");
                        break;
                    case XlUnderlineStyle.xlUnderlineStyleDoubleAccounting:
                        SetAttrString("val", "doubleAccounting");
                        break;
                }
                FXMLWriter.WriteEndElement();
            }

            // Subscript wins when both flags are set.
            if (font.Subscript || font.Superscript)
            {
                FXMLWriter.WriteStartElement("vertAlign");
                if (font.Subscript)
                {
                    SetAttrString("val", "subscript");
                }
                else
                {
                    SetAttrString("val", "superscript");
                }
                FXMLWriter.WriteEndElement();
            }

            FXMLWriter.WriteEndElement();
            return result;
        }



//      fills  (Fills)

        private int Store_ST_fills()
        {
            int result = 1;

            int count = 0;
            count = FBook._XFList.Fills.ReferredListSize;
            if (count > 0)
            {
                FXMLWriter.WriteStartElement("fills");
                SetAttrInt32("count", count);

                for (int i = 1; i <= count; i++)
                {
                    result = Store_ST_fill(i - 1);
                    if (result != 1)
                        break;
                }

                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// Maps the internal fill pattern to its patternType name; unknown values become "none".
        /// </summary>
        private string InternalPatternToSTPatternType(int pattern)
        {
            string result = "none";
            switch ((ColorPattern)pattern)
            {
                case ColorPattern.PatternSolid:
                    result = "solid";
                    break;
                case ColorPattern.PatternMediumGray:
                    result = "mediumGray";
                    break;
                case ColorPattern.PatternDarkGray:
                    result = "darkGray";
                    break;
                case ColorPattern.PatternLightGray:
                    result = "lightGray";
                    break;
                case ColorPattern.PatternDarkHorizontal:
                    result = "darkHorizontal";
                    break;
                case ColorPattern.PatternDarkVertical:
                    result = "darkVertical";
                    break;
                case ColorPattern.PatternDarkDown:
                    result = "darkDown";
                    break;
                case ColorPattern.PatternDarkUp:
                    result = "darkUp";
                    break;
                case ColorPattern.PatternDarkGrid:
                    result = "darkGrid";
                    break;
                case ColorPattern.PatternDarkTrellis:
                    result = "darkTrellis";
                    break;
                case ColorPattern.PatternLightHorizontal:
                    result = "lightHorizontal";
                    break;
                case ColorPattern.PatternLightVertical:
                    result = "lightVertical";
                    break;
                case ColorPattern.PatternLightDown:
                    result = "lightDown";
                    break;
                case ColorPattern.PatternLightUp:
                    result = "lightUp";
                    break;
                case ColorPattern.PatternLightGrid:
                    result = "lightGrid";
                    break;
                case ColorPattern.PatternLightTrellis:
                    result = "lightTrellis";
                    break;
                case ColorPattern.PatternGray125:
                    result = "gray125";
                    break;
                case ColorPattern.PatternGray0625:
                    result = "gray0625";
                    break;

            
            } // switch


            return result;
        }

        /// <summary>
        /// Writes one fill. Pattern 0 writes patternType none with no colors. Any other pattern
        /// adds foreground and background colors unless they equal the default indexes passed here.
        /// </summary>
        private int Store_ST_fill(int index)
        {
            int result = 1;
            FXMLWriter.WriteStartElement("fill");
            string pt;
            XLSStyleFill fl = (XLSStyleFill)FBook._XFList.Fills.GetReferredListItem(index).Value;
            FXMLWriter.WriteStartElement("patternFill");
            pt = InternalPatternToSTPatternType(fl.PatternType);
            SetAttrString("patternType", pt);
            if (fl.PatternType != 0)
            {
                if (fl.PatternType == 1)
                {
                    if (!fl.FgColor.IsEqual(ColorType.ColorIndex, 64, 0))
                        Store_ST_color("fgColor", fl.FgColor, 64);
                    if (!fl.BgColor.IsEqual(ColorType.ColorIndex, 65, 0))
                        Store_ST_color("bgColor", fl.BgColor, 65);
                }
                else
                {
                    if (!fl.FgColor.IsEqual(ColorType.ColorIndex, 64, 0))
                        Store_ST_color("fgColor", fl.FgColor, 64);
                    if (!fl.BgColor.IsEqual(ColorType.ColorIndex, 65, 0))
                        Store_ST_color("bgColor", fl.BgColor, 65);
                }
            }
            FXMLWriter.WriteEndElement();
            FXMLWriter.WriteEndElement();
            return result;
        }

//      borders  (Borders)

        private int Store_ST_borders()
        {
            int result = 1;
            int count = FBook._XFList.Borders.ReferredListSize;
            if (count > 0)
            {
                FXMLWriter.WriteStartElement("borders");
                SetAttrInt32("count", count);

                for (int i = 1; i <= count; i++)
                {
                    result = Store_ST_border(i - 1);
                    if (result != 1)
                        break;
                }

                FXMLWriter.WriteEndElement();
            }
            return result;        
        }
        
        /// <summary>
        /// Writes one border. The diagonal flags appear only when set. All five side elements are
        /// always written, in the order left, right, top, bottom, diagonal, each empty when it has
        /// no line.
        /// </summary>
        private int Store_ST_border(int index)
        {
            int result = 1;
            FXMLWriter.WriteStartElement("border");
            XLSStyleBorder b = null;
            b = (XLSStyleBorder)FBook._XFList.Borders.GetReferredListItem(index).Value;
            if (b.DiagonalUp)
                SetAttrBoolean("diagonalUp", b.DiagonalUp);
            if (b.DiagonalDown)
                SetAttrBoolean("diagonalDown", b.DiagonalDown);
            Store_ST_borderline("left", b.Left);
            Store_ST_borderline("right", b.Right);
            Store_ST_borderline("top", b.Top);
            Store_ST_borderline("bottom", b.Bottom);
            Store_ST_borderline("diagonal", b.Diagonal);
            FXMLWriter.WriteEndElement();

            return result;
        }
        
        
        
        /// <summary>
        /// Maps the internal line style to its name; unknown values become "none".
        /// </summary>
        private string InternalBorderStyleToSTBorderStyle(byte style)
        {
            string result;
            switch ((LinearStyle)style)
            {
                case LinearStyle.LineNone:
                    result = "none";
                    break;
                case LinearStyle.LineThin:
                    result = "thin";
                    break;
                case LinearStyle.LineMedium:
                    result = "medium";
                    break;
                case LinearStyle.LineDashed:
                    result = "dashed";
                    break;
                case LinearStyle.LineDotted:
                    result = "dotted";
                    break;
                case LinearStyle.LineThick:
                    result = "thick";
                    break;
                case LinearStyle.LineDouble:
                    result = "double";
                    break;
                case LinearStyle.LineHair:
                    result = "hair";
                    break;
                case LinearStyle.LineMediumDashed:
                    result = "mediumDashed";
                    break;
                case LinearStyle.LineDashDot:
                    result = "dashDot";
                    break;
                case LinearStyle.LineMediumDashDot:
                    result = "mediumDashDot";
                    break;
                case LinearStyle.LineDashDotDot:
                    result = "dashDotDot";
                    break;
                case LinearStyle.LineMediumDashDotDot:
                    result = "mediumDashDotDot";
                    break;
                case LinearStyle.LineSlantDashDot:
                    result = "slantDashDot";
                    break;
                default:
                    result = "none";
                    break;
            }

            return result;
        }


        /// <summary>
        /// Style and color are written only for a line style above 0; otherwise the side element
        /// stays empty. Border colors use 64 as their default index.
        /// </summary>
        private int Store_ST_borderline(string tagname, XLSStyleBorderLine l)
        {
            int result = 1;
            FXMLWriter.WriteStartElement(tagname);
            if (l.Style > 0)
            {
                SetAttrString("style", InternalBorderStyleToSTBorderStyle(l.Style));
                Store_ST_color("color", l.Color, 64);
            }
            FXMLWriter.WriteEndElement();                        
            return result;
        }

//      cellStyleXfs  (Formatting Records)

        private int Store_ST_cellStyleXfs()
        {
            // Splits the referred format list into style records (styleIndex -1) and cell formats.
            // Each group is numbered from 0 in list order, and the number is stored in
            // FXFTranslation. A list of style, cell, cell, style gives [0, 0, 1, 1]. Only the
            // style records are written here.
            int result = 1;
            FormatValue F = null;
            int count1, count2;
            count1 = 0; count2 = 0;
            int i;
            int count = FBook._XFList.ReferredListSize;
            if (count > 0)
            {
                // The table is sized to the whole referred list and holds one group-relative
                // number per entry.
                FXFTranslation = new int[count];
                for (i = 0; i < count; i++)
                {
                    F = (FormatValue)FBook._XFList.GetReferredListItem(i).Value;
                    if (F.styleIndex == -1)
                    {
                        FXFTranslation[i] = count1;
                        count1++;
                    }
                    else
                    {
                        FXFTranslation[i] = count2;
                        count2++;
                    }
                }
            }
            
            FXMLWriter.WriteStartElement("cellStyleXfs");
            
            // With no style records, one all-zero xf is written, so cellStyleXfs is never empty
            // and the General cellStyle's xfId 0 has a target.
            if (count1 == 0)
            {
                SetAttrInt32("count", 1);
                FXMLWriter.WriteStartElement("xf");
                
                SetAttrInt32("numFmtId", 0);
                SetAttrInt32("fontId", 0);

                SetAttrInt32("borderId", 0);
                SetAttrInt32("fillId", 0);

                FXMLWriter.WriteEndElement();
            }
            else
            {
                // Style records are written in list order, the same order their FXFTranslation
                // numbers follow.
                SetAttrInt32("count", count1);
                for (i = 0; i < count; i++)
                {
                    F = (FormatValue)FBook._XFList.GetReferredListItem(i).Value;
                    if (F.styleIndex == -1)
                    {
                        Store_ST_xf(F, true);                
                    }
                }
            }
            
            FXMLWriter.WriteEndElement();
            
            return result;
        }


        /// <summary>
        /// Maps the internal horizontal alignment to its name; unknown values become "general".
        /// </summary>
        private string InternalHAlignToSTHorizontalAlignment(int Value)
        {
            string result;

            switch ((escapement)Value)
            {
                case escapement.escGeneral:
                    result = "general";
                    break;
                case escapement.escLeft:
                    result = "left";
                    break;
                case escapement.escCenter:
                    result = "center";
                    break;
                case escapement.escRight:
                    result = "right";
                    break;
                case escapement.escFill:
                    result = "fill";
                    break;
                case escapement.escJustify:
                    result = "justify";
                    break;
                case escapement.escCenterAcrossSelection:
                    result = "centerContinuous";
                    break;
                case escapement.escDistributed:
                    result = "distributed";
                    break;
                default:
                    result = "general";
                    break;
            }

            return result;
        }
        /// <summary>
        /// Maps the internal vertical alignment to its name; unknown values become "bottom".
        /// </summary>
        private string InternalVAlignToSTVerticalAlignment(int Value)
        {
            string result;

            switch ((vescapement)Value)
            {
                case vescapement.vescTop:
                    result = "top";
                    break;
                case vescapement.vescCenter:
                    result = "center";
                    break;
                case vescapement.vescBottom:
                    result = "bottom";
                    break;
                case vescapement.vescJustify:
                    result = "justify";
                    break;
                case vescapement.vescDistributed:
                    result = "distributed";
                    break;
                default:
                    result = "bottom";
                    break;
            }
            return result;
        }
        

        
        /// <summary>
        /// Writes one xf. The font, border and fill save indexes are 1-based, so 1 is subtracted
        /// and anything below 0 falls back to id 0; a font save index of 3 writes fontId 2.
        /// </summary>
        private int Store_ST_xf(FormatValue f, bool isStyle)
        {
            int result = 1;
            int xf = 0;
            FXMLWriter.WriteStartElement("xf");

            SetAttrInt32("numFmtId", f.numFormatIndex);

            xf = FBook._XFList.Fonts.GetSaveIndex(f.fontIndex) - 1;
            if (xf < 0) xf = 0;
            SetAttrInt32("fontId", xf);

            xf = FBook._XFList.Borders.GetSaveIndex(f.borderIndex) - 1;
            if (xf < 0) xf = 0;
            SetAttrInt32("borderId", xf);

            xf = FBook._XFList.Fills.GetSaveIndex(f.fillIndex) - 1;
            if (xf < 0) xf = 0;
            SetAttrInt32("fillId", xf);

            if (!isStyle)
            {
                xf = 0;
                // Only cell xfs carry xfId, the link to their parent style record. It is written
                // only when it is not the default 0. The format list's save index is already
                // 0-based, so it is not reduced.
                if (f.styleIndex >= 0)
                {
                    xf = FBook._XFList.GetSaveIndex(f.styleIndex);
                    if (xf >= 0)
                        xf = FXFTranslation[xf];
                }
                if (xf > 0)
                {
                    SetAttrInt32("xfId", xf);
                }
            }

            // Each apply flag is written only when set.
            if (f.applyNumFormat)
                SetAttrBoolean("applyNumberFormat", f.applyNumFormat);
            if (f.applyFont) 
                SetAttrBoolean("applyFont", f.applyFont);
            if (f.applyFill)
                SetAttrBoolean("applyFill", f.applyFill);
            if (f.applyBorder)
                SetAttrBoolean("applyBorder", f.applyBorder);
            if (f.applyAlignment)
                SetAttrBoolean("applyAlignment", f.applyAlignment);
            if (f.applyProtection)
                SetAttrBoolean("applyProtection", f.applyProtection);

            // alignment is written only when applyAlignment is on and some setting differs from
            // its default. A verAlign of 2 and a horAlign of 0 count as defaults and are not
            // written as attributes.
            if ( f.applyAlignment           &&      
                ((f.verAlign != 2) ||
                 (f.horAlign > 0) ||
                 (f.indentLevel > 0) ||
                 (f.indentLevel > 0) ||
                 f.justifyLastLine || 
                 (f.readingOrder > 0) ||
                 (f.relativeIndent > 0) ||
                 f.shrinkToFit ||
                 (f.orientation > 0) ||
                 f.wrapText))
            {
                FXMLWriter.WriteStartElement("alignment");
                if (f.verAlign != 2)
                {
                    SetAttrString("vertical", InternalVAlignToSTVerticalAlignment(f.verAlign));
                }
                if (f.horAlign != 0)
                {
                    SetAttrString("horizontal", InternalHAlignToSTHorizontalAlignment(f.horAlign));
                }
                if (f.indentLevel > 0)
                    SetAttrInt32("indent", f.indentLevel);
                if (f.justifyLastLine)
                    SetAttrBoolean("justifyLastLine", f.justifyLastLine);
                if (f.readingOrder > 0)
                    SetAttrInt32("readingOrder", f.readingOrder);
                if (f.relativeIndent > 0)
                    SetAttrInt32("relativeIndent", f.relativeIndent);
                if (f.shrinkToFit)
                    SetAttrBoolean("shrinkToFit", f.shrinkToFit);

                if (f.orientation > 0)
                    SetAttrInt32("textRotation", f.orientation);
                if (f.wrapText)
                    SetAttrBoolean("wrapText", f.wrapText);

                FXMLWriter.WriteEndElement();
            }

            // protection appears only when applyProtection is on and the cell is hidden or
            // unlocked; locked is then written as false.
            if (f.applyProtection && (f.Hidden || !f.Locked))
            {
                FXMLWriter.WriteStartElement("protection");
                if (f.Hidden)
                    SetAttrBoolean("hidden", f.Hidden);
                if (!f.Locked)
                    SetAttrBoolean("locked", f.Locked);
                FXMLWriter.WriteEndElement();
            }

            FXMLWriter.WriteEndElement();
            return result;
        }


//      cellXfs  (Cell Formats)

        private int Store_ST_cellXfs()
        {
            // Counts the non-style formats first, so the count attribute can be written before the
            // items. The items are written in list order, matching the numbering in
            // FXFTranslation.
            int result = 1;
            FormatValue F = null;
            int count = 0;
            int Cnt = FBook._XFList.ReferredListSize;
            if (Cnt> 0)
            {
                for (int i = 0; i < Cnt; i++)
                {
                    F = (FormatValue)FBook._XFList.GetReferredListItem(i).Value;
                    if (F.styleIndex != -1)
                        count++;
                }
            }
            FXMLWriter.WriteStartElement("cellXfs");
            // With no cell formats, one all-zero xf is written, so style index 0, used by unstyled
            // cells, still resolves.
            if (count == 0)
            {
                SetAttrInt32("count", 1);
                FXMLWriter.WriteStartElement("xf");

                SetAttrInt32("numFmtId", 0);
                SetAttrInt32("fontId", 0);
                SetAttrInt32("fillId", 0);
                SetAttrInt32("borderId", 0);

                FXMLWriter.WriteEndElement();
            }
            else
            { 
                SetAttrInt32("count", count);
                for (int i = 0; i < Cnt; i++)
                {
                    F = (FormatValue)FBook._XFList.GetReferredListItem(i).Value;
                    if (F.styleIndex != -1)
                    {
                        Store_ST_xf(F, false);                
                    }
                }
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

//      cellStyles  (Cell Styles)
        private int Store_ST_cellStyles()
        {
            int result = 1;
            StyleValue S = null;
            int index = 0;
            int count = 0;
            FXMLWriter.WriteStartElement("cellStyles");
            if (count > 0)
            {
                SetAttrInt32("count", count);
                for (int i = 0; i < count; i++)
                {
                    FXMLWriter.WriteStartElement("cellStyle");
                    if (S.Name != "")
                        SetAttrString("name", S.Name );
                    if (index >= 0)
                    {
                        index = FXFTranslation[index];
                    }
                    if (index < 0)
                        index = 0;
                    SetAttrInt32("xfId", index);
                    if (S.ILevel >= 0)
                        SetAttrInt32("iLevel", S.ILevel);
                    if (S.Custom)
                        SetAttrBoolean("customBuiltin", S.Custom);
                    if (S.Hidden)
                        SetAttrBoolean("hidden", S.Hidden);
                    if (S.BuiltinIndex >= 0)
                        SetAttrInt32("builtinId", S.BuiltinIndex);
                    FXMLWriter.WriteEndElement();
                }
            } 
            else 
            {
                // Writes one built-in General style with xfId 0 and builtinId 0.
                SetAttrInt32("count", 1);
                FXMLWriter.WriteStartElement("cellStyle");

                SetAttrString("name", "General");
                SetAttrInt32("xfId", 0);
                SetAttrInt32("builtinId", 0);

                FXMLWriter.WriteEndElement();
            }
            FXMLWriter.WriteEndElement();

            return result;


        }


        /// <summary>
        /// An empty dxfs element with count 0.
        /// </summary>
        private int Store_ST_dxfs()
        {
            int result = 1;
            
            FXMLWriter.WriteStartElement("dxfs");

            SetAttrInt32("count", 0);

            FXMLWriter.WriteEndElement();

            return result;
        }

        /// <summary>
        /// No table styles are written; only the default table and pivot style names are given.
        /// </summary>
        private int Store_ST_tableStyles()
        {
            int result = 1;

            FXMLWriter.WriteStartElement("tableStyles");

            SetAttrInt32("count", 0);
            SetAttrString("defaultTableStyle", "TableStyleMedium9");
            SetAttrString("defaultPivotStyle", "PivotStyleLight16");

            FXMLWriter.WriteEndElement();

            return result;
        }


//      numFmts  (Number Formats)

        private int Store_ST_numFmts()
        {
            // Makes two passes over the format list. The first counts the entries that are
            // non-empty and pass FmtExists, so the count attribute can come before them; the
            // second writes those same entries. numFmtId is the entry's position in the list, so
            // the entry at index 164 writes numFmtId 164.
            int result = 1;
            string numFmt = String.Empty;
            int count = 0;
            count = FBook._XFList.numformats.ListSize;
            int writecount = 0;
            if (count > 0) {
                for (int i = 0; i < count; i++) {
                    numFmt = FBook._XFList.numformats[i];
                    if (numFmt != String.Empty && numFmt != null)
                    {
                        if (FBook._XFList.numformats.FmtExists(numFmt))
                        {
                            writecount++;
                        }
                    }
                }
            }
            if (writecount > 0)
            {
                FXMLWriter.WriteStartElement("numFmts");
                SetAttrInt32("count", writecount);
                for (int i = 0; i < count; i++) {
                    numFmt = FBook._XFList.numformats[i];
                    if (numFmt != String.Empty && numFmt != null) {
                        if (FBook._XFList.numformats.FmtExists(numFmt)) {
                        FXMLWriter.WriteStartElement("numFmt");
                        SetAttrInt32("numFmtId", i);
                        SetAttrString("formatCode", numFmt);
                        FXMLWriter.WriteEndElement();
                        }
                    }
                }
                FXMLWriter.WriteEndElement();
            }

            return result;
        }

        private int Store_ST_indexedColors()
        {
            int result = 1;
            uint rgbval = 0;
            int count = 0;
            
            // The palette is written only when it has been changed. All 64 entries are then
            // written as ARGB; pure red from ToArgb becomes "ffff0000".
            if (FBook._XFList.Colors.PaletteIsChanged)
            {
                FXMLWriter.WriteStartElement("colors");
                FXMLWriter.WriteStartElement("indexedColors");
                count = 64;
                for (int i = 1; i <= count; i++)
                {
                    {
                        FXMLWriter.WriteStartElement("rgbColor");
                        // GetColor takes a 0-based palette index.
                        rgbval = (uint)FBook._XFList.Colors.GetColor(i - 1).ToArgb();
                        StoreRGBValue("rgb", rgbval);                        
                        FXMLWriter.WriteEndElement();
                    }
                }
                FXMLWriter.WriteEndElement();
                FXMLWriter.WriteEndElement();
            }

            return result;
        }

//      printOptions  (Print Options)

        private int Store_WS_printOptions()
        {
            // gridLines and gridLinesSet both follow PrintGridLines; the other flags are written
            // only when set.
            int result = 1;

            FXMLWriter.WriteStartElement("printOptions");
            SetAttrBoolean("gridLines", FSheet.PageSetup.PrintGridLines);
            SetAttrBoolean("gridLinesSet", FSheet.PageSetup.PrintGridLines);
            if (FSheet.PageSetup.PrintHeadings)

                SetAttrBoolean("headings", FSheet.PageSetup.PrintHeadings);
            if (FSheet.PageSetup.CenterHorizontally)

                SetAttrBoolean("horizontalCentered", FSheet.PageSetup.CenterHorizontally);
            if (FSheet.PageSetup.CenterVertically)

                SetAttrBoolean("verticalCentered", FSheet.PageSetup.CenterVertically);
            FXMLWriter.WriteEndElement();

            return result;
        }





        /// <summary>
        /// Writes the shared-string part. InitExternalIndexes numbers the strings to be written,
        /// and cells later use the same numbering through GetExternalIndex, so this must run before
        /// StoreWorksheets. With no unique strings, the part, its relationship and its content type
        /// are all left out.
        /// </summary>
        private int Store_SST()
        {
            int result = 1;
            string sstfile = "/xl/sharedStrings.xml";

            SharedStringTable sst = FBook.SST;
            sst.InitExternalIndexes();

            if (sst.UniqueCount > 0)
            {
                FFileWriter.AddOverrideContentType(sstfile, CT_OD_SST);
                FWBRelations.AddItem(XMLNS_RS_SST, "sharedStrings.xml", "");
                try
                {
                    result = CreateXMLWriter(sstfile);
                    if (result != 1)
                        throw new System.Exception("Can't to create " + sstfile);

                    FXMLWriter.WriteProcessingInstruction("xml","version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"");

                    FXMLWriter.WriteStartElement("sst");
                    FXMLWriter.WriteAttributeString("xmlns", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                    // count is the total number of string uses; uniqueCount is the number of
                    // distinct strings written.
                    SetAttrInt32("count", sst.TotalCount);
                    SetAttrInt32("uniqueCount", sst.UniqueCount);
                    int cnt = sst.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        // Strings with no external index are skipped, so only numbered entries
                        // appear, in list order.
                        if (sst.GetExternalIndex(i) >= 0)
                        {
                            // A failed item stops the loop.
                            result = Store_sst_item(sst[i]);
                            if (result != 1)
                                break;
                        }
                    }


                    FXMLWriter.WriteEndElement();
                }
                finally
                {
                    CloseXMLWriter();
                }

            }
            return result;
        }

        /// <summary>
        /// Writes one si item. Without formatting runs it is a single t. With runs, text before the
        /// first run is a plain t, and each run opens an r with its font's rPr. The text up to the
        /// next run's start, or the rest of the string, goes into that r before it closes. "Hello
        /// World" with runs at 0 and 6 gives r(rPr A, "Hello ") and then r(rPr B, "World").
        /// </summary>
        private int Store_sst_item(SSTItem item)
        {
            int result = 1;
            string str;
            int fcount, start, endindex;
            endindex = 0;
            bool inTag = false;
            FXMLWriter.WriteStartElement("si");
            fcount = item.FormatingRunsCount;

            str = item.Value;
            for (int i = 0; i < fcount; i++)
            {
                FormatingRunsItem fr = item.fr[i];
                    start = fr.StartIndex;

                    int findex = fr.FontIndex;

                    // Text before this run's start is flushed first; while an r is open, that text
                    // belongs to the previous run.
                    if (start > endindex)
                    {
                        WriteTextElement("t", str.Substring(endindex, start - endindex));
                        endindex = start;
                    }
                    if (inTag)
                    {
                        FXMLWriter.WriteEndElement();
                        inTag = false;
                    }
                    // The run's font is taken from the font list by its stored index, not from the
                    // referred list.
                    FontValue font = FBook._XFList.Fonts[findex];
                    FXMLWriter.WriteStartElement("r");
                    inTag = true;
                    Store_rPr(font);
            }            
            // The endindex == 0 test also covers an empty string, so every si holds at least one
            // t.
            if (endindex < str.Length || endindex == 0)
                WriteTextElement("t", str.Substring(endindex));

            if (inTag)
            {
                FXMLWriter.WriteEndElement();
                inTag = false;
            }
            FXMLWriter.WriteEndElement();
            return result;
        }

        /// <summary>
        /// Same content as Store_ST_font, but the name goes in rFont as run properties require. A
        /// null font writes no rPr.
        /// </summary>
        private int Store_rPr(FontValue f)
        {
            if (f == null) return 1;

            FXMLWriter.WriteStartElement("rPr");

            FXMLWriter.WriteStartElement("rFont");
            SetAttrString("val", f.FontName);
            FXMLWriter.WriteEndElement();

            if (f.Charset != 0)
            {
                FXMLWriter.WriteStartElement("charset");
                SetAttrInt32("val", f.Charset);
                FXMLWriter.WriteEndElement();
            }

            if (f.Family != 0)
            {
                FXMLWriter.WriteStartElement("family");
                SetAttrInt32("val", f.Family);
                FXMLWriter.WriteEndElement();
            }

            if (f.Bold)
            {
                FXMLWriter.WriteStartElement("b");
                FXMLWriter.WriteEndElement();
            }

            if (f.Italic)
            {
                FXMLWriter.WriteStartElement("i");
                FXMLWriter.WriteEndElement();
            }

            if (f.Strikethrough)
            {
                FXMLWriter.WriteStartElement("strike");
                FXMLWriter.WriteEndElement();
            }

            if (f.OutlineFont)
            {
                FXMLWriter.WriteStartElement("outline");
                FXMLWriter.WriteEndElement();
            }

            if (f.Shadow)
            {
                FXMLWriter.WriteStartElement("shadow");
                FXMLWriter.WriteEndElement();
            }

            Store_ST_color("color", f.Color, 32767);

            FXMLWriter.WriteStartElement("sz");
            SetAttrDouble("val", f.Size);
            FXMLWriter.WriteEndElement();

            if (f.Underline != 0)
            {
                FXMLWriter.WriteStartElement("u");
                switch ((XlUnderlineStyle)f.Underline)
                {
                    case XlUnderlineStyle.xlUnderlineStyleDouble:
                        SetAttrString("val", "double");
                        break;
                    case XlUnderlineStyle.xlUnderlineStyleSingleAccounting:
                        SetAttrString("val", "singleAccounting");
                        break;
                    case XlUnderlineStyle.xlUnderlineStyleDoubleAccounting:
                        SetAttrString("val", "doubleAccounting");
                        break;
                }
                FXMLWriter.WriteEndElement();
            }

            if (f.Subscript || f.Superscript)
            {
                FXMLWriter.WriteStartElement("vertAlign");
                if (f.Subscript)
                {
                    SetAttrString("val", "subscript");
                }
                else
                {
                    SetAttrString("val", "superscript");
                }
                FXMLWriter.WriteEndElement();
            }

            FXMLWriter.WriteEndElement();
            return 1;
        }

        /// <summary>
        /// Vertical page breaks become column breaks. count and manualBreakCount both equal the
        /// break count, because every break is written as manual.
        /// </summary>
        private int Store_WS_colBreaks()
        {
            int result = 1;

            int count = FSheet.VPageBreaks.Count;
            if ( count > 0)
            {
                FXMLWriter.WriteStartElement("colBreaks");

                SetAttrInt32("count", count);
                SetAttrInt32("manualBreakCount", count);

                for (int i = 1; i <= count; i++)
                {
                    Store_WS_brk(false, FSheet.VPageBreaks[i].Location.Column);
                }

                FXMLWriter.WriteEndElement();
            }

            return result;
        }

        private int Store_WS_rowBreaks()
        {
            int result = 1;
            int count = FSheet.HPageBreaks.Count;
            if (count > 0)
            {
                FXMLWriter.WriteStartElement("rowBreaks");
                SetAttrInt32("count", count);
                SetAttrInt32("manualBreakCount", count);
                for (int i = 1; i <= count; i++)
                {
                    Store_WS_brk(true, FSheet.HPageBreaks[i].Location.Row);
                }
                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// Writes a break at the 0-based position before location, so a row break at row 10 gets id
        /// 9. max spans the whole sheet: the last column index, 16383, for a row break and the last
        /// row index, 1048575, for a column break, matching the bounds in EncodeCellRange.
        /// </summary>
        private int Store_WS_brk(bool isRow, int location)
        {
            int result = 1;
            FXMLWriter.WriteStartElement("brk");
            SetAttrInt32("id", location-1);
            if (isRow)
                SetAttrInt32("max", 16383);
            else
                SetAttrInt32("max", 1048575);
            SetAttrBoolean("man", true);
            FXMLWriter.WriteEndElement();
            return result;
        }
        /// <summary>
        /// Hyperlinks are indexed from 1. &lt;hyperlinks&gt; is written only when the sheet has at
        /// least one.
        /// </summary>
        private int Store_WS_hyperlinks()
        {
            int result = 1;
            CustomHyperlinkList lst = FSheet.CustomHyperlinks;
            int count = 0;
            if (lst != null) count = lst.Count;
            if (count >  0)
            {
                FXMLWriter.WriteStartElement("hyperlinks");
                for (int i = 1; i <= count; i++)
                {
                    Store_WS_hyperlink(lst[i]);
                }
                FXMLWriter.WriteEndElement();
            }
            return result;
        }
        private int Store_WS_hyperlink(CustomHyperlink hlink)
        {
            int result = 1;
            FXMLWriter.WriteStartElement("hyperlink");

            CellRange cr = hlink.Range;

            string srange = EncodeCellRange(cr.FirstRow , cr.FirstCol, cr.LastRow, cr.LastCol);
            SetAttrString("ref", srange);

            string haddress = hlink.Address;
            if (haddress != "")
            {
                // An external address becomes a relationship with External target mode in the
                // sheet's .rels part, which is written after the sheet closes; the element keeps
                // only the r:id. Targets inside the workbook go in location.
                string rid = FWSRelations.AddItem(XMLNS_RS_HL, haddress, "External");
                if (rid != "")
                {
                    SetAttrString("r:id", rid);
                }
            }
            if (hlink.TextToDisplay != "")
            {
                SetAttrString("display", hlink.TextToDisplay);
            }
            if (hlink.SubAddress != "")
            {
                SetAttrString("location", hlink.SubAddress);
            }

            if (hlink.ScreenTip != "")
            {
                SetAttrString("tooltip", hlink.ScreenTip);
            }


            FXMLWriter.WriteEndElement();
            return result;
        }
        /// <summary>
        /// Written only for a protected workbook, which then locks both structure and windows. The
        /// encoded password is written as four lowercase hex digits, so 52250 gives "cc1a".
        /// </summary>
        private int Store_WB_workbookProtection()
        {
            int result = 1;
            bool bwrite = false;
            if (FBook.protect.IsProtected)
            {
                bwrite = true;
                FXMLWriter.WriteStartElement("workbookProtection");
            }
            if (bwrite)
            {
                if (FBook.protect.IsPassword)
                {
                    SetAttrString("workbookPassword", String.Format("{0:x4}", FBook.protect.EncodedPassword));
                }
                if (FBook.protect.IsProtected)
                {
                    SetAttrBoolean("lockStructure", FBook.protect.IsProtected);
                    SetAttrBoolean("lockWindows", FBook.protect.IsProtected);
                }
                FXMLWriter.WriteEndElement();
            }
            return result;
        }

        /// <summary>
        /// Same pattern for a protected sheet: the encoded password as four hex digits, with sheet,
        /// objects and scenarios all set.
        /// </summary>
        private int Store_WS_sheetProtection()
        {
            int result = 1;
            bool bwrite = false;
            if (FSheet.protect.IsProtected)
            {
                bwrite = true;
                FXMLWriter.WriteStartElement("sheetProtection");
            }
            if (bwrite)
            {
                if (FSheet.protect.IsPassword)
                {
                    SetAttrString("password", String.Format("{0:x4}", FSheet.protect.EncodedPassword));
                }
                if (FSheet.protect.IsProtected)
                {
                    SetAttrBoolean("sheet", FSheet.protect.IsProtected);
                    SetAttrBoolean("objects", FSheet.protect.IsProtected);
                    SetAttrBoolean("scenarios", FSheet.protect.IsProtected);
                }
                FXMLWriter.WriteEndElement();
            }
            return result;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Converts a 1-based column number to letters; numbers outside 1 to 16384 give an empty
        /// string. After each letter, the value is divided by 26 and 1 is subtracted, because the
        /// letters have no zero digit. 28 becomes 27, which gives "B"; then 27 / 26 - 1 = 0 gives
        /// "A", so the result is "AB".
        /// </summary>
        internal static string ColIndexToColName(int Index)
        {
            Index--;
            string result;
            if (Index >= 0 && Index <= 16383)
            {
                result = "" + (char)((Index % 26) + 65);
                while (Index > 25)
                {
                    Index = (Index / 26) - 1;
                    result = (char)((Index % 26) + 65) + result;
                }
            }
            else
                result = "";
            return result;
        }

        /// <summary>
        /// Row and column are 0-based: (0, 0) gives "A1" and (9, 27) gives "AB10". A column outside
        /// the range leaves only the row number.
        /// </summary>
        private static string EncodeCellRef(int row, int col)
        {
            string result = ColIndexToColName(col+1);
            result += (row+1).ToString();
            return result;
        }
        /// <summary>
        /// Returns "" if any index is negative or past the last row, 1048575, or the last column,
        /// 16383. Reversed corners are swapped, so (2, 1, 0, 3) becomes rows 0 to 2 and columns 1
        /// to 3, giving "B1:D3". Equal corners give a single cell.
        /// </summary>
        private static string EncodeCellRange(int r1, int c1
                                            , int r2, int c2)
        {
            int param;
            string result;

            if ((r1 < 0) || (r2 < 0) || (c1< 0) || (c2 < 0)
                  || (r1 > 1048575) || (r2 > 1048575) || (c1 > 16383) || (c2 > 16383))
                result = "";
            else {

                if (r2 < r1) {
                    param = r2;
                    r2 = r1;
                    r1 = param;
                }
                if (c2 < c1) {
                    param = c2;
                    c2 = c1;
                    c1 = param;
                }

                if ((r1 == r2) && (c1 == c2))
                    result = EncodeCellRef(r1, c1);
                else
                    result = EncodeCellRef(r1, c1) + ':' + EncodeCellRef(r2, c2);
            }
            return result;
        }
        #endregion

    }
}
