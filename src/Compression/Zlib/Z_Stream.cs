using System;

namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// zlib's z_stream: the input and output buffers with their positions and counts, and the
    /// inflater or deflater working on them. Positions are indexes into the arrays.
    /// </summary>
    internal class Z_Stream
    {
        /// <summary>
        /// The next_* fields are indexes into their arrays, and each avail_* counts the bytes left
        /// from that index. Only the two Update and Restore paths move them.
        /// </summary>
        internal byte[] next_in_buf;
        internal int next_in;
        private uint avail_in;
        private byte[] next_out_buf;
        private int next_out;
        private uint avail_out;

        private Inflater _inflater;
        private Deflater _deflater;

        public ulong TotalIn;
        public ulong TotalOut;
        public ulong adler;
        public string ErrorMessage;

        #region Buffers
        public void PrepareInBuffer(byte[] buffer, int offset, int length)
        {
            next_in_buf = buffer;
            next_in = offset;
            avail_in = (uint)length;
        }

        public void PrepareOutBuffer(byte[] buffer, int offset, int length)
        {
            next_out_buf = buffer;
            next_out = offset;
            avail_out = (uint)length;
        }

        public uint AvailableIn
        {
            get { return avail_in; }
        }

        public uint AvailableOut
        {
            get { return avail_out; }
        }

        public uint NextOut
        {
            get { return (uint)next_out; }
        }

        public byte[] buff_out
        {
            get { return next_out_buf; }
        }

        public int get_next_in(int i)
        {
            return next_in_buf[next_in + i];
        }

        public void UpdateNextIn(int n)
        {
            next_in += n;
            // n must not exceed avail_in. The uint subtraction would otherwise wrap to a huge
            // count instead of failing.
            avail_in -= (uint)n;
        }

        public void UpdateNextOut(int n)
        {
            next_out += n;
            avail_out -= (uint)n;
        }

        /// <summary>
        /// These overloads set position and count outright, where the int overloads above move them
        /// by a delta.
        /// </summary>
        public void UpdateNextIn(uint next, uint avail)
        {
            next_in = (int)next;
            avail_in = avail;
        }

        public void UpdateNextOut(uint next, uint avail)
        {
            next_out = (int)next;
            avail_out = avail;
        }

        public void CopyInToOut(int n)
        {
            // Copies first and advances both sides after, so n must fit both the bytes left in
            // input and the room left in output.
            Array.Copy(next_in_buf, next_in, next_out_buf, next_out, n);
            UpdateNextIn(n);
            UpdateNextOut(n);
        }

        public void read_from_out_buf(uint from, byte[] dst, uint dstOffset, uint length)
        {
            Array.Copy(next_out_buf, (int)from, dst, (int)dstOffset, (int)length);
        }

        public mapped_arr GetInMappedArray(int delta)
        {
            return new mapped_arr(next_in_buf, next_in + delta);
        }

        public mapped_arr GetOutMappedArray(int delta)
        {
            return new mapped_arr(next_out_buf, next_out + delta);
        }
        #endregion

        public void Reset()
        {
            TotalIn = 0;
            TotalOut = 0;
            ErrorMessage = null;
        }

        /// <summary>
        /// False without an output array, or with input announced and no input array.
        /// </summary>
        public bool CheckBuffer()
        {
            return next_out_buf != null && (avail_in == 0 || next_in_buf != null);
        }

        #region Inflate
        public void InflateInit(int windowBits)
        {
            _inflater = new Inflater(this, windowBits);
        }

        public CompressionReturnCode Inflate(FlushMode flush)
        {
            return _inflater.Inflate(flush);
        }

        /// <summary>
        /// Inflate works on the register's copies, so RestoreFromInflateRegister must run before
        /// leaving. Otherwise the consumed input and the held bits are lost.
        /// </summary>
        public void LoadToInflateRegister(InflateRegister reg)
        {
            reg.have = avail_in;
            reg.left = avail_out;
            reg.next = next_in;
            reg.put = new mapped_arr(next_out_buf, next_out);
            reg.hold = _inflater.hold;
            reg.bits = _inflater.bits;
        }

        public void RestoreFromInflateRegister(InflateRegister reg)
        {
            avail_in = reg.have;
            avail_out = reg.left;
            next_in = reg.next;
            // Only the offset comes back; the output array is taken to be the one loaded.
            next_out = reg.put.Offset;
            _inflater.hold = reg.hold;
            _inflater.bits = reg.bits;
        }

        public void NEEDBITS(int n, InflateRegister reg)
        {
            // Pulls whole bytes until at least n bits are held. Running dry throws inf_leave,
            // leaving what was already pulled in reg.
            while (reg.bits < (uint)n)
                PULLBYTE(reg);
        }

        /// <summary>
        /// Out of input, this leaves Inflate through inf_leave, as zlib's goto does.
        /// </summary>
        public void PULLBYTE(InflateRegister reg)
        {
            if (reg.have == 0) throw new inf_leave();
            reg.have--;
            // New bytes go above the bits already held, lowest bit first, as deflate reads them. A
            // ulong holds up to 64 bits.
            reg.hold += (ulong)next_in_buf[reg.next++] << (int)reg.bits;
            reg.bits += 8;
        }

        /// <summary>
        /// Copies n bytes of a stored block from input to output.
        /// </summary>
        public void Copy(InflateRegister reg, uint n)
        {
            // n must not exceed have, left or the inflater's remaining stored length. All four
            // counters drop together.
            Array.Copy(next_in_buf, reg.next, reg.put.Buffer, reg.put.Offset, (int)n);
            reg.next += (int)n;
            reg.put.Offset += (int)n;
            reg.have -= n;
            reg.left -= n;
            _inflater.length -= n;
        }
        #endregion

        #region Deflate
        public void DeflateInit(int level, int windowBits)
        {
            _deflater = new Deflater(this, level);
        }

        public CompressionReturnCode Deflate(FlushMode flush)
        {
            return _deflater.Deflate(flush);
        }
        #endregion
    }
}
