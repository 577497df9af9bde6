/*
 * Loads an Office Open XML spreadsheet package into a Workbook. Open hands the archive to
 * XLSXFileReader, and Load then reads styles.xml, sharedStrings.xml, workbook.xml, the workbook
 * relations and the sheet parts in that order, and ends by applying the first and active sheet.
 * All parsing goes through one forward-only XmlReader held in _XMLReader, so only one part is open
 * at a time. Each handler starts on its element, and the caller's loop carries on from wherever
 * the handler leaves the reader. Element names are mapped to record ids through _Name2RecID and
 * dispatched by per-group switches to handlers that write into the workbook, the current sheet in
 * _sheet and the book's XF list. Style indices from the file are shifted into the XF list's slot
 * layout using _ExtraStylesCount from the styles pass, so styles must be read before any sheet.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using NativeExcel.Formula;


namespace NativeExcel.Core
{
    /// <summary>
    /// Fields carry state between the steps of a load: later steps read what earlier ones left in
    /// _sheet, _SharedFormulaCells, _ExtraStylesCount, the relation tables and the sheet index
    /// fields.
    /// </summary>
    public class XLSXReader
    {
        /// <summary>
        /// Record ids fall in three separate ranges: 1 to 9 for workbook.xml, 101 to 108 for
        /// styles.xml and 1001 to 1015 for sheet parts. One name table can therefore serve every
        /// part, while each dispatch switch acts on its own range and returns 0 for the rest.
        /// </summary>
        const int RECID_WB_SHEETS = 1;
        const int RECID_WB_BOOKVIEWS = 2;
        const int RECID_WB_CALCPR = 3;
        const int RECID_WB_WORKBOOKPR = 4;
        const int RECID_WB_definedNames = 5;
        const int RECID_WB_EXTERNALREFERENCES = 6;
        const int RECID_WB_fileSharing = 7;
        const int RECID_WB_fileVersion = 8;
        const int RECID_WB_workbookProtection = 9;

        const int RECID_ST_numFmts = 101;
        const int RECID_ST_fonts = 102;
        const int RECID_ST_fills = 103;
        const int RECID_ST_borders = 104;
        const int RECID_ST_cellStyleXfs = 105;
        const int RECID_ST_cellXfs = 106;
        const int RECID_ST_cellStyles = 107;
        const int RECID_ST_colors = 108;

        const int RECID_WS_sheetPr = 1001;
        const int RECID_WS_pageSetup = 1002;
        const int RECID_WS_dimension = 1003;

        const int RECID_WS_sheetViews = 1004;
        const int RECID_WS_sheetFormatPr = 1005;
        const int RECID_WS_pageMargins = 1006;
        const int RECID_WS_cols = 1007;
        const int RECID_WS_sheetData = 1008;
        const int RECID_WS_mergeCells = 1009;
        const int RECID_WS_colBreaks = 1010;
        const int RECID_WS_rowBreaks = 1011;
        const int RECID_WS_printOptions = 1012;
        const int RECID_WS_headerFooter = 1013;
        const int RECID_WS_hyperlinks = 1014;
        const int RECID_WS_sheetProtection = 1015;

        /// <summary>
        /// Incremented in Parse_WS_c for each cell that ends up holding a compiled formula.
        /// </summary>
        uint _FormulaCellCount;

        XLSXFileReader _FileReader;
        /// <summary>
        /// Set to xlOpenXMLWorkbook by Load only when every step returned a non-negative code;
        /// FileFormat exposes it.
        /// </summary>
        XlFileFormat _fileformat;
        Workbook _book;
        /// <summary>
        /// The sheet being loaded. ParseWorksheets sets it before each part, and every Parse_WS_*
        /// handler writes into it.
        /// </summary>
        Worksheet _sheet;
        /// <summary>
        /// The one open part reader. OpenXMLReader refuses to replace it until CloseXMLReader has
        /// set it back to null, so parts are read strictly one after another.
        /// </summary>
        XmlReader _XMLReader;
        /// <summary>
        /// _WorkbookRelations maps the r:id values in workbook.xml to sheet part targets.
        /// _WorksheetRelations holds the relations of the sheet being loaded, and
        /// Parse_WS_hyperlink resolves its r:id against it.
        /// </summary>
        XLSXRelations _WorkbookRelations;
        XLSXRelations _WorksheetRelations;
        /// <summary>
        /// Set from pageSetUpPr inside sheetPr and copied into PageSetup.FitToPages when pageSetup
        /// is read later in the same part; ParseWorksheet resets it to false for each sheet.
        /// </summary>
        bool _IsFitToPages;
        /// <summary>
        /// Maps a shared formula's si number to the first cell that carried it. The table is per
        /// sheet and is replaced after each sheet part.
        /// </summary>
        Hashtable _SharedFormulaCells;
        /// <summary>
        /// Zero-based tab positions taken from the first workbookView; PostProcess turns them into
        /// 1-based collection indices.
        /// </summary>
        int _ActiveSheetIndex;
        int _FirstSheetIndex;
        /// <summary>
        /// Maps element names to record ids and is filled by InitName2RecID. The part scanners pass
        /// over elements whose names are not in it.
        /// </summary>
        Hashtable _Name2RecID;
        /// <summary>
        /// Highest cellStyleXfs position stored, which is count - 1 when all entries are read.
        /// Every cell-level xf index above 0 from the file is shifted by 20 plus this value. With
        /// three cell style xfs it is 2, so cellXfs entry 1 and a cell s of 1 both map to slot 23.
        /// </summary>
        int _ExtraStylesCount;

        /// <summary>
        /// The static Open helpers read this only when Open returned 0.
        /// </summary>
        internal XlFileFormat FileFormat
        { 
            get 
            {
                return _fileformat;
            } 
        }


        /// <summary>
        /// Parses one A1-style cell reference into zero-based row and column and returns whether it
        /// is valid; a '$' may come before the column and before the row. Types 1 and 2 let a range
        /// end leave out the column or the row. A missing row gives 0 for a top-left end and
        /// 1048575 for a bottom-right end, and a missing column gives 0 or 16383 in the same way.
        /// For example 'B3' gives row 2, column 1.
        /// </summary>
        public static bool ST_CellRef2RowCol(int celltype, string cellref, out int row, out int col )
        {
            //Values for celltype:
            // 0 = LetterNumber
            // 1 = TopLeftCellRef
            // 2 = BottomRightCellRef
            char ch;
            int rowNumber = 0;
            int colNumber = 0;
            int len = cellref.Length;
            int p = 0;
            // State is -1 once the reference is invalid and 1 while parsing normally. It is 2
            // after a bottom-right end with no column letters has been given the last column.
            int State = 1;
            col = 0;
            row = 0;
            // An empty string fails at once, and both outputs stay 0.
            if (len <= 0) State = -1;

            if (State >= 0)
            {
                // A leading '$' marks an absolute column and is skipped; a lone '$' is invalid.
                if (cellref[p] == '$')
                {
                    p++;
                    if (p >= len) State = -1;
                }
            }

            if (State == 1)
            {
                ch = cellref[p];
                if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'))
                {
                    while (p < len)
                    {
                        // The bound check runs before each letter is added, so the value can pass
                        // 16384 by one step before the range test below rejects it. 'XFD' gives
                        // 24*676 + 6*26 + 4 = 16384, the largest accepted value, which becomes
                        // column 16383.
                        if (colNumber > 16384) break;
                        ch = cellref[p];
                        if (ch >= 'A' && ch <= 'Z')
                        {
                            colNumber = ((colNumber * 26) + (ch - 'A') + 1);
                        }
                        else if (ch >= 'a' && ch <= 'z')
                        {
                            colNumber = ((colNumber * 26) + (ch - 'a') + 1);
                        }
                        else
                        {
                            break;
                        }
                        p++;
                    } //while
                    // Letters count from 1, so 'A' gives 1, which is lowered here to the
                    // zero-based column 0.
                    if (colNumber <= 0 || colNumber > 16384) State = -1;
                    else
                        colNumber--;
                }
                else if (ch >= '0' && ch <= '9')
                {
                    // Column name is empty
                    if (celltype == 0)
                    {
                        // A reference that starts with a digit has no column. Type 0 rejects it,
                        // type 1 keeps column 0 and type 2 takes the last column, so the range
                        // '3:5' spans every column.
                        State = -1;
                    }
                    else if (celltype == 2)
                    {
                        // State 2 skips the '$' check below, which a reference starting with a
                        // digit does not need.
                        State = 2;
                        colNumber = 16384 - 1;
                    }
                }
                else
                {
                    State = -1;
                }
            } //if (state == 1)

            if (State == 1)
            {
                if (p < len)
                {
                    // A second '$' marks an absolute row; a reference that ends right after it is
                    // invalid.
                    if (cellref[p] == '$')
                    {
                        p++;
                        if (p >= len) State = -1;
                    }
                }
            }

            if (State > 0)
            {
                // No row digits remain, as in each end of 'A:C'. Type 0 fails, type 1 keeps row 0
                // and type 2 takes row 1048575, so 'A:C' covers rows 0 to 1048575 of columns 0 to
                // 2.
                if (p >= len)
                {
                    if (celltype == 0)
                    {
                        State = -1;
                    }
                    else if (celltype == 2)
                    {
                        rowNumber = 1048576 - 1;
                    }
                }
                else
                {
                    ch = cellref[p];
                    if (ch >= '0' && ch <= '9')
                    {
                        while (p < len)
                        {
                            // Same bound pattern as for columns: the loop stops once the value is
                            // past 1048576, and the test after the loop rejects it.
                            if (rowNumber > 1048576) break;
                            ch = cellref[p];
                            if (ch >= '0' && ch <= '9')
                            {
                                rowNumber = ((rowNumber * 10) + (ch - '0'));
                            }
                            else
                            {
                                // A letter after the row digits, as in 'A3B', makes the whole
                                // reference invalid.
                                State = -1;
                                break;
                            }
                            p++;
                        }
                        if (rowNumber <= 0 || rowNumber > 1048576) State = -1;
                        else
                            rowNumber--;
                    }
                    // Any character left after the row, or a non-digit where the row should start,
                    // fails the reference.
                    if (p < len) State = -1;
                }
            } //if (state > 0)    

            // The outputs are written only on success, so callers see 0, 0 for an invalid
            // reference.
            if (State > 0)
            {
                col = colNumber;
                row = rowNumber;
            }
            return State > 0;
        }

        /// <summary>
        /// Parses a range such as 'A1:C3' into the zero-based corners (0, 0, 2, 2). The text before
        /// the colon is parsed as a top-left end and the text after it as a bottom-right end. A
        /// single cell such as 'B2' gives equal corners (1, 1, 1, 1). Whole rows or columns work
        /// through the end types, so '2:4' gives rows 1 to 3 and columns 0 to 16383.
        /// </summary>
        bool ST_Ref2RowCols(string Value, out int r1, out int c1, out int r2, out int c2 )
        {
            r2 = 0;
            c2 = 0;
            bool Result;

            int sp = Value.IndexOf(":");
            if (sp >= 0)
            {
                string cs = Value.Substring(0, sp);
                string bcs = Value.Substring(sp + 1);
                Result = ST_CellRef2RowCol(1, cs, out r1, out c1 );
                if (Result) Result = ST_CellRef2RowCol(2, bcs, out r2, out c2 );
            }
            else
            {
                Result = ST_CellRef2RowCol(0, Value, out r1, out c1 );
                if (Result)
                {
                    r2 = r1;
                    c2 = c1;
                }
            }
            return Result;
        }




        /// <summary>
        /// Static entry point for a file path. It builds a reader for ABook and loads the package,
        /// returning Open's code: 0 on success, negative on failure. FileFormat is set to
        /// xlOpenXMLWorkbook only on a 0 result and otherwise stays xlNormal.
        /// </summary>
        public static int OpenXLSXFile(Workbook ABook, string FileName, string Password, out XlFileFormat FileFormat)
        {
            FileFormat = XlFileFormat.xlNormal;
            int Result;
            XLSXReader XLSX = new XLSXReader(ABook, Password);
            try
            {
                Result = XLSX.Open(FileName);
                if (Result == 0)
                {
                    FileFormat = XLSX.FileFormat;
                }
            }
            finally
            {
                XLSX = null;
            }
            return Result;
        }

        /// <summary>
        /// Same as OpenXLSXFile, but reads the package from a stream.
        /// </summary>
        public static int OpenXLSXStream(Workbook ABook, Stream AStream, string Password, out XlFileFormat FileFormat)
        {
            FileFormat = XlFileFormat.xlNormal;
            int Result;
            XLSXReader XLSX = new XLSXReader(ABook, Password);
            try
            {
                Result = XLSX.Open(AStream);
                if (Result == 0) FileFormat = XLSX.FileFormat;
            }
            finally
            {
                XLSX = null;
            }
            return Result;
        }

        /// <summary>
        /// Creates the empty relation tables, the name table and the shared formula table. The name
        /// table is filled later by Load, not here.
        /// </summary>
        public XLSXReader(Workbook ABook, string Password)
        {
            _FileReader = new XLSXFileReader();
            _WorkbookRelations = new XLSXRelations();
            _WorksheetRelations = new XLSXRelations();
            _book = ABook;
            _Name2RecID = new Hashtable();
            _ActiveSheetIndex = 0;
            _FirstSheetIndex = 0;
            _SharedFormulaCells = new Hashtable();
        }

        /// <summary>
        /// Any exception while opening the archive or loading becomes -1. This covers malformed
        /// XML, a missing required part or attribute, and a failed number conversion.
        /// </summary>
        public int Open(string FileName)
        {
            try
            {
                _FileReader.OpenArchive(FileName);
                return Load();
            }
            catch
            {
                return -1;
            }
        }

        public int Open(Stream AStream)
        {
            try
            {
                _FileReader.OpenArchive(AStream);
                return Load();
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Fills the shared name table. Keys are set through the indexer, which overwrites them, so
        /// calling this on every Load does not fail on duplicates.
        /// </summary>
        void InitName2RecID()
        {
            _Name2RecID["sheets"] = RECID_WB_SHEETS;
            _Name2RecID["bookViews"] = RECID_WB_BOOKVIEWS;
            _Name2RecID["calcPr"] = RECID_WB_CALCPR;
            _Name2RecID["workbookPr"] = RECID_WB_WORKBOOKPR;
            _Name2RecID["definedNames"] = RECID_WB_definedNames;
            _Name2RecID["externalReferences"] = RECID_WB_EXTERNALREFERENCES;
            _Name2RecID["fileSharing"] = RECID_WB_fileSharing;
            _Name2RecID["fileVersion"] = RECID_WB_fileVersion;
            _Name2RecID["workbookProtection"] = RECID_WB_workbookProtection;

            _Name2RecID["numFmts"] = RECID_ST_numFmts;
            _Name2RecID["fonts"] = RECID_ST_fonts;
            _Name2RecID["fills"] = RECID_ST_fills;
            _Name2RecID["borders"] = RECID_ST_borders;
            _Name2RecID["cellStyleXfs"] = RECID_ST_cellStyleXfs;
            _Name2RecID["cellXfs"] = RECID_ST_cellXfs;
            _Name2RecID["cellStyles"] = RECID_ST_cellStyles;
            _Name2RecID["colors"] = RECID_ST_colors;

            _Name2RecID["sheetPr"] = RECID_WS_sheetPr;
            _Name2RecID["pageSetup"] = RECID_WS_pageSetup;
            _Name2RecID["dimension"] = RECID_WS_dimension;
            
            _Name2RecID["sheetViews"] = RECID_WS_sheetViews;
            _Name2RecID["sheetFormatPr"] = RECID_WS_sheetFormatPr;
            _Name2RecID["pageMargins"] = RECID_WS_pageMargins;
            _Name2RecID["cols"] = RECID_WS_cols;
            _Name2RecID["sheetData"] = RECID_WS_sheetData;
            _Name2RecID["mergeCells"] = RECID_WS_mergeCells;
            _Name2RecID["colBreaks"] = RECID_WS_colBreaks;
            _Name2RecID["rowBreaks"] = RECID_WS_rowBreaks;
            _Name2RecID["printOptions"] = RECID_WS_printOptions;
            _Name2RecID["headerFooter"] = RECID_WS_headerFooter;
            _Name2RecID["hyperlinks"] = RECID_WS_hyperlinks;
            _Name2RecID["sheetProtection"] = RECID_WS_sheetProtection;
        }

        /// <summary>
        /// Runs the load steps in a fixed order; each step runs only when every earlier step
        /// returned a non-negative code.
        /// </summary>
        int Load()
        {
            // Throws rather than returning a code; Open turns the exception into -1.
            if (_book == null) throw new Exception("Workbook is not asssigned");
            _ExtraStylesCount = 0;
            // The book is cleared before any step runs, so after a failed load it holds only what
            // was read before the failure.
            _book.Clear();
            int Result;

            try
            {
                // Formulas compiled during the load use the engine's 2007 settings. The finally
                // block restores the previous settings even when a step throws.
                _book.FormulaEngine.Set2007Settings();
                FillStyleDefault();
                InitName2RecID();
                // Order matters. Styles come first because they set _ExtraStylesCount and the
                // font, fill, border and xf slots that cells refer to. Shared strings are added to
                // the table before any cell refers to them. workbook.xml creates the sheets and
                // their r:id values, which the relations then resolve to parts in ParseWorksheets.
                Result = ParseStyles();
                if (Result >= 0) Result = ParseSST();
                if (Result >= 0) Result = ParseWorkbook();
                if (Result >= 0) Result = ParseWorkbookRels();
                if (Result >= 0) Result = ParseWorksheets();
                if (Result >= 0) Result = PostProcess();
                if (Result >= 0) _fileformat = XlFileFormat.xlOpenXMLWorkbook;
            }
            finally
            {
                _book.FormulaEngine.RestoreSettings();
            }
            return Result;
        }

        /// <summary>
        /// The defaults are written before styles.xml is read, so any slot the file does not set
        /// keeps its default.
        /// </summary>
        void FillStyleDefault()
        {
            _book._XFList.Clear();
            _book._XFList.FillDefault2007();
        }

        /// <summary>
        /// Returns 0 when the part was opened and -1 when OpenXMLFile returned null. It throws if a
        /// part is still open, so each caller closes the reader in a finally block.
        /// </summary>
        int OpenXMLReader(string filename)
        {
            int Result = 0;
            if (_XMLReader != null) throw new Exception("Cannot open other xml reader");
            _XMLReader = _FileReader.OpenXMLFile(filename);
            if ( _XMLReader == null ) Result = -1;
            return Result;
        }

        /// <summary>
        /// Dropping the reference is what allows OpenXMLReader to open the next part.
        /// </summary>
        void CloseXMLReader()
        {
            if (_XMLReader != null) 
            {
                _XMLReader = null;
            }
        }

        /// <summary>
        /// Tests the current node first and then reads forward. It returns true on the first
        /// element with that name and leaves the reader on it; at end of input it returns false.
        /// </summary>
        bool FindTag(string tagname)
        {
            bool Result = false;

            do
            {
                if (_XMLReader.NodeType == XmlNodeType.Element)
                {
                    if (_XMLReader.Name == tagname)
                    {
                        Result = true;
                        break;
                    }
                }
            }
            while (_XMLReader.Read());
            return Result;
        }

        /// <summary>
        /// Returns the joined Text and SignificantWhitespace of all descendants of the current
        /// element, so '&lt;t&gt;a&lt;x&gt;b&lt;/x&gt;&lt;/t&gt;' gives 'ab'. Afterwards the reader
        /// sits on the element's end tag. For an empty element it returns an empty string without
        /// moving, and reaching end of input before the end tag throws. Attributes must be read
        /// before this call because the reader leaves the element.
        /// </summary>
        string ReadContent()
        {
            string Result = "";

            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                int baseloc = _XMLReader.Depth;
                if (_XMLReader.Read() == true)
                {
                    while (baseloc < _XMLReader.Depth)
                    {
                        if (_XMLReader.NodeType == XmlNodeType.Text ||
                            _XMLReader.NodeType == XmlNodeType.SignificantWhitespace)
                        {
                            Result += _XMLReader.Value;
                        }

                        if (_XMLReader.Read() == false)
                            throw new Exception("Unexpected EOF");
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Reads forward to the next start element at any depth, including children of the current
        /// one, and returns false at end of input. The count-driven style loops use it to step from
        /// one entry to the next.
        /// </summary>
        bool ReadToNextElement()
        {
            while (_XMLReader.Read())
            {
                if (_XMLReader.NodeType == XmlNodeType.Element)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Required-attribute form. It throws when the element has no attributes, when the
        /// attribute is absent, or when the value is not an XML integer. The reader is moved back
        /// onto the element so that later attribute reads still work.
        /// </summary>
        int AttrValueAsInt32(string attrname)
        {
            if (_XMLReader.HasAttributes == false) throw new Exception("Current tag doesn't have attributes");
            _XMLReader.MoveToAttribute(attrname);
            // A failed MoveToAttribute leaves the reader on the element, so a name that differs
            // from attrname means the attribute is absent.
            if (_XMLReader.Name != attrname) throw new Exception("Attribute " + attrname + " not found");
            int Result = XmlConvert.ToInt32(_XMLReader.Value);
            _XMLReader.MoveToElement();
            return Result;
        }

        /// <summary>
        /// Returns DefaultValue when the attribute is absent. A present but malformed value still
        /// throws from XmlConvert.
        /// </summary>
        int AttrValueAsInt32(string attrname, int DefaultValue)
        {
            int Result;
            if (_XMLReader.HasAttributes == false)
            {
                Result = DefaultValue;
            }
            else
            {
                bool Found = true;
                try
                {
                    _XMLReader.MoveToAttribute(attrname);
                }
                catch
                {
                    Found = false;
                }
                if (Found)
                {
                    if (_XMLReader.Name != attrname)
                    {
                        Result = DefaultValue;
                    }
                    else
                    {
                        Result = XmlConvert.ToInt32(_XMLReader.Value);
                    }
                    _XMLReader.MoveToElement();
                }
                else
                {
                    Result = DefaultValue;
                }
            }
            return Result;
        }

        /// <summary>
        /// Parses the value as bare hex digits, so 'FFFF0000' gives 0xFFFF0000. A '0x' prefix or
        /// non-hex text throws, and an absent attribute gives DefaultValue.
        /// </summary>
        uint AttrValueAsHex(string attrname, uint DefaultValue)
        {
            uint Result;
            if (_XMLReader.HasAttributes == false)
            {
                Result = DefaultValue;
            }
            else
            {
                bool Found = true;
                try
                {
                    _XMLReader.MoveToAttribute(attrname);
                }
                catch
                {
                    Found = false;
                }
                if (Found)
                {
                    if (_XMLReader.Name != attrname)
                    {
                        Result = DefaultValue;
                    }
                    else
                    {
                        Result = uint.Parse(_XMLReader.Value, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    _XMLReader.MoveToElement();
                }
                else
                {
                    Result = DefaultValue;
                }
            }
            return Result;
        }

        /// <summary>
        /// "1" and "true" yield true. Any other present value yields false.
        /// </summary>
        bool AttrValueAsBoolean(string attrname, bool DefaultValue)
        {
            bool Result;
            if (_XMLReader.HasAttributes == false)
            {
                Result = DefaultValue;
            }
            else
            {
                bool Found = true;
                try
                {
                    _XMLReader.MoveToAttribute(attrname);
                }
                catch
                {
                    Found = false;
                }
                if (Found)
                {
                    if (_XMLReader.Name != attrname)
                    {
                        Result = DefaultValue;
                    }
                    else
                    {
                        Result = (_XMLReader.Value == "1" || _XMLReader.Value == "true");
                    }
                    _XMLReader.MoveToElement();
                }
                else
                {
                    Result = DefaultValue;
                }
            }
            return Result;
        }

        string AttrValueAsString(string attrname)
        {
            if (_XMLReader.HasAttributes == false) throw new Exception("Current tag doesn't have attributes");
            _XMLReader.MoveToAttribute(attrname);
            if (_XMLReader.Name != attrname) throw new Exception("Attribute " + attrname + " not found");
            string Result = _XMLReader.Value;
            _XMLReader.MoveToElement();
            return Result;
        }

        string AttrValueAsString(string attrname, string DefaultValue)
        {
            string Result;
            if (_XMLReader.HasAttributes == false)
            {
                Result = DefaultValue;
            }
            else
            {
                bool Found = true;
                try
                {
                    _XMLReader.MoveToAttribute(attrname);
                }
                catch
                {
                    Found = false;
                }
                if (Found)
                {
                    if (_XMLReader.Name != attrname)
                    {
                        Result = DefaultValue;
                    }
                    else
                    {
                        Result = _XMLReader.Value;
                    }
                    _XMLReader.MoveToElement();
                }
                else
                {
                    Result = DefaultValue;
                }
            }

            return Result;
        }

        /// <summary>
        /// Moves from a start element to its own end tag and leaves the reader there, passing over
        /// each nested non-empty child whole with Skip. An empty element is left where it is.
        /// Handlers call this for elements they do not read, so their scanning loops never see
        /// those elements' descendants.
        /// </summary>
        void MoveToElementEnd()
        {
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                int basedepth = _XMLReader.Depth;
                string basename = _XMLReader.Name;
                bool cycle = true;
                bool skip = false;

                while (cycle)
                {
                    // After Skip the reader already sits on the next node, so that node is tested
                    // without another Read. A Read happens only when no Skip was pending.
                    if (skip) _XMLReader.Skip(); else cycle = _XMLReader.Read();
                    skip = false;
                    if (cycle == false) break;
                    // The end tag is matched by depth and name together, so a nested element with
                    // the same name cannot end the walk.
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && 
                        _XMLReader.Depth == basedepth && _XMLReader.Name == basename)
                    {
                        break;
                    }
                    else
                    {
                        if (_XMLReader.NodeType == XmlNodeType.Element &&
                            _XMLReader.Depth > basedepth && _XMLReader.IsEmptyElement == false)
                            skip = true;
                    }
                } //while (cycle)			
            }
        }

        /// <summary>
        /// Walks from the current node to the end tag of its parent, passing over any later
        /// non-empty siblings whole. Parse_WS_sheetViews calls it while the reader is on
        /// '&lt;/sheetView&gt;', and it lands on '&lt;/sheetViews&gt;'. It does nothing when the
        /// current element is empty.
        /// </summary>
        void MoveToParentElementEnd()
        {
            _XMLReader.MoveToElement();
            int basedepth = _XMLReader.Depth;
            if (_XMLReader.IsEmptyElement == false)
            {
                bool cycle = true;
                bool skip = false;

                while (cycle)
                {
                    if (skip) _XMLReader.Skip(); else cycle = _XMLReader.Read();
                    skip = false;
                    if (cycle == false) break;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && _XMLReader.Depth < basedepth)
                    {
                        break;
                    }
                    else
                    {
                        if (_XMLReader.NodeType == XmlNodeType.Element &&
                            _XMLReader.Depth >= basedepth && _XMLReader.IsEmptyElement == false)
                            skip = true;
                    }
                } //while (cycle)			
            }
        }

        /// <summary>
        /// Required form using XmlConvert's invariant number syntax; it throws on a missing
        /// attribute or a malformed number.
        /// </summary>
        double AttrValueAsDouble(string attrname)
        {
            if (_XMLReader.HasAttributes == false) throw new Exception("Current tag doesn't have attributes");
            _XMLReader.MoveToAttribute(attrname);
            if (_XMLReader.Name != attrname) throw new Exception("Attribute " + attrname + " not found");
            double Result = XmlConvert.ToDouble(_XMLReader.Value);
            _XMLReader.MoveToElement();
            return Result;
        }

        double AttrValueAsDouble(string attrname, double DefaultValue)
        {
            double Result;
            if (_XMLReader.HasAttributes == false)
            {
                Result = DefaultValue;
            }
            else
            {
                bool Found = true;
                try
                {
                    _XMLReader.MoveToAttribute(attrname);
                }
                catch
                {
                    Found = false;
                }
                if (Found)
                {
                    if (_XMLReader.Name != attrname)
                    {
                        Result = DefaultValue;
                    }
                    else
                    {
                        Result = XmlConvert.ToDouble(_XMLReader.Value);
                    }
                    _XMLReader.MoveToElement();
                }
                else
                {
                    Result = DefaultValue;
                }
            }
            return Result;
        }

        /// <summary>
        /// Starts a fresh si table. It is called after each sheet part because si numbers are
        /// unique only within one sheet.
        /// </summary>
        void SharedFormulaCellsClear()
        {
            _SharedFormulaCells = null;
            _SharedFormulaCells = new Hashtable();
        }


        //*************** Shared string table **************//

        int ParseSST()
        {
            int Result;

            try
            {
                try
                {
                    // A missing shared strings part is not treated as an error: if opening throws,
                    // the method returns 0 with the table empty, and the finally block still runs.
                    // A -1 from OpenXMLReader is returned unchanged and stops Load.
                    Result = OpenXMLReader("/xl/sharedStrings.xml");
                }
                catch
                {
                    Result = 0;
                    return Result;
                }

                if (Result == 0)
                {
                    if (FindTag("sst") == false)
                    {
                        throw new Exception("ParseSST: 'sst' tag not found!");
                    }

                    // uniqueCount is required and sets how many si items are read; items are added
                    // to the book's table in file order. A value of 0 or less reads nothing.
                    int count = AttrValueAsInt32("uniqueCount");
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // Fewer si elements than uniqueCount throws, and Open then returns -1.
                            // FindTag searches forward from wherever the previous item left the
                            // reader.
                            if (FindTag("si") == false) throw new Exception("ParseSST: 'si' tag not found!");
                            Result = Parse_sst_item_rtf(i);
                            if (Result != 0) break;
                        }
                    }
                }
            }
            finally
            {
                CloseXMLReader();
            }
            return Result;
        }

        int Parse_sst_item(int i)
        {
            string Text;
            Text = ReadContent();
            return 1;
        }

        /// <summary>
        /// Builds one string item from plain text and rich text runs. Text outside any run, or in a
        /// run without rPr, is appended with font -1. Run text uses the font index from rPr.
        /// Carriage returns are removed; phonetic readings (rPh) are skipped. Ends on &lt;/si&gt;.
        /// For an empty &lt;si/&gt; the reader moves one node on.
        /// </summary>
        int Parse_sst_item_rtf(int i)
        {
            SSTItem sitem;
            sitem = new SSTItem(String.Empty);
            string tagname, Text;
            bool cycle = false;
            int Result = 0;
            // The font is reset at the start and at the end of every run, so one run's font never
            // applies to text that follows the run.
            int currentfont = -1;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (!cycle)
                {
                    if (_XMLReader.Read() == false) break;
                    tagname = _XMLReader.Name;
                    switch (_XMLReader.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            if (tagname == "r")
                            {
                                currentfont = -1;
                            }
                            else if (tagname == "si")
                            {
                                cycle = true;
                            }
                            break;
                        case XmlNodeType.Element:
                            if (tagname == "t")
                            {
                                Text = ReadContent();
                                Text = Text.Replace("\r", String.Empty);
                                sitem.Append(Text, currentfont);
                            }
                            else if (tagname == "r")
                            {
                                currentfont = -1;
                            }
                            else if (tagname == "rPr")
                            {
                                currentfont = Parse_rPr();
                            }
                            else if (tagname == "rPh")
                            {
                                // MoveToElementEnd leaves the reader on '</rPh>', so the t
                                // elements inside it never reach the 't' branch.
                                MoveToElementEnd();
                            }
                            break;
                    }
                }
            }
            else
            {
                // FindTag tests the current node before reading. Without this step, the next
                // search would match the same empty si again.
                _XMLReader.Read();
            }
            if (Result == 0) 
            {
                sitem.DecRefCount();
                _book.SST.InternalAddItem(sitem);
            }
            return Result;
        }

        /// <summary>
        /// Builds a FontValue for one rich text run from the children of rPr, read up to
        /// '&lt;/rPr&gt;'. It starts from fixed defaults (Calibri, size 11, family 0, colour index
        /// 32767) and returns the index that the book's font list gives the value through NewValue.
        /// Flag elements such as '&lt;b/&gt;' with no val count as on, and '&lt;u/&gt;' with no val
        /// means single underline. rFont, sz, family and charset need a val attribute, or the read
        /// throws.
        /// </summary>
        int Parse_rPr()
        {
            int Result = -1;
            string s;
            FontValue f = new FontValue();
            f.FontName = "Calibri";
            f.Size = 11;
            f.Family = 0;
            f.Color.Assign(ColorType.ColorIndex, 32767u, 0);

            while( _XMLReader.Read())
            {
                string stag = _XMLReader.Name;
                if( _XMLReader.NodeType == XmlNodeType.EndElement && stag == "rPr")
                {
                    break;
                }
                if(_XMLReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if( stag == "rFont")
                    f.FontName = AttrValueAsString("val");
                else if( stag == "sz")
                    f.Size = (float)AttrValueAsDouble("val");
                else if( stag == "family")
                    f.Family = (byte)AttrValueAsInt32("val");
                else if( stag == "b")
                    f.Bold = AttrValueAsBoolean("val", true);
                else if( stag == "i")
                    f.Italic = AttrValueAsBoolean("val", true);
                else if( stag == "charset")
                    f.Charset = (byte)AttrValueAsInt32("val");
                else if ( stag == "color" )
                {
                    Parse_color( f.Color, 0x7FFF);
                }
                else if( stag == "vertAlign")
                {                    
                    // Only subscript and superscript set a flag; baseline or any other value
                    // leaves both off.
                    s = AttrValueAsString("val", "baseline");
                    if( s == "subscript" ) f.Subscript = true;
                    else if (s == "superscript") f.Superscript = true;
                }
                else if( stag == "outline")
                    f.OutlineFont = AttrValueAsBoolean("val", true);
                else if( stag == "shadow")
                    f.Shadow = AttrValueAsBoolean("val", true);
                else if( stag == "strike")
                    f.Strikethrough = AttrValueAsBoolean("val", true );
                else if( stag == "u")
                {
                    s = AttrValueAsString("val", "single");
                    if( s=="none") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleNone;
                    else if( s=="double") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleDouble;
                    else if( s=="doubleAccounting") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                    else if( s=="single") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleSingle;
                    else if( s== "singleAccounting") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                }
            }
            Result = _book._XFList.Fonts.NewValue(f);
            return Result;
        }


        //*************** Workbook ************//
        int ParseWorkbook()
        {
            string tagname;
            int inrecid = 0;
            int Result;

            try
            {
                // workbook.xml is required, and a failed open throws, which Open turns into -1.
                // Every element in the part is scanned, and those whose names are in _Name2RecID
                // are dispatched. The code returned is that of the last record dispatched.
                Result = OpenXMLReader("/xl/workbook.xml");
                if (Result != 0) throw new Exception("Can't to open /xl/workbook.xml");
                while(_XMLReader.Read())
                {
                    if( _XMLReader.NodeType != XmlNodeType.Element ) continue;
                    tagname = _XMLReader.Name;
                    inrecid = _Name2RecID.Contains(tagname) ? (int)_Name2RecID[tagname] : 0;
                    if( inrecid > 0) Result = ParseWorkbookRecord(inrecid);
                }
            }
            finally
            {
                CloseXMLReader();
            }
            return Result;
        }

        /// <summary>
        /// Scans one sheet part the same way as ParseWorkbook, dispatching known elements to the
        /// Parse_WS_* handlers, which write into _sheet. Handlers rely on document order within the
        /// part; for example, the fit-to-page flag read in sheetPr is picked up by a later
        /// pageSetup.
        /// </summary>
        int ParseWorksheet(string fname)
        {
            string tagname;
            int inrecid = 0, Result;
            try
            {
                Result = OpenXMLReader(fname);
                if (Result != 0) throw new Exception("Can't to open " + fname);
                // Reset for each sheet so that a fitToPage flag from one sheet does not carry into
                // the next.
                _IsFitToPages = false;

                while( _XMLReader.Read() )
                {
                    if( _XMLReader.NodeType != XmlNodeType.Element ) continue;

                    tagname = _XMLReader.Name;
                    inrecid = _Name2RecID.Contains(tagname) ? (int)_Name2RecID[tagname] : 0;
                    
                    if (inrecid > 0)
                    {
                        Result = ParseWorksheetRecord(inrecid);
                    }
                }  // while
            } // try
            finally
            {
                CloseXMLReader();
                // Runs even when the sheet throws, so the next sheet starts with an empty si
                // table.
                SharedFormulaCellsClear();
            }
            return Result;
        }

        /// <summary>
        /// Sheets are 1-based in the collection and visited in workbook order. A Target such as
        /// "worksheets/sheet1.xml" gives the relations part "/xl/worksheets/_rels/sheet1.xml.rels";
        /// the 11 characters cut are "worksheets/". The Target is taken as relative to /xl/; an
        /// absolute one such as "/xl/worksheets/sheet1.xml" first has "/xl/" cut. A sheet whose
        /// r:id has no relation stays empty.
        /// </summary>
        int ParseWorksheets()
        {
            int Result = 0;
            int wb_sc = _book.Worksheets.Count;

            if (wb_sc > 0)
            {
                string rid, fname, target, relname;
                for (int i = 1; i <= wb_sc; i++)	//порядок листов
                {
                    // The handlers for this sheet work on this field. The sheet at position i was
                    // created by Parse_WB_SHEETS from the i-th sheet entry.
                    _sheet = _book.Worksheets[i];
                    rid = _sheet._Rid;
                    if (_WorkbookRelations.Exists(rid))
                    {
                        target = _WorkbookRelations.ById(rid).Target;
                        if (target.IndexOf("/xl/") == 0) target = target.Substring(4);
                        if (target.IndexOf("worksheets/") == 0)
                        {
                            relname = "/xl/worksheets/_rels/" + target.Substring(11) + ".rels";
                            // Its return code is not checked; whatever it returns, the sheet part
                            // itself is read next.
                            ParseWorksheetRels(relname);
                        }
                        fname = "/xl/" + target;
                        Result = ParseWorksheet(fname);
                    }
                    // A negative code stops the loop, so later sheets stay empty and Load skips
                    // PostProcess.
                    if (Result < 0)
                    {
                        break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Clears rel and adds one entry for each Relationship element in the part. Id, Type and
        /// Target are required, so a relationship missing any of them throws.
        /// </summary>
        int ParseRelations(XLSXRelations rel)
        {
            int Result = 0;
            string tag, id, type, target;
            if (rel.Count > 0) rel.Clear();
            while (_XMLReader.Read())
            {
                if (_XMLReader.NodeType != XmlNodeType.Element) continue;
                tag = _XMLReader.Name;
                if (tag == "Relationship")
                {
                    id = AttrValueAsString("Id");
                    type = AttrValueAsString("Type");
                    target = AttrValueAsString("Target");
                    rel.Add(id, type, target);
                }
            }
            return Result;
        }

        /// <summary>
        /// The workbook relations part is required, and a failed open throws.
        /// </summary>
        int ParseWorkbookRels()
        {
            int Result;
            try
            {
                Result = OpenXMLReader("/xl/_rels/workbook.xml.rels");
                if (Result != 0) throw new Exception("Can't to open /xl/_rels/workbook.xml.rels");
                Result = ParseRelations(_WorkbookRelations);
            }
            finally
            {
                CloseXMLReader();
            }
            return Result;
        }

        /// <summary>
        /// An exception while opening this sheet's relations part becomes -1, and ParseRelations is
        /// not called.
        /// </summary>
        int ParseWorksheetRels(string fname)
        {
            int Result;
            try
            {
                try
                {
                    Result = OpenXMLReader(fname);
                }
                catch
                {
                    Result = -1;
                }
                if (Result == 0)
                {
                    Result = ParseRelations(_WorksheetRelations);
                }
            }
            finally
            {
                CloseXMLReader();
            }
            return Result;
        }

        //*************** Styles ************//
        int ParseStyles()
        {
            int inrecid = 0;
            int Result;

            try
            {
                // styles.xml is required, and a failed open throws. Sections are handled in
                // document order. Parse_ST_xf needs cellStyleXfs read before cellXfs so that
                // _ExtraStylesCount is final when cell xfs are placed.
                Result = OpenXMLReader("/xl/styles.xml");
                if (Result != 0) throw new Exception("Can't to open /xl/styles.xml");
                while (_XMLReader.Read())
                {
                    if (_XMLReader.NodeType != XmlNodeType.Element) continue;
                    string c = _XMLReader.Name;

                    if (_Name2RecID.Contains(c))
                    {
                        inrecid = (int)_Name2RecID[c];
                        if (inrecid > 0)
                        {
                            Result = ParseStylesRecord(inrecid);
                        }
                    }
                } // while
            }
            finally
            {
                CloseXMLReader();
            }
            return Result;
        }

        /// <summary>
        /// Dispatches workbook-range ids. Any other id falls through and gives 0, so sheet or style
        /// element names found in workbook.xml are passed over.
        /// </summary>
        int ParseWorkbookRecord(int recid)
        {
            int Result = 0;

            switch (recid)
            {
                case RECID_WB_SHEETS: Result = Parse_WB_SHEETS(); break;
                case RECID_WB_BOOKVIEWS: Result = Parse_WB_BOOKVIEWS(); break;
                case RECID_WB_CALCPR: Result = Parse_WB_CALCPR(); break;
                case RECID_WB_WORKBOOKPR: Result = Parse_WB_WORKBOOKPR(); break;
                case RECID_WB_EXTERNALREFERENCES: Result = Parse_WB_EXTERNALREFERENCES(); break;
                case RECID_WB_fileSharing: Result = Parse_WB_fileSharing(); break;
                case RECID_WB_fileVersion: Result = Parse_WB_fileVersion(); break;
                case RECID_WB_definedNames: Result = Parse_WB_definedNames(); break;
                case RECID_WB_workbookProtection: Result = Parse_WB_workbookProtection(); break;
            }
            return Result;
        }

        /// <summary>
        /// Dispatches sheet-range ids; ids from the other ranges give 0.
        /// </summary>
        int ParseWorksheetRecord(int recid)
        {
            int Result = 0;
            switch (recid)
            {
                case RECID_WS_sheetPr: Result = Parse_WS_sheetPr(); break;
                case RECID_WS_pageSetup: Result = Parse_WS_pageSetup(); break;
                case RECID_WS_dimension: Result = Parse_WS_dimension(); break;

                case RECID_WS_sheetViews: Result = Parse_WS_sheetViews(); break;
                case RECID_WS_sheetFormatPr: Result = Parse_WS_sheetFormatPr(); break;
                case RECID_WS_pageMargins: Result = Parse_WS_pageMargins(); break;
                case RECID_WS_cols: Result = Parse_WS_cols(); break;
                case RECID_WS_sheetData: Result = Parse_WS_sheetData(); break;
                case RECID_WS_mergeCells: Result = Parse_WS_mergeCells(); break;
                case RECID_WS_colBreaks: Result = Parse_WS_colBreaks(); break;
                case RECID_WS_rowBreaks: Result = Parse_WS_rowBreaks(); break;
                case RECID_WS_printOptions: Result = Parse_WS_printOptions(); break;
                case RECID_WS_headerFooter: Result = Parse_WS_headerFooter(); break;
                case RECID_WS_hyperlinks: Result = Parse_WS_hyperlinks(); break;
                case RECID_WS_sheetProtection: Result = Parse_WS_sheetProtection(); break;
            }
            return Result;
        }

        /// <summary>
        /// A missing refMode or 'A1' gives A1 style; any other value gives R1C1.
        /// </summary>
        int Parse_WB_CALCPR()
        {
            if (AttrValueAsString("refMode", "A1") == "A1")
            {
                _book.ReferenceStyle = XlReferenceStyle.xlA1;
            }
            else
            {
                _book.ReferenceStyle = XlReferenceStyle.xlR1C1;
            }
            return 0;
        }

        /// <summary>
        /// Adds one worksheet for each sheet element, in document order. name and r:id are required
        /// and throw when missing, and state defaults to visible.
        /// </summary>
        int Parse_WB_SHEETS()
        {
            int Result = 0;

            if (_XMLReader.IsEmptyElement == false)
            {
                int basedepth = _XMLReader.Depth;
                // The loop runs until the reader is back at the depth of '<sheets>', which is its
                // end tag. A 'continue' in a do-while still evaluates that test.
                do
                {
                    if (_XMLReader.Read() == false) break;
                    if (_XMLReader.NodeType != XmlNodeType.Element) continue;
                    if (_XMLReader.Name == "sheet")
                    {
                        string sh = AttrValueAsString("name");
                        Worksheet ws = _book.Worksheets.Add();
                        ws.Name = sh;

                        string shstate = AttrValueAsString("state", "visible");
                        ws._Rid = AttrValueAsString("r:id");
                        if (shstate == "hidden")
                            ws.Visible = XlSheetVisibility.xlSheetHidden;
                        else if (shstate == "veryHidden")
                            ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
                        else
                            ws.Visible = XlSheetVisibility.xlSheetVisible;
                    }
                }
                while (basedepth < _XMLReader.Depth);
            }
            return Result;
        }

        /// <summary>
        /// Looks only at the first element after '&lt;bookViews&gt;'. If it is a workbookView, its
        /// activeTab and firstSheet are kept for PostProcess; both are zero-based and default to 0.
        /// </summary>
        int Parse_WB_BOOKVIEWS()
        {
            ReadToNextElement();

            if (_XMLReader.Name == "workbookView")
            {
                _ActiveSheetIndex = AttrValueAsInt32("activeTab", 0);
                _FirstSheetIndex = AttrValueAsInt32("firstSheet", 0);
            }
            return 0;
        }

        /// <summary>
        /// A missing or false date1904 gives 0; '1' or 'true' gives 1.
        /// </summary>
        int Parse_WB_WORKBOOKPR()
        {
            _book._1904 = (ushort)(AttrValueAsBoolean("date1904", false) ? 1 : 0);
            return 0;
        }

        /// <summary>
        /// Converts the zero-based tab positions to 1-based indices; firstSheet 0 gives
        /// SetFirstSheet(1). With three sheets, activeTab 2 activates Worksheets[3], while
        /// activeTab 3 or more activates nothing.
        /// </summary>
        int PostProcess()
        {
            int Result = 0;
            _book.Worksheets.SetFirstSheet(_FirstSheetIndex + 1);
            if (_ActiveSheetIndex < _book.Worksheets.Count) _book.Worksheets[_ActiveSheetIndex + 1].Activate();
            return Result;
        }

        int Parse_WB_EXTERNALREFERENCES()
        {
           return 0;
        }

        int Parse_WB_fileSharing()
        {
            return 0;
        }

        int Parse_WB_fileVersion()
        {
            return 0;
        }

        /// <summary>
        /// Reads each definedName up to '&lt;/definedNames&gt;' and passes over other children
        /// whole. The code returned is that of the last definedName.
        /// </summary>
        int Parse_WB_definedNames()
        {
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string tag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && tag == "definedNames")
                    {
                        break;
                    }
                    if( _XMLReader.NodeType != XmlNodeType.Element ) continue;
                    if (tag == "definedName")
                    {
                        Result = Parse_WB_definedName();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// A non-empty workbookPassword is parsed as at most four hex digits and passed to
        /// ProtectEncode; 'CC1A' gives 0xCC1A after the cast from short to ushort. The book is
        /// marked protected only when lockStructure or lockWindows is set, so a password alone does
        /// not protect it.
        /// </summary>
        int Parse_WB_workbookProtection()
        {
            int Result = 0;
            string pw = AttrValueAsString("workbookPassword", "");
            ushort Value;
            if (pw != "")
            {
                Value = (ushort)short.Parse(pw, System.Globalization.NumberStyles.AllowHexSpecifier);
                _book.protect.ProtectEncode(Value);
            }
            bool lockStruct = AttrValueAsBoolean("lockStructure", false);
            bool lockWin = AttrValueAsBoolean("lockWindows", false);
            if (lockStruct || lockWin)
                _book.protect.SetProtected(true);
            return Result;
        }

        /// <summary>
        /// Turns one definedName into a print area, print titles, or a workbook or sheet name. All
        /// attributes are read before ReadContent because that call moves the reader to
        /// '&lt;/definedName&gt;'.
        /// </summary>
        int Parse_WB_definedName()
        {
            int Result = 0;
            int p, r1, c1, r2, c2;
            bool isFunction = AttrValueAsBoolean("function", false);
            bool isHidden = AttrValueAsBoolean("hidden", false);
            int localSheetId = AttrValueAsInt32("localSheetId", -1);
            string name = AttrValueAsString("name", "");
            string content = ReadContent();
            if (name.IndexOf("_xlnm.") == 0)
            {
                if (name == "_xlnm.Print_Area")
                {
                    // Only the first area is kept. For 'Sheet1!$A$1:$D$20,Sheet1!$F$1:$G$5', the
                    // text after the first '!' is cut at the first ',' to '$A$1:$D$20'. That
                    // parses to rows 0 to 19 and columns 0 to 3 and becomes SetPrintArea(1, 1, 20,
                    // 4) on sheet localSheetId + 1.
                    p = content.IndexOf("!");
                    if (p >= 0)
                    {
                        content = content.Substring(p + 1);
                    }
                    p = content.IndexOf(",");
                    if (p >= 0)
                    {
                        content = content.Substring(0, p);
                    }
                    // A print area without localSheetId, or one whose range does not parse, is not
                    // applied.
                    if (localSheetId >= 0)
                    {
                        if (ST_Ref2RowCols( content, out r1, out c1, out r2, out c2 ))
                        {
							_book.Worksheets[localSheetId + 1].PageSetup.SetPrintArea(r1+1, c1+1, r2+1, c2+1);
                        }
                    }
                }

                if (name == "_xlnm.Print_Titles")
                {
					// The titles text is passed on whole, including any sheet prefix.
					_book.Worksheets[localSheetId+1].PageSetup.SetPrintTitles(content);
                }
            }
            else
            {
                // Names flagged as functions are not added.
                if (isFunction) 
                {
                } // Пользовательские функции не поддерживаем
                else
                {
                    // The stored text gets a leading '=', so 'Sheet1!$A$1' becomes '=Sheet1!$A$1'.
                    // A name with empty content is not added.
                    if(content != "") content = '=' + content;
							
                    if (content != "")
                    {
                        // localSheetId is zero-based, so 0 adds the name to Worksheets[1]; without
                        // localSheetId the name goes to the workbook. The third argument is true
                        // for names that are not hidden.
                        if (localSheetId >= 0)
                        {
                            _book.Worksheets[localSheetId + 1].Names.Add(name, content, !isHidden);
                        }
                        else
                        {
                            _book.Names.Add(name, content, !isHidden);
                        }
                    }
                }
            }            
            return Result;
        }

        //*************** Styles records ************//

        int ParseStylesRecord(int recid)
        {
            // Dispatches style-range ids; any other id gives 0.
            int Result = 0;

            switch (recid)
            {
                case RECID_ST_numFmts: Result = Parse_ST_numFmts(); break;
                case RECID_ST_fonts: Result = Parse_ST_fonts();		break;
                case RECID_ST_fills: Result = Parse_ST_fills(); break;
                case RECID_ST_borders: Result = Parse_ST_borders(); break;
                case RECID_ST_cellStyleXfs: Result = Parse_ST_cellStyleXfs(); break;
                case RECID_ST_cellXfs: Result = Parse_ST_cellXfs(); break;
                case RECID_ST_cellStyles: Result = Parse_ST_cellStyles(); break;
                case RECID_ST_colors: Result = Parse_ST_colors(); break;
            }
            return Result;
        }

        /// <summary>
        /// Reads exactly count numFmt entries and stores each format code under its numFmtId.
        /// Parse_ST_xf keeps numFmtId unshifted, so xf entries use the same ids. If an entry is
        /// missing, or another element comes first, the method returns -1.
        /// </summary>
        int Parse_ST_numFmts()
        {
            int Result = 0;
            int count = AttrValueAsInt32("count");
            for (int i = 1; i <= count; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "numFmt")
                {
                    Result = -1;
                    break;
                }
                int id = AttrValueAsInt32("numFmtId");
                string fmt = AttrValueAsString("formatCode");
                _book._XFList.numformats[id] = fmt;
            }
            return Result;
        }

        /// <summary>
        /// Reads count font entries in order and passes each zero-based position to Parse_ST_font,
        /// which chooses the slot. A missing or different element gives -1.
        /// </summary>
        int Parse_ST_fonts()
        {
            int Result = 0;
            int addfontindex = 0;
            int count = AttrValueAsInt32("count");

            for (int i = 1; i <= count; i++)
            {
                if (ReadToNextElement() == false) 
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "font")
                {
                    Result = -1;
                    break;
                }
                Result = Parse_ST_font(addfontindex);
                addfontindex++;
                if (Result != 0)
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Fills c from the current colour element using the first of indexed, rgb and theme that
        /// is present. An element with none of them gets autocolorindex as a colour index. The
        /// reader stays on the colour element, so the caller's loop goes on from there. It returns
        /// 0 in every case.
        /// </summary>
        int Parse_color(StyleColor c, int autocolorindex)
        {
            int colorindex = autocolorindex;
            ColorType coltype = ColorType.ColorIndex;
            if (_XMLReader.GetAttribute("indexed") != null)
            {
                colorindex = AttrValueAsInt32("indexed");
                coltype = ColorType.ColorIndex;
            }
            else if (_XMLReader.GetAttribute("rgb") != null)
            {
                string sAARRGGBB = AttrValueAsString("rgb");
                // The 'AARRGGBB' text is parsed as hex and masked to its low 24 bits, so
                // 'FF1F497D' gives 0x1F497D and the alpha byte is dropped.
                colorindex = int.Parse(sAARRGGBB, System.Globalization.NumberStyles.AllowHexSpecifier) & 0xFFFFFF;
                coltype = ColorType.RGBValue;
            }
            else if (_XMLReader.GetAttribute("theme") != null)
            {
                colorindex = AttrValueAsInt32("theme");
                coltype = ColorType.ThemeIndex;
            }
            // tint defaults to 0 when absent and is stored with every kind of colour.
            double tint = AttrValueAsDouble("tint", 0.0);
            c.Assign(coltype, (uint)colorindex, tint);
            
            return 0;
        }

        //< font >
        //< sz val = "11" />
        //< color theme = "1" />
        //< name val = "Calibri" />
        //< family val = "2" />
        //< scheme val = "minor" />
        //</ font >

        int Parse_ST_font(int fontindex)
        {
            // Reads one font from its children up to '</font>', with the same defaults and rules
            // as Parse_rPr, except that the face comes from 'name'.
            int Result = 0;
            string s;
            FontValue f = new FontValue();
            f.FontName = "Calibri";
            f.Size = 11;
            f.Family = 0;
            f.Color.Assign (ColorType.ColorIndex, 32767u, 0);
            while (_XMLReader.Read())
            {
                string stag = _XMLReader.Name;
                if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "font")
                {
                    break;
                }
                if (_XMLReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (stag == "name")
                    f.FontName = AttrValueAsString("val");
                else if (stag == "sz")
                    f.Size = (float)AttrValueAsDouble("val");
                else if (stag == "family")
                    f.Family = (byte)AttrValueAsInt32("val");
                else if (stag == "b")
                    f.Bold = AttrValueAsBoolean("val", true);
                else if (stag == "i")
                    f.Italic = AttrValueAsBoolean("val", true);
                else if (stag == "charset")
                    f.Charset = (byte)AttrValueAsInt32("val");
                else if (stag == "color")
                {
                    Parse_color(f.Color, 0x7FFF);
                }
                else if (stag == "vertAlign")
                {
                    s = AttrValueAsString("val", "baseline");
                    if (s == "subscript") f.Subscript = true;
                    else if (s == "superscript") f.Superscript = true;
                }
                else if (stag == "outline")
                    f.OutlineFont = AttrValueAsBoolean("val", true);
                else if (stag == "shadow")
                    f.Shadow = AttrValueAsBoolean("val", true);
                else if (stag == "strike")
                    f.Strikethrough = AttrValueAsBoolean("val", true);
                else if (stag == "u")
                {
                    s = AttrValueAsString("val", "single");
                    if (s == "none") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleNone;
                    else if (s == "double") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleDouble;
                    else if (s == "doubleAccounting") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                    else if (s == "single") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleSingle;
                    else if (s == "singleAccounting") f.Underline = (byte)XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                }
            }

            // Font 0 fills slots 0 to 3 with separate clones, and font k above 0 goes to slot k +
            // 3; Parse_ST_xf adds the same 3 to every fontId above 0. Three fonts thus fill slots
            // 0 to 5, and fontId 2 in an xf points at slot 5.
            if (fontindex == 0)
            {
                for (int i = 0; i <= 3; i++)
                {
                    _book._XFList.Fonts[i] = ((FontValue)f.Clone());
                }
                _book._XFList.Fonts.SetKeyIndex(f, 0u);
                f = null;
            }
            else
            {
                _book._XFList.Fonts[fontindex + 3] = f;
            }
            return Result;
        }

        /// <summary>
        /// Reads count fill entries in order. The entry at position k is stored at fill slot k,
        /// unshifted, which matches how Parse_ST_xf keeps fillId.
        /// </summary>
        int Parse_ST_fills()
        {
            int Result = 0;
            int addfillindex = 0;
            int count = AttrValueAsInt32("count");

            for (int i = 1; i <= count; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "fill")
                {
                    Result = -1;
                    break;
                }

                Result = Parse_ST_fill(addfillindex); addfillindex++; if (Result != 0) break;
            }
            return Result;
        }

        /// <summary>
        /// Maps a patternType name to the internal pattern; an unknown name gives PatternNone.
        /// </summary>
        int STPatternTypeToInternalPattern(string st_pattern)
        {
            int Result = (int)ColorPattern.PatternNone;
            if (st_pattern == "none") Result = (int)ColorPattern.PatternNone;
            else if (st_pattern == "solid") Result = (int)ColorPattern.PatternSolid;
            else if (st_pattern == "mediumGray") Result = (int)ColorPattern.PatternMediumGray;
            else if (st_pattern == "darkGray") Result = (int)ColorPattern.PatternDarkGray;
            else if (st_pattern == "lightGray") Result = (int)ColorPattern.PatternLightGray;
            else if (st_pattern == "darkHorizontal") Result = (int)ColorPattern.PatternDarkHorizontal;
            else if (st_pattern == "darkVertical") Result = (int)ColorPattern.PatternDarkVertical;
            else if (st_pattern == "darkDown") Result = (int)ColorPattern.PatternDarkDown;
            else if (st_pattern == "darkUp") Result = (int)ColorPattern.PatternDarkUp;
            else if (st_pattern == "darkGrid") Result = (int)ColorPattern.PatternDarkGrid;
            else if (st_pattern == "darkTrellis") Result = (int)ColorPattern.PatternDarkTrellis;
            else if (st_pattern == "lightHorizontal") Result = (int)ColorPattern.PatternLightHorizontal;
            else if (st_pattern == "lightVertical") Result = (int)ColorPattern.PatternLightVertical;
            else if (st_pattern == "lightDown") Result = (int)ColorPattern.PatternLightDown;
            else if (st_pattern == "lightUp") Result = (int)ColorPattern.PatternLightUp;
            else if (st_pattern == "lightGrid") Result = (int)ColorPattern.PatternLightGrid;
            else if (st_pattern == "lightTrellis") Result = (int)ColorPattern.PatternLightTrellis;
            else if (st_pattern == "gray125") Result = (int)ColorPattern.PatternGray125;
            else if (st_pattern == "gray0625") Result = (int)ColorPattern.PatternGray0625;
            return Result;
        }

        //< fill >
        //< patternFill patternType = "solid" >
        //< fgColor rgb = "FFFCFB03" />
        //< bgColor indexed = "64" />
        //</ patternFill >
        //</ fill >

        int Parse_ST_fill( int fillindex )
        {
            // Reads one fill. Only a patternFill first child is read; any other first child is
            // skipped whole, and the fill is stored with the colours set below. A colour child
            // with no colour attribute takes index 65 for the background and 64 for the
            // foreground, the same values the fill starts with.
            int Result = 0;
            XLSStyleFill f = new XLSStyleFill();
            f.BgColor.Assign(ColorType.ColorIndex, 65u, 0);
            f.FgColor.Assign(ColorType.ColorIndex, 64u, 0);
            ReadToNextElement();
            if( _XMLReader.Name != "patternFill" )
            {
                _XMLReader.Skip();
            }
            else
            {
                // A patternFill without patternType is read as 'none'.
                string pt = AttrValueAsString("patternType", "none");
                f.PatternType = (byte)STPatternTypeToInternalPattern(pt);

            _XMLReader.MoveToElement();
            // For an empty patternFill, one Read moves past it; for a full one, the Read after
            // '</patternFill>' does the same. Parse_ST_fills then finds the next fill with
            // ReadToNextElement.
            if (_XMLReader.IsEmptyElement)
            {
                _XMLReader.Read();
            }
            else
            { 
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if( _XMLReader.NodeType == XmlNodeType.EndElement && stag == "patternFill")
                    {
                        _XMLReader.Read();
                        break;
                    }
                    if(_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if( stag == "bgColor")
                            Parse_color(f.BgColor, 65);
                    else if( stag == "fgColor")
                        Parse_color(f.FgColor, 64);
                }
            }
            } // if fill

            _book._XFList.Fills.SetItem(fillindex, f);
            return Result;
        }

        //< border diagonalUp = "false" diagonalDown = "false">
        //< left />
        //< right />
        //< top />
        //< bottom />
        //< diagonal />
        //</ border >
        int Parse_ST_borders()
        {
            // Same count-driven loop as for fills: border k is stored at border slot k, matching
            // borderId.
            int Result = 0;
            int addborderindex = 0;
            int count = AttrValueAsInt32("count");

            for (int i = 1; i <= count; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "border")
                {
                    Result = -1;
                    break;
                }

                Result = Parse_ST_border(addborderindex); addborderindex++; if (Result != 0) break;
            }

            return Result;
        }

        /// <summary>
        /// Reads one border: the diagonal flags from its own attributes, then a line for each left,
        /// right, top, bottom and diagonal child, up to '&lt;/border&gt;'. Other children, such as
        /// vertical or horizontal, are not read.
        /// </summary>
        int Parse_ST_border(int borderindex)
        {
            int Result = 0;
            XLSStyleBorder b = new XLSStyleBorder();

            b.DiagonalUp = AttrValueAsBoolean("diagonalUp", false);
            b.DiagonalDown = AttrValueAsBoolean("diagonalDown", false);

            while (_XMLReader.Read())
            {
                string stag = _XMLReader.Name;
                if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "border")
                {
                    break;
                }
                if (_XMLReader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (stag == "left")
                    Parse_ST_borderline(b.Left);
                else if (stag == "right")
                    Parse_ST_borderline(b.Right);
                else if (stag == "top")
                    Parse_ST_borderline(b.Top);
                else if (stag == "bottom")
                    Parse_ST_borderline(b.Bottom);
                else if (stag == "diagonal")
                    Parse_ST_borderline(b.Diagonal);
            }
            _book._XFList.Borders.SetItem(borderindex, b);
            return Result;
        }

        /// <summary>
        /// Maps a border style name; an unknown name gives LineNone.
        /// </summary>
        int STBorderStyleToInternal(string st_bstyle)
        {
            int Result = (int)LinearStyle.LineNone;
            if (st_bstyle == "none") Result = (int)LinearStyle.LineNone;
            else if (st_bstyle == "thin") Result = (int)LinearStyle.LineThin;
            else if (st_bstyle == "medium") Result = (int)LinearStyle.LineMedium;
            else if (st_bstyle == "dashed") Result = (int)LinearStyle.LineDashed;
            else if (st_bstyle == "dotted") Result = (int)LinearStyle.LineDotted;
            else if (st_bstyle == "thick") Result = (int)LinearStyle.LineThick;
            else if (st_bstyle == "double") Result = (int)LinearStyle.LineDouble;
            else if (st_bstyle == "hair") Result = (int)LinearStyle.LineHair;
            else if (st_bstyle == "mediumDashed") Result = (int)LinearStyle.LineMediumDashed;
            else if (st_bstyle == "dashDot") Result = (int)LinearStyle.LineDashDot;
            else if (st_bstyle == "mediumDashDot") Result = (int)LinearStyle.LineMediumDashDot;
            else if (st_bstyle == "dashDotDot") Result = (int)LinearStyle.LineDashDotDot;
            else if (st_bstyle == "mediumDashDotDot") Result = (int)LinearStyle.LineMediumDashDotDot;
            else if (st_bstyle == "slantDashDot") Result = (int)LinearStyle.LineSlantDashDot;
            return Result;
        }

        /// <summary>
        /// Maps a horizontal alignment name; an unlisted name gives 0.
        /// </summary>
        int STHorizontalAlignmentToInternal(string Value)
        {
            int Result = 0;
            if (Value == "general") Result = (int)escapement.escGeneral;
            else if (Value == "left") Result = (int)escapement.escLeft;
            else if (Value == "center") Result = (int)escapement.escCenter;
            else if (Value == "right") Result = (int)escapement.escRight;
            else if (Value == "fill") Result = (int)escapement.escFill;
            else if (Value == "justify" ) Result = (int)escapement.escJustify;
            else if (Value == "centerContinuous") Result = (int)escapement.escCenterAcrossSelection; 
            else if (Value == "distributed") Result = (int)escapement.escDistributed;
            return Result;
        }

        int STVerticalAlignmentToInternal(string Value)
        {
            int Result = 2; // def=2 (bottom)
            if (Value == "top") Result = (int)vescapement.vescTop;
            else if (Value == "center") Result = (int)vescapement.vescCenter;
            else if (Value == "bottom") Result = (int)vescapement.vescBottom;
            else if (Value == "justify") Result = (int)vescapement.vescJustify;
            else if (Value == "distributed") Result = (int)vescapement.vescDistributed;
            return Result;
        }


        /// <summary>
        /// Reads one border side: its style attribute, defaulting to 'none', then a color child if
        /// the element is not empty. The side's tag name is saved in bltag because reading children
        /// changes _XMLReader.Name, and the loop needs the name to find the closing tag. A color
        /// with no colour attribute takes index 64.
        /// </summary>
        int Parse_ST_borderline(XLSStyleBorderLine bl)
        {            
            int Result = 0;
            string bltag = _XMLReader.Name;

            bl.Style = (byte)STBorderStyleToInternal(AttrValueAsString("style", "none"));
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if( _XMLReader.NodeType == XmlNodeType.EndElement && stag == bltag )
                    {
                        break;
                    }
                    if( _XMLReader.NodeType != XmlNodeType.Element )
                    {
                        continue;
                    } 
                    if( stag == "color")
                    {
                        Parse_color(bl.Color, 64);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Reads count cell style xf entries and stores each through Parse_ST_xf with isStyle true;
        /// entry k above 0 lands at slot k + 20.
        /// </summary>
        int Parse_ST_cellStyleXfs()
        {
            int Result = 0;
            int addxfindex = 0;
            int count = AttrValueAsInt32("count");
            for (int i = 1; i <= count; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "xf")
                {
                    Result = -1;
                    break;
                }
                Result = Parse_ST_xf(addxfindex, true);
                addxfindex++;
                if (Result != 0)
                    break;
            }
            return Result;
        }

        //<xf numFmtId="0" fontId="0" fillId="0" applyFont="1" borderId="0" applyBorder="1">
        //    <alignment/>
        //</xf>
        int Parse_ST_xf(int xfindex, bool isStyle)
        {
            // Builds one FormatValue from an xf element. fontId above 0 is shifted by 3 to match
            // the font slots, while numFmtId, borderId and fillId are kept unchanged. For a cell
            // xf, xfId above 0 is shifted by 20 to the slot where that style xf was stored, and
            // that slot's referred count is raised, so xfId 2 becomes 22.
            int Result = 0;
            FormatValue f = new FormatValue();
            f.numFormatIndex = AttrValueAsInt32("numFmtId", 0);
            int storedfontindex = AttrValueAsInt32("fontId", 0);
            if (storedfontindex > 0) 
                storedfontindex += 3;
            f.fontIndex = storedfontindex;
            f.borderIndex = AttrValueAsInt32("borderId", 0);
            f.fillIndex = AttrValueAsInt32("fillId", 0);
            if (isStyle)
            {
                f.styleIndex = -1;
            }
            else
            {
                storedfontindex = AttrValueAsInt32("xfId", 0);
                if (storedfontindex > 0)
                    storedfontindex += 20;
                f.styleIndex = storedfontindex;
                _book._XFList.IncReferredCount(storedfontindex);
            }

            f.applyNumFormat = AttrValueAsBoolean("applyNumberFormat", false);
            f.applyFont = AttrValueAsBoolean("applyFont", false);
            f.applyNumFormat = AttrValueAsBoolean("applyNumberFormat", false);
            f.applyFill = AttrValueAsBoolean("applyFill", false);
            f.applyBorder = AttrValueAsBoolean("applyBorder", false);
            f.applyAlignment = AttrValueAsBoolean("applyAlignment", false);
            f.applyProtection = AttrValueAsBoolean("applyProtection", false);
            
            _XMLReader.MoveToElement();
            if( _XMLReader.IsEmptyElement == false )
            {

                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "xf")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    // The alignment attributes default to general horizontal and bottom vertical,
                    // with no indent, wrap, shrink or rotation. textRotation is stored as
                    // orientation.
                    if (stag == "alignment")
                    {
                        f.horAlign = (byte)STHorizontalAlignmentToInternal(AttrValueAsString("horizontal", "general"));
                        f.verAlign = (byte)STVerticalAlignmentToInternal(AttrValueAsString("vertical", "bottom"));
                        f.indentLevel = (byte)AttrValueAsInt32("indent", 0);
                        f.justifyLastLine = AttrValueAsBoolean("justifyLastLine", false);
                        f.readingOrder = (byte)AttrValueAsInt32("readingOrder", 0);
                        f.relativeIndent = AttrValueAsInt32("relativeIndent", 0);
                        f.shrinkToFit = AttrValueAsBoolean("shrinkToFit", false);
                        f.orientation = (byte)AttrValueAsInt32("textRotation", 0);
                        f.wrapText = AttrValueAsBoolean("wrapText", false);
                    }
                    else if (stag == "protection")
                    {
                        f.Hidden = AttrValueAsBoolean("hidden", false);
                        // Cells are locked unless protection says otherwise; hidden defaults to
                        // false.
                        f.Locked = AttrValueAsBoolean("locked", true);
                    }
                    else
                    {
                        // Other children are passed over together with their contents.
                        MoveToElementEnd();
                    }
                }
            }

            // Placement: style xf k goes to slot 0 when k is 0 and to k + 20 otherwise, and
            // _ExtraStylesCount keeps the highest k. Cell xf k goes to slot 15 when k is 0 and to
            // k + 20 + _ExtraStylesCount otherwise. With two style xfs, cell xf 3 lands at 3 + 15
            // + 5 + 1 = 24, the slot that a cell s of 3 reaches in Parse_WS_c.
            if (isStyle)
            {
                if (xfindex > 0)
                {
                    xfindex += 20;
                    if ((xfindex - 20) > _ExtraStylesCount)
                        _ExtraStylesCount = xfindex - 20; 
                }

                _book._XFList.SetItem(xfindex, f);
                _book._XFList.DecReferredCount(xfindex);
            }
            else
            {
                xfindex += 15;
                if (xfindex > 15)
                {
                    xfindex = xfindex + 5 + _ExtraStylesCount;
                }
                _book._XFList.SetItem(xfindex, f);
                _book._XFList.DecReferredCount(xfindex);
            }
            return Result;
        }

        /// <summary>
        /// Reads count cell xf entries in order. They must come after all cellStyleXfs entries
        /// because the slot formula in Parse_ST_xf uses _ExtraStylesCount.
        /// </summary>
        int Parse_ST_cellXfs()
        {
            int Result = 0;
            int xfindex = 0;
            int xfcount = AttrValueAsInt32("count");

            for (int i = 1; i <= xfcount; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "xf")
                {
                    Result = -1;
                    break;
                }
                Result = Parse_ST_xf( xfindex, false );
                xfindex++;
                if (Result != 0)
                    break;
            }
            return Result;
        }

        int Parse_ST_cellStyles()
        {
            // Reads count cellStyle entries; a missing or different element gives -1.
            int Result = 0;
            int styleCount = AttrValueAsInt32("count");
            for (int i = 1; i <= styleCount; i++)
            {
                if (ReadToNextElement() == false)
                {
                    Result = -1;
                    break;
                }
                if (_XMLReader.Name != "cellStyle")
                {
                    Result = -1;
                    break;
                }
                Result = Parse_ST_cellStyle();
                if (Result != 0) break;
            }
            return Result;
        }

        /*
		<xsd:complexType name="CT_CellStyle">
			<xsd:attribute name="name" type="ST_Xstring" use="required"/>
			<xsd:attribute name="xfId" type="xsd:unsignedInt" use="required"/>
			<xsd:attribute name="builtinId" type="xsd:unsignedInt" use="optional"/>
			<xsd:attribute name="iLevel" type="xsd:unsignedInt" use="optional"/>
			<xsd:attribute name="hidden" type="xsd:boolean" use="optional"/>
			<xsd:attribute name="customBuiltin" type="xsd:boolean" use="optional" default="false"/>
		</xsd:complexType>               		
		*/
        int Parse_ST_cellStyle()
        {
            // Reads one cellStyle. A non-custom style whose BuiltinIndex is 0 or 3 to 7 is tied to
            // a fixed slot; any other style is registered in the style list. xfId above 0 is
            // shifted by 20 to match the cell style xf slots.
            int Result = 0;
            StyleValue s;
            int builtinid = AttrValueAsInt32("builtinId", -1);
            string name = AttrValueAsString("name", "");
            bool cBi = AttrValueAsBoolean("customBuiltin", false);
            int iLevel = AttrValueAsInt32("iLevel", -1);

            int xfid = AttrValueAsInt32("xfId", 0);
            if (xfid > 0)
                xfid += 20;
            // A builtinId from 0 to 255 makes a built-in StyleValue that keeps its name. A missing
            // builtinId (-1), or one outside that range, makes a named style.
            if (builtinid >= 0 && builtinid < 256)
            {
                s = new StyleValue((byte)builtinid, xfid);
                s.Name = name;
            }
            else
            {
                s = new StyleValue(name, xfid);
            }
            s.Custom = cBi;
            s.Hidden = AttrValueAsBoolean("hidden", false);
            s.ILevel = iLevel;
            if (!s.Custom && (s.BuiltinIndex == 0 || (s.BuiltinIndex >= 3 && s.BuiltinIndex <= 7)) )
            {
                int defaultxf = 0;
                switch (s.BuiltinIndex)
                {
                    case 0:  defaultxf = 0; break;
                    case 3:  defaultxf = 19; break;
                    case 4:  defaultxf = 16; break;
                    case 5:  defaultxf = 18; break;
                    case 6:  defaultxf = 20; break;
                    case 7:  defaultxf = 17; break;
                }
                // For builtinId 4 and xfId 1, xfid is 21 and defaultxf is 16, so CopyFormat(21,
                // 16) runs and slot 16's referred count is raised. BuiltinIndex 0 maps to slot 0
                // and copies nothing, and so does a defaultxf equal to xfid.
                if(defaultxf > 0 && defaultxf != xfid)
                {
                    _book._XFList.CopyFormat(xfid, defaultxf);
                    _book._XFList.IncReferredCount(defaultxf);
                }

                // These styles are not added to the style list.
                s = null;
            }
            else
            {
                s.XFIndex = xfid;
                _book._XFList.IncReferredCount(xfid);
                _book._XFList.styles.Add(s);
            }
            // Moves the reader to '</cellStyle>' so that the next ReadToNextElement in
            // Parse_ST_cellStyles finds the next sibling rather than a child.
            MoveToElementEnd();
            return Result;
        }

        /*
		<xsd:complexType name="CT_Colors">
			<xsd:sequence>
				<xsd:element name="indexedColors" type="CT_RgbColor" minOccurs="0"/>
				<xsd:element name="mruColors" type="CT_MRUColor" minOccurs="0"/>
			</xsd:sequence>
		</xsd:complexType>
		*/
        int Parse_ST_colors()
        {
            // Only indexedColors is read; mruColors and any other child are passed over whole. The
            // loop ends on '</colors>'.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "colors")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (stag == "indexedColors")
                    {
                        Result = Parse_ST_indexedColors();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Each rgbColor replaces the next palette entry, from 0 upward in document order. The hex
        /// value becomes a packed ARGB int, so 'FFFF0000' gives alpha 255, red 255, and no green or
        /// blue. A missing rgb gives 0, which is fully transparent black.
        /// </summary>
        int Parse_ST_indexedColors()
        {
            int Result = 0;
            _XMLReader.MoveToElement();
            int colornum = 0;
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "indexedColors")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (stag == "rgbColor")
                    {
                        // A value with the top bit set, such as 0xFFFF0000, becomes a negative int
                        // in this cast; FromArgb reads the same 32 bits.
                        int rgb = (int)AttrValueAsHex("rgb", 0);
                        _book._XFList.ColorManager.Palette.SetColor(colornum, System.Drawing.Color.FromArgb(rgb));
                        colornum++;
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }


        //*************** Worksheet records ************//

        int Parse_WS_sheetPr()
        {
            // Stores codeName, defaulting to an empty string, then reads the outlinePr and
            // pageSetUpPr children up to '</sheetPr>'. tabColor and other children are passed
            // over.
            int Result = 0;
            _sheet.VBAObjectName = AttrValueAsString("codeName", "");
            _XMLReader.MoveToElement();
            if( _XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if( _XMLReader.NodeType == XmlNodeType.EndElement && stag == "sheetPr")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element )
                    {
                        continue;
                    } 
                    if( stag == "outlinePr")
                    {
                        Result = Parse_WS_outlinePr();
                    }
                    else if( stag == "tabColor")
                    {
                        MoveToElementEnd();
                    }
                    else if( stag == "pageSetUpPr")
                    {
                        Result = Parse_WS_pageSetupPr();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                } // while( XMLReader.Read())
            }
            return Result;
        }

        /// <summary>
        /// Both attributes default to true, which gives summary rows below and summary columns on
        /// the right.
        /// </summary>
        int Parse_WS_outlinePr()
        {
            int Result = 0;
            if (AttrValueAsBoolean("summaryBelow", true))
                _sheet.Outline.SummaryRow = XlSummaryRow.xlSummaryBelow;
            else
                _sheet.Outline.SummaryRow = XlSummaryRow.xlSummaryAbove;
            if (AttrValueAsBoolean("summaryRight", true))
                _sheet.Outline.SummaryColumn = XlSummaryColumn.xlSummaryOnRight;
            else
                _sheet.Outline.SummaryColumn = XlSummaryColumn.xlSummaryOnLeft;
            return Result;
        }

        /// <summary>
        /// Only records fitToPage; Parse_WS_pageSetup applies it.
        /// </summary>
        int Parse_WS_pageSetupPr()
        {
            int Result = 0;
            _IsFitToPages = AttrValueAsBoolean("fitToPage", false);
            return Result;
        }

        /// <summary>
        /// scale defaults to 100, fitToHeight and fitToWidth to 0, and paperSize to 1. Orientation
        /// and page order change only for the listed values, so an absent or other value leaves the
        /// sheet's current setting.
        /// </summary>
        int Parse_WS_pageSetup()
        {
            int Result = 0;
            
            _sheet.PageSetup.BlackAndWhite = AttrValueAsBoolean("blackAndWhite", false);
            _sheet.PageSetup.Draft = AttrValueAsBoolean("draft", false);
            _sheet.PageSetup.Zoom = AttrValueAsInt32("scale", 100);
            _sheet.PageSetup.FitToPagesTall = AttrValueAsInt32("fitToHeight", 0);
            _sheet.PageSetup.FitToPagesWide = AttrValueAsInt32("fitToWidth", 0);

            string s;
            s = AttrValueAsString("orientation", "");
            if (s == "portrait")
            {
                _sheet.PageSetup.Orientation = XlPageOrientation.xlPortrait;
            }
            else if (s == "landscape")
            {
                _sheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
            }

            s = AttrValueAsString("pageOrder", "");
            if (s == "downThenOver")
            {
                _sheet.PageSetup.Order = XlOrder.xlDownThenOver;
            }
            else if (s == "overThenDown")
            {
                _sheet.PageSetup.Order = XlOrder.xlOverThenDown;
            }
             _sheet.PageSetup.PaperSize = (XlPaperSize) AttrValueAsInt32("paperSize", 1);
             // Takes the flag left by pageSetUpPr earlier in this part. A pageSetup with no
             // pageSetUpPr before it gives false.
             _sheet.PageSetup.FitToPages = _IsFitToPages;
            
            return Result;
        }

        int Parse_WS_dimension()
        {
            return 0;
        }

        int Parse_WS_sheetViews()
        {
            // Only the first sheetView is read.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if( _XMLReader.NodeType==XmlNodeType.EndElement && stag=="sheetViews")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if(stag == "sheetView")
                    {
                        Result = Parse_WS_sheetView();
                        // The reader is on '</sheetView>' here, and this call moves it to
                        // '</sheetViews>', passing any further sheetView elements. The break
                        // leaves the loop before another Read would step past that end tag.
                        MoveToParentElementEnd();
                        // Пока поддерживаются только одни sheetView
                        break;
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                } // while
            }
            return Result;
        }

        int Parse_WS_sheetView()
        {
            /*
		<xsd:complexType name="CT_SheetView">
			<xsd:sequence>
				<xsd:element name="pane" type="CT_Pane" minOccurs="0"/>
				<xsd:element name="selection" type="CT_Selection" minOccurs="0" maxOccurs="unbounded"/>
				<xsd:element name="pivotSelection" type="CT_PivotSelection" minOccurs="0" maxOccurs="unbounded"/>
			</xsd:sequence>
			<xsd:attribute name="windowProtection" type="xsd:boolean" use="optional" default="false"/>
			<xsd:attribute name="showFormulas" type="xsd:boolean" use="optional" default="false"/>
			<xsd:attribute name="showGridLines" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="showRowColHeaders" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="showZeros" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="rightToLeft" type="xsd:boolean" use="optional" default="false"/>
			<xsd:attribute name="tabSelected" type="xsd:boolean" use="optional" default="false"/>
			<xsd:attribute name="showOutlineSymbols" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="defaultGridColor" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="showWhiteSpace" type="xsd:boolean" use="optional" default="true"/>
			<xsd:attribute name="zoomScale" type="xsd:unsignedInt" use="optional" default="0"/>
			<xsd:attribute name="zoomScaleNormal" type="xsd:unsignedInt" use="optional" default="0"/>		 
			<xsd:attribute name="topLeftCell" type="ST_CellRef" use="optional"/>
			<xsd:attribute ref="mc:Ignorable" use="optional"/>
		</xsd:complexType>
		*/
            int Result = 0;
            // The view attributes are applied before the children are read, because Parse_WS_pane
            // starts its column and row walk from the ScrollRow and ScrollColumn set here.
            _sheet.DisplayRightToLeft = AttrValueAsBoolean("rightToLeft", false);
            _sheet.DisplayGridlines = AttrValueAsBoolean("showGridLines", true);
            _sheet.DisplayZeros = AttrValueAsBoolean("showZeros", true);
            _sheet.Selected = AttrValueAsBoolean("tabSelected", false);
            string toplet = AttrValueAsString("topLeftCell", "A1");
            int row, col;
            // The parse is zero-based and the sheet is 1-based, so 'C5' gives ScrollRow 5 and
            // ScrollColumn 3. An invalid value leaves both unchanged.
            if (ST_CellRef2RowCol(0, toplet, out row, out col ))
            {
                _sheet.ScrollRow = row + 1;
                _sheet.ScrollColumn = col + 1;
            }
            int zoomscale = AttrValueAsInt32("zoomScale", 0);
            // A zoomScale outside 10 to 400, including the default 0, leaves the sheet's zoom
            // unchanged.
            if(zoomscale >= 10 && zoomscale <= 400)
            {
                _sheet.Zoom = zoomscale;
            }
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if(_XMLReader.NodeType == XmlNodeType.EndElement && stag == "sheetView" )
                    {
                        break;
                    }
                    if( _XMLReader.NodeType != XmlNodeType.Element )
                    {
                        continue;
                    }
                    // pane and selection are read; pivotSelection and other children are passed
                    // over.
                    if( stag == "pane")
                    {
                        Result = Parse_WS_pane();
                    }
                    else if( stag == "selection")
                    {
                        Result = Parse_WS_selection();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Turns a pane into split or frozen settings. For any state other than 'split', such as
        /// frozen, xSplit and ySplit are stored unchanged as SplitColumn and SplitRow. The
        /// zero-based topLeftCell is 0, 0 when absent or invalid.
        /// </summary>
        int Parse_WS_pane()
        {
            int Result = 0;
            int tlr, tlc;
            string tlr_str;
            int xSplit, ySplit;
            string s = AttrValueAsString("state", "split");
            tlr_str = AttrValueAsString("topLeftCell", "");
            ST_CellRef2RowCol(0, tlr_str, out tlr, out tlc);
            xSplit = (int) AttrValueAsDouble("xSplit", 0);
            ySplit = (int) AttrValueAsDouble("ySplit", 0);
            if (s == "split")
            {
                // xSplit and ySplit are converted with fixed constants, then walked across columns
                // and rows from the scroll position to give fractional counts. xSplit 2000 gives
                // (2000 - 390) / 113.879, about 14.14. If each column is 10 wide, the first column
                // counts whole, leaving 4.14, and the next adds 4.14 / 10, for 1.41 after
                // rounding.
                double splitWidth = (xSplit - 390) / 113.879;
                double splitHeight = (ySplit - 255) / 20.0;
                // Values below the offsets are clamped to 0, which gives no split along that axis.
                if (splitWidth < 0) splitWidth = 0;
                if (splitHeight < 0) splitHeight = 0;
                int row = _sheet.ScrollRow;
                int col = _sheet.ScrollColumn;
                double splitRows = 0;
                double splitCols = 0;
                while (splitWidth > 0)
                {
                    double colWidth = _sheet.Cells[1, col].Width;
                    if (splitWidth > colWidth) splitCols++;
                    else splitCols += splitWidth / colWidth;
                    splitWidth -= colWidth;
                    col++;
                }
                // ySplit 600 gives (600 - 255) / 20 = 17.25. With rows 15 high, that is one whole
                // row plus 2.25 / 15 = 0.15, so SplitRow becomes 1.15.
                while (splitHeight > 0)
                {
                    double rowHeight = _sheet.Cells[row, 1].Height;
                    if (splitHeight > rowHeight) splitRows++;
                    else splitRows += splitHeight / rowHeight;
                    splitHeight -= rowHeight;
                    row++;
                }
                // Both counts are rounded to two decimals before they are stored.
                splitRows = System.Math.Round(splitRows, 2);
                splitCols = System.Math.Round(splitCols, 2);
                _sheet.SplitRow = splitRows;
                _sheet.SplitColumn = splitCols;
                _sheet.FreezePanes = false;
                _sheet.Pane.RowTop = tlr;
                _sheet.Pane.ColLeft = tlc;
            }
            else
            {
                _sheet.SplitRow = ySplit;
                _sheet.SplitColumn = xSplit;
                _sheet.FreezePanes = true;   
                _sheet.Pane.RowTop = tlr;
                _sheet.Pane.ColLeft = tlc;
            }
            return Result;
        }


        /// <summary>
        /// sqref may list several ranges separated by spaces; only the first is selected, so 'A1
        /// C3:D5' selects A1. An empty or invalid sqref selects nothing. When there are several
        /// selection elements, each one selects in turn, so the last one read is applied last.
        /// </summary>
        int Parse_WS_selection() 
        {
            /*
            < selection activeCell = "L35" 
                        activeCellId = "2" 
                        pane = "bottomRight" 
                        sqref = "L35:R54" >
            */
        
            int Result = 0;
            string sq = AttrValueAsString("sqref", "");
            // The first space ends the first range, so everything after it is dropped.
            int p = sq.IndexOf(" ");
            if (p >= 0)
            {
                sq = sq.Substring(0, p);
            }
            int r1, c1, r2, c2;
            if (ST_Ref2RowCols(sq, out r1, out c1, out r2, out c2 ))
            {
                _sheet.Cells[r1 + 1, c1 + 1, r2 + 1, c2 + 1].Select();
            }

            return Result;
        }

        /// <summary>
        /// A positive baseColWidth is used first: 8 gives excel2width(8 * 296) = excel2width(2368).
        /// A positive defaultColWidth then replaces it, rounded as column widths are: 9.140625
        /// gives ceil((63.984375 - 5) / 7 * 256) / 256 = 2158 / 256 = 8.4296875. A positive
        /// defaultRowHeight is stored unchanged.
        /// </summary>
        int Parse_WS_sheetFormatPr()
        {
            int Result = 0;
            int bw = AttrValueAsInt32("baseColWidth", -1);
            if(bw >0) _sheet.StandardWidth = ColumnInfo.excel2width((ushort)(bw * 296));
            double dw = AttrValueAsDouble("defaultColWidth", -1);
            if (dw > 0)
            {
                dw = System.Math.Ceiling((dw * 7 - 5) / 7 * 256) / 256;
                _sheet.StandardWidth = dw;
            }
            double dh = AttrValueAsDouble("defaultRowHeight", -1);
            if(dh > 0) _sheet.StandardHeight = dh;
            return Result;
        }

        /// <summary>
        /// Missing margins take the listed defaults; values that are present are stored as read.
        /// </summary>
        int Parse_WS_pageMargins()
        {
            int Result = 0;

			_sheet.PageSetup.BottomMargin = AttrValueAsDouble("bottom", 1.00);
			_sheet.PageSetup.FooterMargin = AttrValueAsDouble("footer", 0.50);
			_sheet.PageSetup.HeaderMargin = AttrValueAsDouble("header", 0.50);
			_sheet.PageSetup.LeftMargin = AttrValueAsDouble("left", 0.75);
			_sheet.PageSetup.RightMargin = AttrValueAsDouble("right", 0.75);
			_sheet.PageSetup.TopMargin = AttrValueAsDouble("top", 1.00);
            return Result;
        }

        /*
		<xsd:complexType name="CT_Cols">
		<xsd:sequence>
		<xsd:element name="col" type="CT_Col" minOccurs="1" maxOccurs="unbounded"/>
		</xsd:sequence>
		</xsd:complexType>
	*/
        int Parse_WS_cols()
        {
            // Reads each col child up to '</cols>'; the code returned is that of the last col.
            int Result = 0;

            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if(_XMLReader.NodeType == XmlNodeType.EndElement && stag == "cols")
                    {
                        break;
                    }
                    if(_XMLReader.NodeType != XmlNodeType.Element ) 
                    {
                        continue;
                    }
                    if(stag == "col")
                    {
                        Result = Parse_WS_col();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                } // while
            }
            return Result;
        }

        /*
		<xsd:complexType name="CT_Col">    
			<xsd:attribute name="min" type="xsd:unsignedInt" use="required"/> 
			<xsd:attribute name="max" type="xsd:unsignedInt" use="required"/>     
			<xsd:attribute name="width" type="xsd:double" use="optional"/>     
			<xsd:attribute name="style" type="xsd:unsignedInt" use="optional"/>  
			<xsd:attribute name="hidden" type="xsd:boolean" use="optional"/>     
			<xsd:attribute name="outlineLevel" type="ST_OutlineLevel1" use="optional" default="0"/>   
		</xsd:complexType>  
		*/
        int Parse_WS_col()
        {
            // Applies one col element to every zero-based column from min - 1 to max - 1, so min 2
            // and max 4 set columns 1 to 3.
            int Result = 0;
            int real_max, real_min, real_xfindex;

            bool hidden = AttrValueAsBoolean("hidden", false);
            real_max = AttrValueAsInt32("max", 1) - 1;
            real_min = AttrValueAsInt32("min", 1) - 1;
            int outlineLevel;
            // outlineLevel is stored one higher, so the default 0 becomes 1.
            outlineLevel = AttrValueAsInt32("outlineLevel", 0) + 1;
            real_xfindex = AttrValueAsInt32("style", 0);
            // A style above 0 is shifted by 20 plus _ExtraStylesCount to that cell xf's slot, as
            // for cells and rows; 0 stays 0.
            if (real_xfindex > 0) real_xfindex += 20 + _ExtraStylesCount;
            double width = AttrValueAsDouble("width", -1);

            int z;
            if (width > 0)
            {
                // The width is adjusted as defaultColWidth is and rounded up to a multiple of
                // 1/256: 8.43 gives ceil((59.01 - 5) / 7 * 256) / 256 = 1976 / 256 = 7.71875.
                width = System.Math.Ceiling((width * 7 - 5) / 7 * 256) / 256;
            }
            // A missing or non-positive width gives -1 before the cast to ushort.
            if (width > 0)
                z = ColumnInfo.width2excel(width);
            else
                z = -1;

            // min is clamped at column 0 and max at 16383; if min then exceeds max, no column is
            // set.
            if (real_min < 0) real_min = 0;
            if (real_max > 16384 - 1) real_max = 16384 - 1;

            if (real_min <= real_max)
            {

                for (int col = real_min; col <= real_max; col++)
                {
                    _sheet.columnlist.SetColInfo( col, (ushort)z, hidden, real_xfindex, ( byte )outlineLevel );
                }
            }
            return Result;
        }

        /*
		<xsd:complexType name="CT_SheetData">
		<xsd:sequence>
		<xsd:element name="row" type="CT_Row" minOccurs="0" maxOccurs="unbounded"/>
		</xsd:sequence>
		</xsd:complexType>
	*/
        int Parse_WS_sheetData()
        {
            // Reads each row up to '</sheetData>' and passes over any other child; the code
            // returned is that of the last row.
            int Result = 0;

            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read() == true)
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "sheetData")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    } 
                    if (stag == "row")
                    {
                        Result = Parse_WS_row();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Records one row's height, style, flags and outline level, then reads its c children up
        /// to '&lt;/row&gt;'. The code returned is that of the last cell.
        /// </summary>
        int Parse_WS_row()
        {
            int Result = 0;
            bool hidden;
            double doubleHT;
            bool customHt;
            int ht;
            int outlineLevel;
            int r;
            int xfindex;
            bool customFormat;

            customFormat = AttrValueAsBoolean("customFormat", false);
            customHt = AttrValueAsBoolean("customHeight", false);
            hidden = AttrValueAsBoolean("hidden", false);
            doubleHT = AttrValueAsDouble("ht", -1);
            // A missing or non-positive ht gives height 0 and clears customHeight, whatever the
            // file says.
            if (doubleHT > 0)
            {
                ht = RowInfo.height2excel(doubleHT);
            }
            else
            {
                ht = 0;
                customHt = false;
            }
            outlineLevel = AttrValueAsInt32("outlineLevel", 0) + 1;
            // r is 1-based in the file and zero-based here; a missing r gives row 0.
            r = AttrValueAsInt32("r", 1) - 1;
            xfindex = AttrValueAsInt32("s", 0);
            // The row's s index is shifted the same way as a cell's: s 2 with _ExtraStylesCount 1
            // gives 23.
            if (xfindex > 0) xfindex += 20 + _ExtraStylesCount;
            _sheet.rowlist.SetRowInfo(r, (ushort)ht, customHt, xfindex, customFormat, hidden, (byte)outlineLevel, true);
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "row")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    } 
                    if (stag == "c")
                    {
                        Result = Parse_WS_c();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /*
		    <xsd:complexType name="CT_Cell">
			    <xsd:sequence>
				    <xsd:element name="f" type="CT_Formula" minOccurs="0"/>
				    <xsd:element name="v" type="ST_Xstring" minOccurs="0"/>
				    <xsd:element name="is" type="CT_RElt" minOccurs="0"/>
				    <xsd:element name="extLst" type="CT_ExtensionList" minOccurs="0"/>
			    </xsd:sequence>
			    <xsd:attribute name="r" type="ST_CellRef" use="optional" />
			    <xsd:attribute name="s" type="xsd:unsignedInt" use="optional" default="0" />
			    <xsd:attribute name="t" type="ST_CellType" use="optional" default="n" />
                <xsd:attribute name="cm" type="xsd:unsignedInt" use="optional" default="0" />
                <xsd:attribute name="vm" type="xsd:unsignedInt" use="optional" default="0" />
                <xsd:attribute name="ph" type="xsd:boolean" use="optional" default="false" />
		    </xsd:complexType>
            <xsd:simpleType name="ST_CellType">
                <xsd:restriction base="xsd:string">
                      <xsd:enumeration value="b"/> <!-- Boolean -->
                      <xsd:enumeration value="d"/> <!-- Date (ISO 8601) -->
                      <xsd:enumeration value="e"/> <!-- Error -->
                      <xsd:enumeration value="inlineStr"/> <!-- Inline string (in RElts ) -->
                      <xsd:enumeration value="n"/> <!-- Number (default) -->
                      <xsd:enumeration value="s"/> <!-- Shared String -->
                      <xsd:enumeration value="str"/> <!-- formula L: string (cached) -->
                </xsd:restriction>
            </xsd:simpleType>   
		*/
        int Parse_WS_c()
        {
            // Reads one cell: position and style from its attributes, then its f, v or is
            // children. At the end it stores the value that matches t unless Parse_WS_f has
            // already set a compiled formula.
            int Result = 0;
            string sr;
            int r, c, xfindex;
            int sstindex = -1;
            bool isInline = false;
            string t;
            bool isFormula = false;
            bool VExists = false;
            string StrValue = "";
            bool boolValue = false;
            double doubleValue = 0;
            r = -1; c = -1;
            sr = AttrValueAsString("r", "");
            // r is parsed as a plain single-cell reference, giving a zero-based row and column.
            ST_CellRef2RowCol(0, sr, out r, out c );

            xfindex = AttrValueAsInt32("s", 0);
            // An s above 0 maps to slot s + 20 + _ExtraStylesCount, the slot Parse_ST_xf gave
            // cellXfs entry s; an s of 0 stays 0.
            if (xfindex > 0) xfindex += 20 + _ExtraStylesCount;
            t = AttrValueAsString("t", "n");
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "c")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    } 
                    // f comes before v in a cell, so by the time v is reached, isFormula tells
                    // whether the cached value is to be ignored.
                    if (stag == "f")
                    {
                        Result = Parse_WS_f(r, c);
                        isFormula = _sheet.GetCompiledFormula(r, c) != null;
                    }
                    else if (stag == "v" && isInline == false && isFormula == false)
                    {
                        // A value is read only for t values n, b, s and str. For other types, such
                        // as e or d, VExists is set but no value is read or stored.
                        VExists = true;
                        if (t == "n")
                        {
                            Result = Parse_WS_v_n(ref doubleValue);
                        }
                        else if (t == "b")
                        {
                            Result = Parse_WS_v_b(ref boolValue);
                        }
                        else if (t == "s")
                        {
                            Result = Parse_WS_v_s(ref sstindex);
                        }
                        else if (t == "str")
                        {
                            Result = Parse_WS_v_str(ref StrValue);
                        }
                    }
                    else if (stag == "is")
                    {
                        // All text inside is, across every run, is joined into one plain string,
                        // and run formatting is not kept.
                        Result = Parse_WS_c_is(ref StrValue);
                        VExists = true;
                        isInline = true;
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            if (Result == 0)
            {
                // The style is set before the value, and it is set even for a cell with no value.
                // SetXFIndex and SetCellSSTLabel take zero-based positions, while Cells takes
                // 1-based ones.
                _sheet.SetXFIndex(r, c, xfindex);

                // When Parse_WS_f gave the cell a formula, the cached v value is not read (it may
                // be empty); the cell keeps only the compiled formula. A formula it skipped or could
                // not compile, such as an array formula, leaves the cell its cached value.
                if (isFormula)
                {
                    _FormulaCellCount++;
                }
                else if (VExists)
                {
                    // A NaN from an empty v leaves the cell without a number.
                    if (t == "n" && !double.IsNaN(doubleValue))
                    {
                        _sheet.Cells[r + 1, c + 1].Value = doubleValue;
                    }
                    else if (t == "b")
                    {
                        _sheet.Cells[r + 1, c + 1].Value = boolValue;
                    }
                    else if (t == "s")
                    {
                        // The cell refers to shared string sstindex by its position in the table
                        // that ParseSST filled.
                        _sheet.SetCellSSTLabel(r, c, sstindex);
                    }
                    else if (t == "str")
                    {
                        // Text from str and inlineStr cells is stored with an apostrophe in front,
                        // so 12 is passed as '12.
                        _sheet.Cells[r + 1, c + 1].Value = "'" + StrValue;
                    }
                    else if (t == "inlineStr")
                    {
                        _sheet.Cells[r + 1, c + 1].Value = "'" + StrValue;
                    }
                }
            }
            return Result;
        }

        /*
		<xsd:complexType name="CT_Formula">
			<xsd:simpleContent>
				<xsd:extension base="ST_Formula">
					<xsd:attribute name="t" type="ST_FormulaType" use="optional" default="normal"/>
					<xsd:attribute name="aca" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="ref" type="ST_Ref" use="optional"/>
					<xsd:attribute name="dt2D" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="dtr" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="del1" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="del2" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="r1" type="xsd:string" use="optional"/>
					<xsd:attribute name="r2" type="xsd:string" use="optional"/>
					<xsd:attribute name="ca" type="xsd:boolean" use="optional" default="false"/>
					<xsd:attribute name="si" type="xsd:unsignedInt" use="optional"/>
					<xsd:attribute name="bx" type="xsd:boolean" use="optional"/>
				</xsd:extension>
			</xsd:simpleContent>
		</xsd:complexType>
		*/
        int Parse_WS_f(int r, int c)
        {
            // Compiles the formula of cell (r, c) and attaches it to the sheet. A normal or
            // missing t compiles the element's text, 'shared' shares one compiled formula among
            // cells with the same si, and any other type is passed over.
            int Result = 0;
            int FormulaType;
            string ft;

            ft = AttrValueAsString("t", "normal");
            if (ft == "normal") FormulaType = 0;
            else if (ft == "shared") FormulaType = 1;
            else FormulaType = -1;

            if (FormulaType == 1) //Shared
            {
                int si = AttrValueAsInt32("si", -1);
                // A shared f without si sets no formula, so the cell takes its cached value.
                if (si >= 0)
                {
                    // The first cell seen with a given si is the master: its position is
                    // remembered and its text compiled. Later cells with that si get a copy of the
                    // master's compiled formula, moved by their offset from the master, and their
                    // own f text is not read.
                    if (_SharedFormulaCells.ContainsKey(si))
                    {
                        XLSMasterSharedCell msc = (XLSMasterSharedCell)_SharedFormulaCells[si];
                        Formula.CompiledFormula cf = _sheet.GetCompiledFormula(msc.Row, msc.Col);
                        if (cf != null)
                        {
                            // For a master at row 1, column 2 and a cell at row 4, column 2, the
                            // copy is made with offsets 3 and 0. If the master's formula did not
                            // compile, later cells with its si get no formula.
                            _sheet.SetCompiledFormula(r, c, cf.GetCopy(r - msc.Row, c - msc.Col));
                        }
                    }
                    else
                    {
                        // The si entry is recorded before compiling, so later cells with this si
                        // use the master's result even when compiling it failed.
                        XLSMasterSharedCell msc = new XLSMasterSharedCell(r, c);
                        _SharedFormulaCells[si] = msc;

                        string f = ReadContent();
                        Formula.CompiledFormula compiled;
                        compiled = _book.FormulaEngine.Compile(f, _sheet.SheetID, false);
                        if (compiled != null)
                        {
                            _sheet.SetCompiledFormula(r, c, compiled);
                        }
                    }
                }
            }
            else if (FormulaType == 0)
            {
                // The formula compiles against this sheet's SheetID. The t attribute was read
                // above, before ReadContent moved the reader off the element.
                string f = ReadContent();
                CompiledFormula compiled;
                compiled = _book.FormulaEngine.Compile(f, _sheet.SheetID, false);
                if (compiled != null)
                {
                    _sheet.SetCompiledFormula(r, c, compiled);
                }
            }
            else
            {
                // Formula types other than normal and shared (array, data table) are skipped and
                // leave no formula on the cell; Parse_WS_c then gives it the cached value.
                MoveToElementEnd();
            }
            return Result;
        }

        /// <summary>
        /// XmlConvert uses invariant XML number syntax, e.g. "1.5E-3". A malformed value throws,
        /// and Open returns -1. An empty value, as some writers leave on a formula cell with no
        /// cached result, gives NaN, which the cell does not take.
        /// </summary>
        int Parse_WS_v_n(ref double Value)
        {
            int Result = 0;
            string s = ReadContent();
            Value = s.Length == 0 ? double.NaN : XmlConvert.ToDouble(s);
            return Result;
        }

        /// <summary>
        /// '1' or 'true' gives true; anything else, including an empty v, gives false.
        /// </summary>
        int Parse_WS_v_b(ref bool Value)
        {
            int Result = 0;
            string s = ReadContent();
            Value = ( s == "1" || s == "true" );

            return Result;
        }

        /// <summary>
        /// The v text of a shared string cell must be an integer index; anything else throws, and
        /// Open returns -1.
        /// </summary>
        int Parse_WS_v_s( ref int Value )
        {
            int Result = 0;
            string s = ReadContent();
            Value = XmlConvert.ToInt32(s);
            return Result;
             
        }

        int Parse_WS_v_str( ref string Value )
        {
            int Result = 0;
             
            Value = ReadContent();
            return Result;
        }

        int Parse_WS_c_is(ref string Value)
        {
            int Result = 0;
            Value = ReadContent();
            return Result;
        }

        int Parse_WS_mergeCells()
        {
            // Reads each mergeCell up to '</mergeCells>' and passes over other children.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if(_XMLReader.NodeType == XmlNodeType.EndElement && stag == "mergeCells")
                    {
                        break;
                    }
                    if( _XMLReader.NodeType != XmlNodeType.Element ) continue;
                    if("mergeCell" == stag)
                    {
                        Result = Parse_WS_mergeCell();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Merges the range in ref, so 'B2:D3' becomes Cells[2, 2, 3, 4].Merge(false). A missing or
        /// invalid ref is ignored, and the method returns 0 in every case.
        /// </summary>
        int Parse_WS_mergeCell()
        {
	        int r1, c1, r2, c2;
            string st_Ref = AttrValueAsString("ref", "");
            if (ST_Ref2RowCols(st_Ref, out r1, out c1, out r2, out c2 ))
            {
                _sheet.Cells[r1 + 1, c1 + 1, r2 + 1, c2 + 1].Merge(false);
            }
            
            return 0;
        }

        /*
		<xsd:complexType name="CT_PageBreak">
			<xsd:sequence>
				<xsd:element name="brk" type="CT_Break" minOccurs="0" maxOccurs="unbounded"/>
			</xsd:sequence>
			<xsd:attribute name="count" type="xsd:unsignedInt" default="0"/>
			<xsd:attribute name="manualBreakCount" type="xsd:unsignedInt" default="0"/>
		</xsd:complexType>
		<xsd:complexType name="CT_Break">
			<xsd:attribute name="id" type="xsd:unsignedInt" use="optional"/>
			<xsd:attribute name="min" type="xsd:unsignedInt" use="optional"/>
			<xsd:attribute name="max" type="xsd:unsignedInt" use="optional"/>
			<xsd:attribute name="man" type="xsd:boolean" use="optional" default="false"/>
			<xsd:attribute name="pt" type="xsd:boolean" use="optional" default="false"/>
		</xsd:complexType>

				*/
        int Parse_WS_colBreaks()
        {
            // Reads each brk child up to '</colBreaks>' as a vertical page break and passes over
            // other children.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if(_XMLReader.NodeType == XmlNodeType.EndElement && stag == "colBreaks")
                    {
                        break;
                    }
                    if(_XMLReader.NodeType != XmlNodeType.Element ) continue;
                    if("brk" == stag)
                    {
                        Result = Parse_WS_brk(false );
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        int Parse_WS_rowBreaks()
        {
            // Reads each brk child up to '</rowBreaks>' as a horizontal page break and passes over
            // other children.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while(_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if(_XMLReader.NodeType == XmlNodeType.EndElement && stag == "rowBreaks")
                    {
                        break;
                    }
                    if(_XMLReader.NodeType != XmlNodeType.Element ) continue;
                    if("brk" == stag)
                    {
                        Result = Parse_WS_brk(true );
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// id is zero-based: a row break with id 10 is added at Cells[11, 1], and a column break
        /// with id 10 at Cells[1, 11]. Breaks with pt set are not added, and min, max and man are
        /// not read.
        /// </summary>
        int Parse_WS_brk(bool isRow)
        {
            int Result = 0;
            int id = AttrValueAsInt32("id", 0);
            bool isPt = AttrValueAsBoolean("pt", false);
            if (isPt == false)
            {
                if (isRow)
                {
                    _sheet.HPageBreaks.Add(_sheet.Cells[id+1, 1]);
                }
                else
                {
                    _sheet.VPageBreaks.Add(_sheet.Cells[1, id+1]);
                }
            }
            return Result;
        }

        /// <summary>
        /// Grid lines print only when gridLines is true and gridLinesSet is not false; gridLinesSet
        /// defaults to true. headings and both centring flags default to false.
        /// </summary>
        int Parse_WS_printOptions()
        {
            int Result = 0;
            bool gridLines = AttrValueAsBoolean("gridLines", false);
            bool gridLinesSet = AttrValueAsBoolean("gridLinesSet", true);
            _sheet.PageSetup.PrintGridLines = ( gridLines && gridLinesSet);

            bool headings = AttrValueAsBoolean("headings", false);
            _sheet.PageSetup.PrintHeadings = headings;
            bool horcenter = AttrValueAsBoolean("horizontalCentered", false);
            _sheet.PageSetup.CenterHorizontally = horcenter;
            bool vercenter = AttrValueAsBoolean("verticalCentered", false);
            _sheet.PageSetup.CenterVertically = vercenter;
        
            return Result;
        }


        /// <summary>
        /// Splits header or footer text into the parts after its &amp;L, &amp;C and &amp;R codes.
        /// The right part is taken first and cut, together with its code, off the end of Value; the
        /// centre is then taken from what remains, and the left part from what remains after that.
        /// '&amp;LPage &amp;P&amp;CTitle&amp;RDate' gives 'Page &amp;P', 'Title' and 'Date'. Null
        /// or empty input gives three empty strings, and text before the first code is dropped. The
        /// method returns 0 in every case.
        /// </summary>
        int SplitHeaderFooter(string Value, out string Left, out string Center, out string Right )
        {
            Right = String.Empty;
            Left = String.Empty;
            Center = String.Empty;
            if (Value == null || Value == String.Empty) return 0;
            
            Right = Value;
            int RightIndex;
            while (true)
            {
                RightIndex = Right.IndexOf("&R");
                if (RightIndex >= 0)
                {
                    // A code preceded by another '&' is not taken as a section code, and the
                    // search goes on after it. In 'A&&RB&RC' the first '&R' is passed over, the
                    // right part is 'C', and 'A&&RB' is left for the other sections.
                    if (RightIndex == 0 || Right[RightIndex - 1] != '&')
                    {
                        Right = Right.Substring(RightIndex + 2, Right.Length - RightIndex - 2);
                        break;
                    }
                    Right = Right.Substring(RightIndex + 2, Right.Length - RightIndex - 2);
                }
                else 
                {
                    Right = String.Empty;
                    break;
                }
            }
            // Removes the right part and the two code characters before it, so 'x&RDate' becomes
            // 'x'.
            if (Right.Length > 0) Value = Value.Substring(0, Value.Length - Right.Length - 2);

            Center = Value;
            int CenterIndex;
            while (true)
            {
                CenterIndex = Center.IndexOf("&C");
                if (CenterIndex >= 0)
                {
                    if (CenterIndex == 0 || Center[CenterIndex - 1] != '&')
                    {
                        Center = Center.Substring(CenterIndex + 2, Center.Length - CenterIndex - 2);
                        break;
                    }
                    Center = Center.Substring(CenterIndex + 2, Center.Length - CenterIndex - 2);
                }
                else 
                {
                    Center = String.Empty;
                    break;
                }
            }
            if (Center.Length > 0) Value = Value.Substring(0, Value.Length - Center.Length - 2);

            Left = Value;
            int LeftIndex;
            while (true)
            {
                LeftIndex = Left.IndexOf("&L");
                if (LeftIndex >= 0)
                {
                    if (LeftIndex == 0 || Left[LeftIndex - 1] != '&')
                    {
                        Left = Left.Substring(LeftIndex + 2, Left.Length - LeftIndex - 2);
                        break;
                    }
                    Left = Left.Substring(LeftIndex + 2, Left.Length - LeftIndex - 2);
                }
                else 
                {
                    Left = String.Empty;
                    break;
                }
            }
            
            return 0;
        }

        int Parse_WS_headerFooter()
        {
            // Only oddHeader and oddFooter are read, each split into left, centre and right parts;
            // evenHeader, firstHeader and other children are passed over.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "headerFooter")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    } 
                    if( stag == "oddHeader")
                    {
                        string Value, Left, Center, Right;
                        Value = ReadContent();
                        SplitHeaderFooter(Value, out Left, out Center, out Right );
                        _sheet.PageSetup.LeftHeader = Left;
                        _sheet.PageSetup.CenterHeader = Center;
                        _sheet.PageSetup.RightHeader = Right;
                    } 
                    else if( stag == "oddFooter")
                    {
                        string Value, Left, Center, Right;
                        Value = ReadContent();
                        SplitHeaderFooter(Value, out Left, out Center, out Right );
                        _sheet.PageSetup.LeftFooter = Left;
                        _sheet.PageSetup.CenterFooter = Center;
                        _sheet.PageSetup.RightFooter = Right;
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        int Parse_WS_hyperlinks()
        {
            // Reads each hyperlink up to '</hyperlinks>'; the code returned is that of the last
            // link.
            int Result = 0;
            _XMLReader.MoveToElement();
            if (_XMLReader.IsEmptyElement == false)
            {
                while (_XMLReader.Read())
                {
                    string stag = _XMLReader.Name;
                    if (_XMLReader.NodeType == XmlNodeType.EndElement && stag == "hyperlinks")
                    {
                        break;
                    }
                    if (_XMLReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (stag == "hyperlink")
                    {
                        Result = Parse_WS_hyperlink();
                    }
                    else
                    {
                        MoveToElementEnd();
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// The password is handled as in workbook protection. The sheet is marked protected only
        /// when the sheet attribute is true, so a password alone does not protect it.
        /// </summary>
        int Parse_WS_sheetProtection()
        {
            int Result = 0;
            string pw = AttrValueAsString("password", "");
            ushort Value;
            if (pw != "")
            {
                Value = (ushort)short.Parse(pw, System.Globalization.NumberStyles.AllowHexSpecifier);
                _sheet.protect.ProtectEncode(Value);
            }
            bool pt = AttrValueAsBoolean("sheet", false);
            if( pt ) _sheet.protect.SetProtected(true);
            return Result;
        }

        /// <summary>
        /// Adds a hyperlink over the range in ref. An r:id found in this sheet's relations supplies
        /// the external target as uri, and location supplies an address inside the book; a link
        /// with neither is not added. The display text and tooltip default to empty.
        /// </summary>
        int Parse_WS_hyperlink()
        {
            int Result = 0;

            int r1, c1, r2, c2;
            string uri = String.Empty;
            string text = AttrValueAsString("display", "");

            string rid = AttrValueAsString("r:id", "");
            if (rid != "")
            {
                if (_WorksheetRelations.Exists(rid))
                {
                    uri = _WorksheetRelations.ById(rid).Target;
                }

            }
            string address = AttrValueAsString("location", "");
            string refer = AttrValueAsString("ref", "");
            // A missing or invalid ref makes this return -1. Through Parse_WS_hyperlinks and
            // ParseWorksheet that code becomes the sheet's result unless a later record replaces
            // it.
            if (!ST_Ref2RowCols(refer, out r1, out c1, out r2, out c2))
                Result = -1;
            string tooltip = AttrValueAsString("tooltip", "");
            if (Result == 0)
            {
                if (uri != "" || address != "")
                {
                    _sheet.CustomHyperlinks.Add(_sheet.Cells[r1 + 1, c1 + 1, r2 + 1, c2 + 1], uri, address, tooltip, text);
                }
            }
            return Result;
        }

	}
}
