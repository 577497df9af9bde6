namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// A moving position in a byte array, standing for a C pointer. PUSH and POP use the position
    /// and then advance; PUP advances first, as inflate_fast's pointers start one before the data.
    /// </summary>
    internal class mapped_arr
    {
        private byte[] _buffer;
        private int _offset;

        public mapped_arr(byte[] buffer, int offset)
        {
            Assign(buffer, offset);
        }

        public mapped_arr(mapped_arr other, int delta)
        {
            Assign(other, delta);
        }

        public byte[] Buffer
        {
            get { return _buffer; }
        }

        public int Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public void PUSH(byte value)
        {
            _buffer[_offset++] = value;
        }

        public byte POP()
        {
            return _buffer[_offset++];
        }

        public byte PUP
        {
            get { return _buffer[++_offset]; }
            set { _buffer[++_offset] = value; }
        }

        public void Assign(byte[] buffer, int offset)
        {
            _buffer = buffer;
            _offset = offset;
        }

        public void Assign(mapped_arr other, int delta)
        {
            _buffer = other._buffer;
            _offset = other._offset + delta;
        }
    }
}
