/*
 * Reads and writes gzip data (RFC 1952) over a base stream, using a Z_Stream engine for raw
 * deflate and handling the gzip header and trailer itself. In compress mode, Init writes a fixed
 * 10-byte header, Write feeds caller bytes through Deflate, and Close finishes the deflate stream
 * and appends the checksum and input length. In decompress mode, Init parses and skips the header,
 * and Read refills input from the base stream, inflates into the caller's buffer and checks the
 * trailer checksum at stream end. The 4096-byte buff is the engine's output buffer when
 * compressing and its input buffer when decompressing. crc accumulates over uncompressed bytes,
 * and l_in and l_out count bytes consumed and produced.
 */
using System;
using System.IO;

namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// A class for compressing streams using the Gzip format (RFC 1952).
    /// </summary>
    public class GZipStream : Stream {
        /// <summary>
        /// Size of buff, and the largest chunk read from or written to the base stream in one call.
        /// </summary>
        private const int buffsize = 4096;
        /// <summary>
        /// Sentinel returned by get_byte; it cannot collide with a real byte, which is always
        /// 0..255.
        /// </summary>
        private const int EOF = -1;
        /// <summary>
        /// The two identification bytes every gzip member starts with; CheckHeader compares them
        /// and WriteSimpleGZHeader emits them.
        /// </summary>
        private static readonly byte[] gz_magic = {0x1f, 0x8b};

        /// <summary>
        /// Compression method byte; CheckHeader rejects any header whose method byte differs.
        /// </summary>
        private const byte Z_DEFLATED = 8;
        /// <summary>
        /// Written as the OS byte, the last of the 10 header bytes.
        /// </summary>
        private const byte OS_CODE = 11;
        /// <summary>
        /// Bits of the header flag byte. CheckHeader uses them to skip optional fields, and any bit
        /// in unknown_flags (bits 5 to 7) makes the header invalid.
        /// </summary>
        private const int CheckSum = 0x02;
        private const int ExtraField = 0x04;
        private const int OrigName = 0x08;
        private const int Comment = 0x10;
        private const int unknown_flags = 0xE0;

        private Stream _basestream;
        private CompressionMode _compressionmode;
        private FlushMode _flush;
        private byte[] buff;
        private Z_Stream z_stream;
        /// <summary>
        /// Sticky decompression status: once Read sets Z_DATA_ERROR or Z_ERRNO, later Reads throw,
        /// and after Z_STREAM_END they return 0.
        /// </summary>
        private CompressionReturnCode z_err;
        private ulong crc;
        /// <summary>
        /// Nonzero when the input did not start with the gzip magic; Read then copies bytes through
        /// unchanged instead of inflating.
        /// </summary>
        private int transparent;
        private long l_in;
        private long l_out;
        /// <summary>
        /// A byte waiting to be handed out first by Read, or -1 when none.
        /// </summary>
        private int back;
        
        /// <summary>
        /// Creates a GZipStream instance
        /// </summary>
        /// <param name="stream">
        /// The source/target stream
        /// </param>
        /// <param name="compressionmode">
        /// Compression mode (compress/decompress)
        /// </param>
        public GZipStream(Stream stream,
                                            CompressionMode compressionmode) {
            // Passes -1 as the compression level; only DeflateInit interprets it, and it is unused
            // when decompressing.
            Init(stream, compressionmode, -1);
        }

        /// <summary>
        /// Creates a GZipStream instance
        /// </summary>
        /// <param name="stream">
        /// Stream to store compressed data to
        /// </param>
        /// <param name="compressionlevel">
        /// Compression level
        /// </param>
        public GZipStream(Stream stream,int compressionlevel) {
            // Always compresses; this constructor is the only way to choose a level.
            Init(stream, CompressionMode.Compress, compressionlevel);
        }

        /// <summary>
        /// Sets all state before touching the base stream, because both branches read or write the
        /// base stream immediately.
        /// </summary>
        private void Init(Stream stream, CompressionMode compressionmode, int compressionlevel) {
            _basestream=stream;
            _compressionmode=compressionmode;
            _flush=FlushMode.Z_NO_FLUSH;
            buff=new byte[buffsize];
            z_stream=new Z_Stream();
            z_err=CompressionReturnCode.Z_OK;
            _basestream_eof=false;

            l_in=0; l_out=0;
            back=-1;

            // Seeds crc with the checksum of zero bytes, so later calls can add data
            // incrementally.
            crc=Adler32.crc32(0,null,0,0);
            transparent=0;

            if(_compressionmode==CompressionMode.Compress) {
                z_stream.PrepareInBuffer(null,0,0);
                z_stream.PrepareOutBuffer(buff,0,buffsize);
                // Window bits of -15 follow the zlib convention for raw deflate with no zlib
                // wrapper, since this class writes the gzip wrapper itself; InflateInit below uses
                // the same value.
                z_stream.DeflateInit(compressionlevel,-15);
                // The header goes out at construction, so even a stream closed without any Write
                // holds the 10 header bytes, the final deflate block and the trailer.
                WriteSimpleGZHeader();
            } else {
                // Input starts empty, so CheckHeader's first step reads from the base stream into
                // buff.
                z_stream.PrepareInBuffer(buff,0,0);
                z_stream.InflateInit(-15);

                // A header that cannot be parsed makes the constructor throw; an input that simply
                // is not gzip does not, because CheckHeader sets transparent and returns Z_OK.
                if(CheckHeader()!=CompressionReturnCode.Z_OK) {
                    throw new ZException("Invalid header");
                }
            }
        }

        #region private methods

        #region decompress utilities
        /// <summary>
        /// Returns the next input byte (0..255), or EOF (-1) once the base stream has returned
        /// zero bytes. From then on it always returns EOF.
        /// </summary>
        private int get_byte() {
            if(_basestream_eof)
                return EOF;

            if(z_stream.AvailableIn==0) {
                int t=_basestream.Read(buff,0,buffsize);
                z_stream.PrepareInBuffer(buff,0,t);
                if(z_stream.AvailableIn==0) {
                    _basestream_eof=true;
                    return EOF;
                }
            }
            // Advances past one input byte and then reads it back at offset -1 from the new
            // position.
            z_stream.UpdateNextIn(1);
            return z_stream.get_next_in(-1);
        }

        /// <summary>
        /// Assembles four bytes little-endian: 0x78, 0x56, 0x34, 0x12 give 0x12345678. Only EOF on
        /// the fourth byte sets z_err to Z_DATA_ERROR.
        /// </summary>
        private ulong getLong() {
            ulong x=(ulong)get_byte();

            x+=((ulong)get_byte())<<8;
            x+=((ulong)get_byte())<<16;

            int c=get_byte();
            if(c==EOF)
                z_err=CompressionReturnCode.Z_DATA_ERROR;

            x+=((ulong)c)<<24;
            return x;
        }

        private CompressionReturnCode CheckHeader() {
            // Before the header is parsed, buff holds only what Init or earlier reads put there,
            // which is usually nothing.
            uint len=z_stream.AvailableIn;

            if(len<2) {
                // Appends to any bytes already buffered, so a single leftover byte is kept in
                // front of the new data.
                int read=_basestream.Read(buff,(int)len,buffsize-(int)len);
                // An empty base stream gives Z_ERRNO, which makes the decompress constructor
                // throw.
                if(read==0)
                    return CompressionReturnCode.Z_ERRNO;

                z_stream.PrepareInBuffer(buff,0,(int)(len+read));
                if(z_stream.AvailableIn<2) {
                    // Fewer than two bytes in total cannot hold the magic, so the zero or one byte
                    // present is treated as plain data.
                    transparent=(int)z_stream.AvailableIn;
                    return CompressionReturnCode.Z_OK;
                }
            }

            if( z_stream.get_next_in(0)!=gz_magic[0] ||
                    z_stream.get_next_in(1)!=gz_magic[1]) {
                // Without the magic, the input is passed through unchanged; the bytes stay in the
                // input buffer for Read to copy.
                transparent=1;
                return CompressionReturnCode.Z_OK;
            }

            z_stream.UpdateNextIn(2);

            int method=get_byte();
            int flags=get_byte();
            if(method!=Z_DEFLATED ||
                    (flags&unknown_flags)!=0) {
                return CompressionReturnCode.Z_DATA_ERROR;
            }

            //discard time, xflags, OS code:
            for(len=0;len<6;len++)
                get_byte();

            //skip the extra field
            if((flags&ExtraField)!=0) {
                // The extra-field length is two bytes, little-endian; with bytes 0x05 and 0x00 it
                // is 5, and five bytes are skipped, stopping early at EOF.
                len=(uint)get_byte();
                len+=(uint)(get_byte()<<8);

                while(len--!=0 && get_byte()!=EOF);
            }

            //skip the orig file name
            if((flags&OrigName)!=0) {
                int c;

                // The original file name is zero-terminated; bytes are dropped up to and including
                // the 0, or until EOF.
                do {
                    c=get_byte();
                } while(c!=0 && c!=EOF);
            }

            //skip the .gz comment
            if((flags&Comment)!=0) {
                int c;

                do {
                    c=get_byte();
                } while(c!=0 && c!=EOF);
            }

            //Checksum
            if((flags&CheckSum)!=0) {
                // The two header-checksum bytes are skipped without being checked.
                for(len=0;len<2;len++)
                    get_byte();
            }

            // Reaching EOF anywhere in the header means it was truncated, so the result is a data
            // error even if every field looked valid.
            return _basestream_eof?CompressionReturnCode.Z_DATA_ERROR:CompressionReturnCode.Z_OK;
        }
        #endregion

        #region compress utilities
        /// <summary>
        /// Flags, modification time and extra flags are all zero, so no optional fields follow and
        /// CheckHeader-style readers skip only the fixed 10 bytes.
        /// </summary>
        private void WriteSimpleGZHeader() {
            byte[] gz_header=
                {gz_magic[0], gz_magic[1], Z_DEFLATED, 0, 0, 0, 0, 0, 0, OS_CODE};
            _basestream.Write(gz_header,0,10);
        }

        /// <summary>
        /// Runs the engine until all pending input is consumed. Whenever the output buffer is full,
        /// the whole 4096 bytes go to the base stream and buff is reused. A partly filled buff is
        /// left for the next call or for do_flush to write. Empty input skips the loop and returns
        /// Z_OK.
        /// </summary>
        private CompressionReturnCode Deflate(FlushMode flush) {
            CompressionReturnCode res=CompressionReturnCode.Z_OK;

            while(z_stream.AvailableIn!=0) {
                if(z_stream.AvailableOut==0) {
                    _basestream.Write(buff, 0, buffsize);
                    z_stream.PrepareOutBuffer(buff,0,buffsize);
                }

                // Adding the available counts before the call and subtracting them after leaves
                // the amounts consumed and produced; with 100 bytes available before and 0 after,
                // l_in grows by 100.
                l_in +=z_stream.AvailableIn;
                l_out+=z_stream.AvailableOut;
                res = z_stream.Deflate(flush);

                l_in -=z_stream.AvailableIn;
                l_out-=z_stream.AvailableOut;

                if(res!=CompressionReturnCode.Z_OK)
                    break;
            }
            return res;
        }
        #endregion
        #endregion

        #region Overrided methods

        /// <summary>
        /// Gets readability flag
        /// </summary>
        public override bool CanRead {
            get {
                // A compressing stream is never readable, whatever the base stream allows.
                if(_compressionmode==CompressionMode.Compress) return false;
                return _basestream.CanRead ;
            }
        }

        /// <summary>
        /// Gets Seekability flag
        /// </summary>
        public override bool CanSeek {
            get {
                return false;
            }
        }

        /// <summary>
        /// Gets Writability flag
        /// </summary>
        public override bool CanWrite {
            get {
                // A decompressing stream is never writable; Write relies on this to reject writes.
                if(_compressionmode==CompressionMode.Decompress) return false;
                return _basestream.CanWrite;
            }
        }

        /// <summary>
        /// Gets length of stream... Not supported...
        /// </summary>
        public override long Length {
            get {
                throw new NotSupportedException("Length: Unsupported feature");
            }
        }

        /// <summary>
        /// Gets/sets stream position... Not supported...
        /// </summary>
        public override long Position {
            get {
                throw new NotSupportedException("get Position: Unsupported feature");
            }
            set
            {
                throw new NotSupportedException("set Position: Unsupported feature");
            }
        }

        /// <summary>
        /// Seek method... Not supported...
        /// </summary>
        /// <param name="offset">Offset</param>
        /// <param name="origin">Offset start</param>
        /// <returns>Position</returns>
        public override long Seek(long offset,SeekOrigin origin) {
            throw new NotSupportedException("Seek: Unsupported feature");
        }

        /// <summary>
        /// Changes length of stream... Not supported...
        /// </summary>
        /// <param name="value">New length value</param>
        public override void SetLength(long value) {
            throw new NotSupportedException("SetLength: Unsupported feature");
        }

        /// <summary>
        /// Only acts in compress mode; in decompress mode it returns Z_OK without doing anything.
        /// Each pass first writes whatever the engine produced, then calls deflate again with the
        /// flush mode. The loop ends one pass after the engine leaves space in buff or reports
        /// stream end, so that last output is written too. For example, if a pass fills all 4096
        /// bytes, they are written and deflate runs again; if it then uses 3096 bytes, the loop
        /// writes those 3096 and stops.
        /// </summary>
        private CompressionReturnCode do_flush(FlushMode flush) {
            CompressionReturnCode err=CompressionReturnCode.Z_OK;

            if(_compressionmode==CompressionMode.Compress) {
                bool done=false;

                // No new input; the flush only drains what the engine still holds.
                z_stream.PrepareInBuffer(null,0,0);
                
                while(true) {
                    int write_size=buffsize-(int)z_stream.AvailableOut;

                    if(write_size!=0) {
                        _basestream.Write(buff,0,write_size);
                        z_stream.PrepareOutBuffer(buff,0,buffsize);
                    }

                    if(done) break;
                        l_out+=z_stream.AvailableOut;
                        err=z_stream.Deflate(flush);
                        l_out-=z_stream.AvailableOut;

                    // With nothing pending and no progress possible, the engine's buffer error is
                    // not a failure.
                    if(write_size==0 && err==CompressionReturnCode.Z_BUF_ERROR)
                        err=CompressionReturnCode.Z_OK;

                    done=z_stream.AvailableOut!=0 || err==CompressionReturnCode.Z_STREAM_END;

                    if(err!=CompressionReturnCode.Z_OK && err!=CompressionReturnCode.Z_STREAM_END)
                        break;
                }
            }

            // Stream end is the expected result of Z_FINISH, so callers see it as Z_OK.
            return err==CompressionReturnCode.Z_STREAM_END?CompressionReturnCode.Z_OK:err;
        }

        /// <summary>
        /// Writes pending bytes to underlying stream
        /// </summary>
        public override void Flush() {
            if(_compressionmode==CompressionMode.Compress) {
                // A full flush pushes all buffered compressed data to the base stream. In
                // decompress mode Flush does nothing, not even flush the base stream.
                CompressionReturnCode err=do_flush(FlushMode.Z_FULL_FLUSH);

                if(err!=CompressionReturnCode.Z_OK)
                    throw new ZException(z_stream.ErrorMessage);

                _basestream.Flush();
            }
        }

        /// <summary>
        /// Reads specified number of uncompressed data from underlaying stream
        /// </summary>
        /// <param name="buffer">Buffer which will receive uncompressed data</param>
        /// <param name="offset">Buffer offset to start from</param>
        /// <param name="count">Number of bytes to read</param>
        /// <returns>Number of uncompressed bytes readed from stream</returns>
        public override int Read(byte[] buffer, int offset, int count) {
            // A zero count returns before any state check, even on a compressing stream or after
            // an error.
            if(count==0)
                return 0;
                
            // The caller's buffer becomes the engine's output; AvailableOut then counts the space
            // still unfilled, and the final result is derived from it.
            z_stream.PrepareOutBuffer(buffer, offset, count);
            // Marks where the uncompressed bytes start whose checksum has not yet been added to
            // crc.
            mapped_arr next_out=new mapped_arr(buffer,offset);
            
            if( z_stream==null ||
                    _compressionmode!=CompressionMode.Decompress)
                throw new ZException("Stream error");

            // An earlier data or I/O error is reported again on every later call.
            if(z_err==CompressionReturnCode.Z_DATA_ERROR ||
                    z_err==CompressionReturnCode.Z_ERRNO)
                throw new ZException("Data error");

            if(z_err==CompressionReturnCode.Z_STREAM_END)
                return 0;   //EOF

            mapped_arr start_out=new mapped_arr(buffer,offset);

            // A held-back byte is placed first in the caller's buffer and counted as output before
            // inflating more.
            if(z_stream.AvailableOut>0 && back!=-1) {
                start_out.PUSH((byte)back);

                z_stream.UpdateNextOut(1);

                back=-1;

                l_out++;
                next_out.Offset+=1;

                if(last) {
                    z_err=CompressionReturnCode.Z_STREAM_END;
                    return 1;
                }
            }

            while(z_stream.AvailableOut!=0) {
                // Pass-through mode copies any buffered input first, then reads the rest straight
                // from the base stream into the caller's buffer. crc and the trailer are not used
                // in this path.
                if(transparent>0) {
                    uint len=z_stream.AvailableIn;

                    if(len>z_stream.AvailableOut)
                        len=z_stream.AvailableOut;

                    if(len!=0) {
                        z_stream.CopyInToOut((int)len);
                    }

                    if(z_stream.AvailableOut!=0) {
                        int read=
                            _basestream.Read(
                                        start_out.Buffer,
                                        (int)z_stream.NextOut,
                                        (int)z_stream.AvailableOut);
                        z_stream.UpdateNextOut(read);
                    }

                    // count becomes the number of bytes delivered: asked for 100 with 30 still
                    // free gives 70. A result of 0 marks the end of input.
                    count-=(int)z_stream.AvailableOut;
                    l_in +=count;
                    l_out+=count;

                    if(count==0)
                        _basestream_eof=true;

                    return count;
                }

                // Refills the input buffer only when it is empty. A zero-byte read marks end of
                // input, and the loop then stops after one more inflate call.
                if(z_stream.AvailableIn==0 && !_basestream_eof) {
                    int read=_basestream.Read(buff,0,buffsize);

                    z_stream.PrepareInBuffer(buff,0,read);

                    if(z_stream.AvailableIn==0) {
                        _basestream_eof=true;
                    }
                }

                l_in +=z_stream.AvailableIn;
                l_out+=z_stream.AvailableOut;
                z_err =z_stream.Inflate(FlushMode.Z_NO_FLUSH);
                l_in -=z_stream.AvailableIn;
                l_out-=z_stream.AvailableOut;

                // At the end of the deflate data, the checksum of this call's output is added.
                // next_out is then moved to the current position in buff, so the checksum after
                // the loop adds zero bytes instead of counting them again. The trailer follows: a
                // stored checksum, which must equal crc, and a length, which is read but not
                // checked.
                if(z_err==CompressionReturnCode.Z_STREAM_END) {
                    crc=Adler32.crc32(crc, next_out.Buffer,
                                (uint)next_out.Offset,
                                (uint)((ulong)z_stream.NextOut-(ulong)next_out.Offset));

                    next_out.Assign(buff,(int)z_stream.NextOut);

                    if(getLong()!=crc)
                        z_err=CompressionReturnCode.Z_DATA_ERROR;
                    else {
                        getLong();
                    }
                }

                // Stops on stream end, any error, or end of input, even when the caller's buffer
                // is not full.
                if(z_err!=CompressionReturnCode.Z_OK || _basestream_eof)
                    break;
            }
            
            // Adds the checksum of bytes produced in this call that the stream-end branch did not
            // already cover.
            crc=Adler32.crc32(crc,next_out.Buffer,
                        (uint)next_out.Offset,
                        (uint)((ulong)z_stream.NextOut-(ulong)next_out.Offset));
                        
            // An error is thrown now only when no bytes were produced. Otherwise the bytes are
            // returned, and the error, still held in z_err, makes the next Read throw.
            if(count==z_stream.AvailableOut &&
                    (z_err==CompressionReturnCode.Z_DATA_ERROR ||
                        z_err==CompressionReturnCode.Z_ERRNO))
                    throw new ZException("Data error");
            
            return (int)(count-z_stream.AvailableOut);
        }

        /// <summary>
        /// Writes specified number of bytes to underlying stream
        /// </summary>
        /// <param name="buffer">Buffer to compress and write</param>
        /// <param name="offset">Buffer offset to start from</param>
        /// <param name="count">Number of bytes to compress</param>
        public override void Write(byte[] buffer, int offset, int count) {
            // A zero count returns before the mode check.
            if(count==0)
                return;

            if(!CanWrite) {
                throw new ZException("You can't write into decompress stream!");
            }

            // The caller's bytes become the engine's input, so Deflate must consume them before
            // this method returns.
            z_stream.PrepareInBuffer(buffer, offset, count);

            // _flush is set to Z_NO_FLUSH in Init, so compressed output may stay buffered until
            // Flush or Close.
            CompressionReturnCode err=Deflate(_flush);

            // The checksum covers all count bytes, which is correct only because the check below
            // throws if any input was left unconsumed.
            crc=Adler32.crc32(crc, buffer,(uint)offset,(uint)count);

            if(err!=CompressionReturnCode.Z_OK && err!=CompressionReturnCode.Z_STREAM_END)
                throw new ZException("Compression error: "+z_stream.ErrorMessage);
                    
            if(z_stream.AvailableIn!=0)
                throw new ZException("Compression error: "+z_stream.ErrorMessage);
        }

        /// <summary>
        /// Returns "underlaying" stream
        /// </summary>
        public Stream BaseStream {
            get {return _basestream;}
        }
        
        //private values
        #region private values
        
        private void putLong(ulong x) {
            byte[] buff=new byte[4];

            for(int n=0;n<4;n++) {
                buff[n]=(byte)(x&0xff);
                x>>=8;
            }

            _basestream.Write(buff,0,4);
        }
        
        /// <summary>
        /// _basestream_eof is set by get_byte or Read once the base stream returns zero bytes;
        /// after that no further reads from the base stream are made.
        /// </summary>
        private bool _basestream_eof=false,last=false;
        #endregion
        #endregion
        
        #region Destructor
        /// <summary>
        /// Flushes pending buffers and cleans all internal structures
        /// </summary>
        /// <remarks>
        /// Closes all underlying streams
        /// </remarks>
        public override void Close() {
            // Finishes deflate, then writes the trailer. The base stream is closed even if
            // finishing throws, and it is set to null, so this instance cannot be used afterwards
            // and a second Close, such as the Dispose of a using block, does nothing.
            if(_basestream==null)
                return;
            try {
                if(_compressionmode==CompressionMode.Compress) {
                    // Z_FINISH emits the final deflate block; any result other than Z_OK means the
                    // trailer would not follow valid data, so Close throws before writing it.
                    if(do_flush(FlushMode.Z_FINISH)!=CompressionReturnCode.Z_OK) {
                        throw new ZException(z_stream.ErrorMessage);
                    }

                    // Gzip trailer order: checksum of the uncompressed data, then the input length
                    // modulo 2^32.
                    putLong(crc);
                    putLong((ulong)(l_in&0xffffffff));

                    _basestream.Flush();
                }
            }
            finally {
                _basestream.Close();
                _basestream=null;
            }
        }
        #endregion
    }
}
