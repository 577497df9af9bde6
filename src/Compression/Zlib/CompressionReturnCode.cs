namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// zlib's return codes, with zlib's numbers.
    /// </summary>
    internal enum CompressionReturnCode
    {
        Z_OK = 0,
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5
    }
}
