namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// One decoding table entry. op 0 is a literal, 16 + n a length or distance base with n extra
    /// bits, 1..15 a link to a second-level table, 32 end of block, 64 an invalid code. bits is
    /// the code length and val the literal, base value or table offset.
    /// </summary>
    internal struct Code
    {
        public byte op;
        public byte bits;
        public ushort val;

        public Code(byte op, byte bits, ushort val)
        {
            this.op = op;
            this.bits = bits;
            this.val = val;
        }
    }
}
