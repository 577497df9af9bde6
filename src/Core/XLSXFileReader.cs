/*
 * Opens one zip archive from a file path or a caller's stream and hands out its entries, either as
 * raw streams or wrapped in XmlTextReader. An instance opens only one archive, because a second
 * OpenArchive call throws.
 */
using System;
using System.Xml;

namespace NativeExcel.Core
{
	public class XLSXFileReader
	{
		#region Properties
		private System.IO.Stream _stream;
		private ZipFile.ZipArchive _archive;
		#endregion		
		
		#region Constructors and Destructors
		public XLSXFileReader()
		{
			_archive = new ZipFile.ZipArchive();
		}
		#endregion		
		
		#region Public Methods
		public void OpenArchive(string FileName) {
			if (_stream != null) throw new System.Exception("Archive is already opened");
			// The file is opened read-only and kept in _stream, which also blocks a second open.
			_stream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			_archive.OpenArchive(_stream);
		}

		public void OpenArchive(System.IO.Stream AStream) {
			if (_stream != null) throw new System.Exception("Archive is already opened");
			_stream = AStream;
			_archive.OpenArchive(_stream);
		}

		public System.IO.Stream OpenFile(string FileName) {
			return _archive.OpenFile(FileName);
		}
		
		public XmlTextReader OpenXMLFile(string FileName) {
			XmlTextReader xmltextreader = null;
			try{
				System.IO.Stream stream = OpenFile(FileName);
				// A missing entry is turned into an exception instead of a reader over null.
				if (stream == null ) throw new System.Exception("file not opened");
				xmltextreader = new XmlTextReader(stream);
				// DTDs are ignored and the resolver is cleared, so parsing fetches no external
				// resources.
				xmltextreader.DtdProcessing = DtdProcessing.Ignore;
				xmltextreader.XmlResolver = null;
			}
			catch{
				xmltextreader = null;
				throw;
			}
			return xmltextreader;
		}
		#endregion
	}
}
