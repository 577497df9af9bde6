namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// The two checksums of the formats: Adler-32 (zlib) and CRC-32 (gzip and zip).
    /// </summary>
    internal static class Adler32
    {
        private const uint BASE = 65521;
        /// <summary>
        /// The most bytes that can be summed before s2 could pass 2^32.
        /// </summary>
        private const uint NMAX = 5552;

        private static readonly uint[] crc_table = MakeCrcTable();

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// A null buffer gives the start value 1.
        /// </summary>
        public static ulong adler32(ulong adler, byte[] buf, uint off, uint len)
        {
            if (buf == null) return 1;
            ulong s1 = adler & 0xffff;
            ulong s2 = (adler >> 16) & 0xffff;
            while (len > 0)
            {
                uint n = len < NMAX ? len : NMAX;
                len -= n;
                while (n-- > 0)
                {
                    s1 += buf[off++];
                    s2 += s1;
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            return (s2 << 16) | s1;
        }

        /// <summary>
        /// A null buffer gives the start value 0.
        /// </summary>
        public static ulong crc32(ulong crc, byte[] buf, uint off, uint len)
        {
            if (buf == null) return 0;
            uint c = (uint)crc ^ 0xffffffffu;
            while (len-- > 0)
                c = crc_table[(c ^ buf[off++]) & 0xff] ^ (c >> 8);
            return c ^ 0xffffffffu;
        }
    }
}
