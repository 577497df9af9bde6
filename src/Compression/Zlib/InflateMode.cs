namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// The inflater's states in zlib's order; Inflater compares mode &lt; CHECK.
    /// </summary>
    internal enum InflateMode
    {
        HEAD, DICTID, DICT, TYPE, TYPEDO, STORED, COPY, TABLE, LENLENS, CODELENS,
        LEN, LENEXT, DIST, DISTEXT, MATCH, LIT, CHECK, DONE, BAD, MEM, SYNC
    }
}
