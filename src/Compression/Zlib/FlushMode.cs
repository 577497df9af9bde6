namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// zlib's flush values, with zlib's numbers.
    /// </summary>
    internal enum FlushMode
    {
        Z_NO_FLUSH = 0,
        Z_FULL_FLUSH = 3,
        Z_FINISH = 4,
        Z_BLOCK = 5
    }
}
