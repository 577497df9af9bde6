namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// Builds the decoding tables of Huffman codes from code lengths (zlib's inftrees).
    /// </summary>
    internal static class InfTrees
    {
        private const int MAXBITS = 15;
        /// <summary>
        /// The most entries a literal/length or a distance table can need (zlib's ENOUGH_LENS and
        /// ENOUGH_DISTS).
        /// </summary>
        private const uint ENOUGH_LENS = 852;
        private const uint ENOUGH_DISTS = 592;

        /// <summary>
        /// Base values and ops (16 + extra bits) of the length codes 257..285, and of the
        /// distance codes 0..29. The entries after them mark invalid codes.
        /// </summary>
        internal static readonly ushort[] lbase = {
            3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
            35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258, 0, 0 };
        internal static readonly ushort[] lext = {
            16, 16, 16, 16, 16, 16, 16, 16, 17, 17, 17, 17, 18, 18, 18, 18,
            19, 19, 19, 19, 20, 20, 20, 20, 21, 21, 21, 21, 16, 77, 202 };
        internal static readonly ushort[] dbase = {
            1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
            257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145,
            8193, 12289, 16385, 24577, 0, 0 };
        internal static readonly ushort[] dext = {
            16, 16, 16, 16, 17, 17, 18, 18, 19, 19, 20, 20, 21, 21, 22, 22,
            23, 23, 24, 24, 25, 25, 26, 26, 27, 27, 28, 28, 29, 29, 64, 64 };

        /// <summary>
        /// Builds the table for the count code lengths lens[lensStart..] into table from next on,
        /// and advances next past it. bits gives the wanted root bits and returns the ones used.
        /// A second-level table's offset is counted from where this table starts. Returns Z_OK,
        /// or Z_DATA_ERROR for an over-subscribed or incomplete set of lengths.
        /// </summary>
        public static CompressionReturnCode inflate_table(codetype type, ushort[] lens, uint lensStart,
            uint count, Codes table, ref uint next, ref uint bits, ushort[] work)
        {
            uint len, sym, min, max, root, curr, drop;
            int left;
            uint used, huff, incr, fill, low, mask;
            Code here;
            uint start = next;  // where this table starts
            uint pos;           // where the current (sub-)table starts
            ushort[] bas, ext;
            uint match;
            ushort[] cnt = new ushort[MAXBITS + 1];
            ushort[] offs = new ushort[MAXBITS + 1];

            for (sym = 0; sym < count; sym++)
                cnt[lens[lensStart + sym]]++;

            root = bits;
            for (max = MAXBITS; max >= 1; max--)
                if (cnt[max] != 0) break;
            if (root > max) root = max;
            if (max == 0)
            {
                // No symbols at all: two entries that mark invalid codes.
                here = new Code(64, 1, 0);
                table.setCode(next++, here);
                table.setCode(next++, here);
                bits = 1;
                return CompressionReturnCode.Z_OK;
            }
            for (min = 1; min < max; min++)
                if (cnt[min] != 0) break;
            if (root < min) root = min;

            left = 1;
            for (len = 1; len <= MAXBITS; len++)
            {
                left <<= 1;
                left -= cnt[len];
                if (left < 0) return CompressionReturnCode.Z_DATA_ERROR;   // over-subscribed
            }
            if (left > 0 && (type == codetype.CODES || max != 1))
                return CompressionReturnCode.Z_DATA_ERROR;                  // incomplete set

            // Sorts the symbols by length, and by symbol within a length.
            offs[1] = 0;
            for (len = 1; len < MAXBITS; len++)
                offs[len + 1] = (ushort)(offs[len] + cnt[len]);
            for (sym = 0; sym < count; sym++)
                if (lens[lensStart + sym] != 0) work[offs[lens[lensStart + sym]]++] = (ushort)sym;

            switch (type)
            {
                case codetype.CODES:
                    bas = ext = work;   // not used
                    match = 20;
                    break;
                case codetype.LENS:
                    bas = lbase;
                    ext = lext;
                    match = 257;
                    break;
                default:
                    bas = dbase;
                    ext = dext;
                    match = 0;
                    break;
            }

            huff = 0;
            sym = 0;
            len = min;
            pos = start;
            curr = root;
            drop = 0;
            low = uint.MaxValue;
            used = 1u << (int)root;
            mask = used - 1;

            if ((type == codetype.LENS && used > ENOUGH_LENS) ||
                (type == codetype.DISTS && used > ENOUGH_DISTS))
                return CompressionReturnCode.Z_DATA_ERROR;

            for (; ; )
            {
                here.bits = (byte)(len - drop);
                if (work[sym] + 1u < match)
                {
                    here.op = 0;
                    here.val = work[sym];
                }
                else if (work[sym] >= match)
                {
                    here.op = (byte)ext[work[sym] - match];
                    here.val = bas[work[sym] - match];
                }
                else
                {
                    here.op = 32 + 64;  // end of block
                    here.val = 0;
                }

                // Fills every entry whose low bits are this code.
                incr = 1u << (int)(len - drop);
                fill = 1u << (int)curr;
                min = fill;             // the size of the current table
                do
                {
                    fill -= incr;
                    table.setCode(pos + (huff >> (int)drop) + fill, here);
                } while (fill != 0);

                // The next code, in bit-reversed order.
                incr = 1u << (int)(len - 1);
                while ((huff & incr) != 0)
                    incr >>= 1;
                if (incr != 0)
                {
                    huff &= incr - 1;
                    huff += incr;
                }
                else
                    huff = 0;

                sym++;
                if (--cnt[len] == 0)
                {
                    if (len == max) break;
                    len = lens[lensStart + work[sym]];
                }

                // A code longer than the root starts a new sub-table.
                if (len > root && (huff & mask) != low)
                {
                    if (drop == 0) drop = root;
                    pos += min;
                    curr = len - drop;
                    left = 1 << (int)curr;
                    while (curr + drop < max)
                    {
                        left -= cnt[curr + drop];
                        if (left <= 0) break;
                        curr++;
                        left <<= 1;
                    }
                    used += 1u << (int)curr;
                    if ((type == codetype.LENS && used > ENOUGH_LENS) ||
                        (type == codetype.DISTS && used > ENOUGH_DISTS))
                        return CompressionReturnCode.Z_DATA_ERROR;
                    low = huff & mask;
                    table.setCode(start + low, new Code((byte)curr, (byte)root, (ushort)(pos - start)));
                }
            }

            // An incomplete code (only a single length-1 code may be) gets an invalid marker.
            if (huff != 0)
                table.setCode(pos + huff, new Code(64, (byte)(len - drop), 0));

            next = start + used;
            bits = root;
            return CompressionReturnCode.Z_OK;
        }
    }
}
