namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// The decoder's working copy of the stream state during one Inflate call (zlib's local
    /// variables): input left, output room, the bit accumulator and both positions.
    /// </summary>
    internal class InflateRegister
    {
        public uint have;       // available input
        public uint left;       // available output
        public ulong hold;      // bit buffer
        public uint bits;       // bits in bit buffer
        public mapped_arr put;  // next output
        public int next;        // next input

        /// <summary>
        /// The low n bits of the accumulator.
        /// </summary>
        public uint BITS(int n)
        {
            return (uint)(hold & ((1UL << n) - 1));
        }

        public void DROPBITS(int n)
        {
            hold >>= n;
            bits -= (uint)n;
        }

        public void INITBITS()
        {
            hold = 0;
            bits = 0;
        }

        /// <summary>
        /// Drops the bits up to the next byte boundary.
        /// </summary>
        public void BYTEBITS()
        {
            hold >>= (int)(bits & 7);
            bits -= bits & 7;
        }
    }
}
