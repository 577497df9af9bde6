using System;
using System.Collections;
using System.IO;
using System.Text;
using NativeExcel.Compression.Zlib;

namespace NativeExcel.ZipFile
{
	/// <summary>
	/// A zip archive holding the parts of a package. Reading goes through the central directory;
	/// stored and deflated entries are read. Writing deflates each file as its stream is closed
	/// and writes it whole, so the target stream is never sought.
	/// </summary>
	public class ZipArchive
	{
		private const uint SIG_LOCAL = 0x04034b50;
		private const uint SIG_CENTRAL = 0x02014b50;
		private const uint SIG_END = 0x06054b50;
		private const ushort METHOD_STORED = 0;
		private const ushort METHOD_DEFLATED = 8;

		#region Properties
		private Stream _stream;
		/// <summary>
		/// Read: lower-case entry name to ZipEntry.
		/// </summary>
		private Hashtable _entries;
		/// <summary>
		/// Write: the entries in the order written, for the central directory.
		/// </summary>
		private ArrayList _written;
		private long _position;
		private ZipEntryStream _openfile;
		#endregion

		#region Constructors and Destructors
		public ZipArchive()
		{
			_entries = new Hashtable();
			_written = new ArrayList();
		}
		#endregion

		#region Reading
		/// <summary>
		/// Reads the central directory. A stream that cannot seek is copied into memory first.
		/// </summary>
		public void OpenArchive(Stream AStream)
		{
			if (!AStream.CanSeek)
			{
				MemoryStream ms = new MemoryStream();
				AStream.CopyTo(ms);
				AStream = ms;
			}
			_stream = AStream;
			BinaryReader reader = new BinaryReader(_stream, Encoding.UTF8, true);
			// The end record is the last 22 bytes, unless a comment of up to 65535 bytes follows it.
			long end = -1;
			long low = Math.Max(0, _stream.Length - 22 - 65535);
			for (long p = _stream.Length - 22; p >= low; p--)
			{
				_stream.Position = p;
				if (reader.ReadUInt32() == SIG_END)
				{
					end = p;
					break;
				}
			}
			if (end < 0) throw new Exception("Not a zip archive");
			_stream.Position = end + 10;
			int count = reader.ReadUInt16();
			reader.ReadUInt32();
			_stream.Position = reader.ReadUInt32();
			for (int i = 0; i < count; i++)
			{
				if (reader.ReadUInt32() != SIG_CENTRAL) throw new Exception("Bad zip central directory");
				ZipEntry e = new ZipEntry();
				reader.ReadBytes(6);
				e.Method = reader.ReadUInt16();
				reader.ReadBytes(4);
				e.Crc = reader.ReadUInt32();
				e.CompressedSize = reader.ReadUInt32();
				e.Size = reader.ReadUInt32();
				int namelen = reader.ReadUInt16();
				int extralen = reader.ReadUInt16();
				int commentlen = reader.ReadUInt16();
				reader.ReadBytes(8);
				e.Offset = reader.ReadUInt32();
				e.Name = Encoding.UTF8.GetString(reader.ReadBytes(namelen));
				reader.ReadBytes(extralen + commentlen);
				_entries[e.Name.ToLowerInvariant()] = e;
			}
		}

		/// <summary>
		/// Part names are matched without regard to case and without a leading '/'. Returns the
		/// entry's bytes as a readable stream, or null when there is no such entry.
		/// </summary>
		public Stream OpenFile(string name)
		{
			ZipEntry e = (ZipEntry)_entries[name.TrimStart('/').ToLowerInvariant()];
			if (e == null) return null;
			BinaryReader reader = new BinaryReader(_stream, Encoding.UTF8, true);
			_stream.Position = e.Offset;
			if (reader.ReadUInt32() != SIG_LOCAL) throw new Exception("Bad zip entry " + e.Name);
			_stream.Position = e.Offset + 26;
			int skip = reader.ReadUInt16() + reader.ReadUInt16();
			_stream.Position = e.Offset + 30 + skip;
			byte[] data = reader.ReadBytes((int)e.CompressedSize);
			if (e.Method == METHOD_STORED) return new MemoryStream(data, false);
			if (e.Method != METHOD_DEFLATED) throw new Exception("Unsupported zip method " + e.Method);

			byte[] result = new byte[e.Size];
			Z_Stream z = new Z_Stream();
			z.PrepareInBuffer(data, 0, data.Length);
			z.PrepareOutBuffer(result, 0, result.Length);
			z.InflateInit(-15);
			if (z.Inflate(FlushMode.Z_NO_FLUSH) != CompressionReturnCode.Z_STREAM_END)
				throw new ZException("Bad deflated zip entry " + e.Name);
			return new MemoryStream(result, false);
		}
		#endregion

		#region Writing
		public void CreateArchive(Stream AStream)
		{
			_stream = AStream;
			_position = 0;
		}

