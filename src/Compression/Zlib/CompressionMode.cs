namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// Whether a GZipStream writes compressed data or reads it.
    /// </summary>
    public enum CompressionMode
    {
        Compress,
        Decompress
    }
}
