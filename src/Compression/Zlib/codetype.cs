namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// The kind of code table InfTrees.inflate_table builds.
    /// </summary>
    internal enum codetype
    {
        CODES, LENS, DISTS
    }
}