		/// <summary>
		/// Writes a directory entry "name/".
		/// </summary>
		public void CreateFolder(string name)
		{
			name = name.TrimStart('/');
			if (!name.EndsWith("/")) name += "/";
			WriteEntry(name, METHOD_STORED, 0, new byte[0], 0, 0);
		}

		/// <summary>
		/// The file is written when the returned stream is closed, or at the latest by the next
		/// CreateFile or Close.
		/// </summary>
		public Stream CreateFile(string name)
		{
			FinishFile();
			_openfile = new ZipEntryStream(this, name.TrimStart('/'));
			return _openfile;
		}

		/// <summary>
		/// Finishes an open file and writes the central directory and the end record. The stream is
		/// flushed but stays open.
		/// </summary>
		public void Close()
		{
			FinishFile();
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			foreach (ZipEntry e in _written)
			{
				byte[] name = Encoding.UTF8.GetBytes(e.Name);
				w.Write(SIG_CENTRAL);
				w.Write((ushort)20);
				WriteEntryHeader(w, e, name.Length);
				w.Write((ushort)0);     // comment length
				w.Write((ushort)0);     // disk
				w.Write((ushort)0);     // internal attributes
				w.Write(e.Name.EndsWith("/") ? 0x10u : 0u);
				w.Write(e.Offset);
				w.Write(name);
			}
			long cdsize = ms.Length;
			w.Write(SIG_END);
			w.Write((ushort)0);
			w.Write((ushort)0);
			w.Write((ushort)_written.Count);
			w.Write((ushort)_written.Count);
			w.Write((uint)cdsize);
			w.Write((uint)_position);
			w.Write((ushort)0);
			_stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
			_stream.Flush();
		}

		private void FinishFile()
		{
			if (_openfile != null) _openfile.Close();
		}

		/// <summary>
		/// Called by a ZipEntryStream as it closes: deflates its data and writes the entry.
		/// </summary>
		internal void WriteFile(ZipEntryStream file)
		{
			if (_openfile == file) _openfile = null;
			byte[] data = file.GetBuffer();
			int length = (int)file.Length;
			uint crc = (uint)Adler32.crc32(0, data, 0, (uint)length);

			Z_Stream z = new Z_Stream();
			z.DeflateInit(-1, -15);
			z.PrepareInBuffer(data, 0, length);
			MemoryStream packed = new MemoryStream();
			byte[] buffer = new byte[65536];
			CompressionReturnCode ret;
			do
			{
				z.PrepareOutBuffer(buffer, 0, buffer.Length);
				ret = z.Deflate(FlushMode.Z_FINISH);
				packed.Write(buffer, 0, buffer.Length - (int)z.AvailableOut);
			} while (ret == CompressionReturnCode.Z_OK);
			if (ret != CompressionReturnCode.Z_STREAM_END) throw new ZException("Compression error");
			WriteEntry(file.Name, METHOD_DEFLATED, crc, packed.GetBuffer(), (int)packed.Length, (uint)length);
		}

		private void WriteEntry(string name, ushort method, uint crc, byte[] data, int length, uint size)
		{
			ZipEntry e = new ZipEntry();
			e.Name = name;
			e.Method = method;
			e.Crc = crc;
			e.CompressedSize = (uint)length;
			e.Size = size;
			e.Offset = (uint)_position;
			DateTime now = DateTime.Now;
			e.Time = (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2));
			e.Date = (ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day);
			_written.Add(e);

			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			byte[] bname = Encoding.UTF8.GetBytes(name);
			w.Write(SIG_LOCAL);
			WriteEntryHeader(w, e, bname.Length);
			w.Write(bname);
			_stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
			_stream.Write(data, 0, length);
			_position += ms.Length + length;
		}

		/// <summary>
		/// The fields that the local header and the central directory share, from the version
		/// needed to the extra field length.
		/// </summary>
		private void WriteEntryHeader(BinaryWriter w, ZipEntry e, int namelength)
		{
			w.Write((ushort)20);
			w.Write((ushort)0x0800);    // names are UTF-8
			w.Write(e.Method);
			w.Write(e.Time);
			w.Write(e.Date);
			w.Write(e.Crc);
			w.Write(e.CompressedSize);
			w.Write(e.Size);
			w.Write((ushort)namelength);
			w.Write((ushort)0);
		}
		#endregion

		#region ZipEntry class
		private class ZipEntry
		{
			public string Name;
			public ushort Method;
			public ushort Time;
			public ushort Date;
			public uint Crc;
			public uint CompressedSize;
			public uint Size;
			public uint Offset;
		}
		#endregion

		#region ZipEntryStream class
		/// <summary>
		/// Collects a file's bytes; closing it writes the file into the archive.
		/// </summary>
		internal class ZipEntryStream : MemoryStream
		{
			private ZipArchive _archive;
			internal string Name;

			public ZipEntryStream(ZipArchive archive, string name)
			{
				_archive = archive;
				Name = name;
			}

			protected override void Dispose(bool disposing)
			{
				if (_archive != null)
				{
					ZipArchive archive = _archive;
					_archive = null;
					archive.WriteFile(this);
				}
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}
