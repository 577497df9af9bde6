namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// A table of Code entries seen from a base offset. A view made from another table shares its
    /// entries, so tables built into the view are seen by both.
    /// </summary>
    internal class Codes
    {
        private Code[] _table;
        private uint _offset;

        /// <summary>
        /// The fixed-Huffman tables of the deflate format: 9 root bits for literals and lengths, 5
        /// for distances.
        /// </summary>
        public static readonly Codes lenfix;
        public static readonly Codes distfix;

        static Codes()
        {
            ushort[] lens = new ushort[288];
            ushort[] work = new ushort[288];
            uint sym = 0;
            while (sym < 144) lens[sym++] = 8;
            while (sym < 256) lens[sym++] = 9;
            while (sym < 280) lens[sym++] = 7;
            while (sym < 288) lens[sym++] = 8;
            uint next = 0, bits = 9;
            lenfix = new Codes(512);
            InfTrees.inflate_table(codetype.LENS, lens, 0, 288, lenfix, ref next, ref bits, work);

            for (sym = 0; sym < 32; sym++) lens[sym] = 5;
            next = 0;
            bits = 5;
            distfix = new Codes(32);
            InfTrees.inflate_table(codetype.DISTS, lens, 0, 32, distfix, ref next, ref bits, work);
        }

        public Codes(int size)
        {
            _table = new Code[size];
        }

        public Codes(Codes table, uint offset)
        {
            _table = table._table;
            _offset = table._offset + offset;
        }

        public Code getCode(uint index)
        {
            return _table[_offset + index];
        }

        internal void setCode(uint index, Code value)
        {
            _table[_offset + index] = value;
        }
    }
}
