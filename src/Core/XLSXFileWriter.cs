/*
 * Builds a zip-based package. XLSXFileWriter creates the archive on a file or stream, hands out
 * entry streams and indented XmlTextWriter objects, and collects content-type entries in a
 * TXLSContentTypes list. Close must come last: it writes "[Content_Types].xml" through this same
 * writer, then closes the archive and drops both references, so the instance cannot be used again.
 * Each TXLSContentTypeItem writes a Default element keyed by extension or an Override element
 * keyed by part name. XLSMasterSharedCell only holds a row and column pair.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace NativeExcel.Core
{
	#region XLSXFileWriter class
	public class XLSXFileWriter
	{
		#region Properties
		private System.IO.Stream _stream;
		private ZipFile.ZipArchive _archive;
		private TXLSContentTypes FContentTypes;
		#endregion

		#region Constructors and Destructors
		public XLSXFileWriter()
		{
			FContentTypes = new TXLSContentTypes();
			_archive = new ZipFile.ZipArchive();
		}

		#endregion

		#region Public Methods
		public void CreateArchive(string FileName){
			if (_stream != null) throw new System.Exception("Archive is already created");
			// FileMode.Create replaces an existing file of the same name.
			_stream = new System.IO.FileStream(FileName, System.IO.FileMode.Create);
			_archive.CreateArchive(_stream);
		}

		public void CreateArchive(System.IO.Stream AStream){
			if (_stream != null) throw new System.Exception("Archive is already created");
			_stream =  AStream;
			_archive.CreateArchive(_stream);
		}

		public void Close(){
			// The content-types part must be written while the archive is still open, so Store
			// runs before the archive closes.
			FContentTypes.Store(this); 
			FContentTypes = null;
			_archive.Close();
			_archive = null;
		}

		public void CreateFolder(string FolderName){
			_archive.CreateFolder(FolderName);
		}

		public System.IO.Stream CreateFile(string FileName){
			return _archive.CreateFile(FileName);
		}

		public XmlTextWriter CreateXMLFile(string FileName){
			System.IO.Stream filestream = CreateFile(FileName);
			// With a null encoding, XmlTextWriter writes UTF-8 and omits the encoding attribute
			// from the declaration.
			XmlTextWriter writer = new XmlTextWriter(filestream, null);
			writer.Formatting = Formatting.Indented;
			return writer;
		}

		public void AddDefaultContentType(string Ext, string ContentType){
			// Default entries map a file extension to a content type; override entries below map a
			// single part name.
			FContentTypes.AddContentType(true, Ext, ContentType);
		}

		public void AddOverrideContentType(string PartName, string ContentType){
			FContentTypes.AddContentType(false, PartName, ContentType);
		}
		#endregion

	}
	#endregion

	#region TXLSContentTypeItem class
	public class TXLSContentTypeItem
	{
		private bool FIsDefault;
		private string FPartName;
		private string FContentType;

		#region Accessors
		internal bool IsDefault	{get{return FIsDefault;}}
		internal string PartName {get{return FPartName;}}
		internal string ContentType {get{return FContentType;}}
		#endregion

		#region Constructors and Destructors
		public TXLSContentTypeItem(bool AIsDefault, string APartName, string AContentType)
		{
			FIsDefault = AIsDefault;
			FPartName = APartName;
			FContentType = AContentType;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The Default or Override element name decides whether FPartName is written as Extension
		/// or as PartName.
		/// </summary>
		public void Store(XmlTextWriter writer)
		{
			if (FIsDefault){
				writer.WriteStartElement("Default");
				writer.WriteAttributeString("Extension", FPartName);
			}else{
				writer.WriteStartElement("Override");
				writer.WriteAttributeString("PartName", FPartName);
			}
			writer.WriteAttributeString("ContentType", FContentType);
			writer.WriteEndElement();
		}
		#endregion

					}
	#endregion

	#region TXLSContentTypes class
	public class TXLSContentTypes
	{
		private ArrayList FList;

		#region Constructors and Destructors
		public TXLSContentTypes()
		{
			FList = new ArrayList();
		}
		#endregion

		#region Public Methods
		public void Store(XLSXFileWriter xlsxwriter){
			XmlTextWriter writer = null;
			TXLSContentTypeItem cti;
			int Count = FList.Count;
			// With no entries, no "[Content_Types].xml" file is created at all.
			if (Count > 0){
				try{
				writer = xlsxwriter.CreateXMLFile("[Content_Types].xml");
				writer.WriteStartDocument();
				// All entries are written in the order they were added, inside one Types element
				// in the package content-types namespace.
				writer.WriteStartElement("", "Types", "http://schemas.openxmlformats.org/package/2006/content-types");
				for(int I = 0; I < Count; I++ ){
					cti = (TXLSContentTypeItem)FList[I];
					cti.Store(writer);
				}
				writer.WriteEndElement();
				}finally{
					// Closing the writer in finally also closes the archive entry stream, even
					// when writing an item throws.
					if (writer != null) writer.Close();
					writer = null;
				}
			}
		}
		#endregion

		public void AddContentType(bool AIsDefault, string APartName, string AContentType)		{
			TXLSContentTypeItem cti = new TXLSContentTypeItem(AIsDefault, APartName, AContentType);
			FList.Add(cti);
		}

	}
	#endregion
	
	#region XLSMasterSharedCell class
	public class XLSMasterSharedCell
	{
		#region Properties
		private int _row;
		private int _col;
		#endregion

		#region Accessors
		internal int Row {get{return _row;}}
		internal int Col {get{return _col;}}
		#endregion

		#region Constructors and Destructors
		public XLSMasterSharedCell(int r, int c)
		{
			_row = r;
			_col = c;
		}
		#endregion

	}
	#endregion
}
