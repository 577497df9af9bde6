/*
 * IOException subtype that Inflater throws when initialization fails.
 */
namespace NativeExcel.Compression.Zlib
{
    public class ZException : System.IO.IOException
    {
        public ZException() : base() {}
        public ZException(string ExceptionText) : base(ExceptionText) { }

    }
}
