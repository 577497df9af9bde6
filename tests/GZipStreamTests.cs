/*
 * Round-trips data through the zlib-based GZipStream and checks that its output is gzip the
 * framework can read. It also checks that its reader handles a named file, a bad header, a damaged
 * checksum and input that is not gzip at all.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NativeExcel.Compression.Zlib;
using Xunit;

public class GZipStreamTests
{
    static byte[] Compress(byte[] data, int chunk, bool flushBetween, int level = -1)
    {
        MemoryStream ms = new MemoryStream();
        // An explicit Close inside a using block: the Dispose after it does nothing.
        using (GZipStream gz = new GZipStream(new KeepOpen(ms), level))
        {
            for (int i = 0; i < data.Length; i += chunk)
            {
                gz.Write(data, i, Math.Min(chunk, data.Length - i));
                // Flush is called after the first write only, which puts a flush point in the
                // middle of the data.
                if (flushBetween && i == 0) gz.Flush();
            }
            gz.Close();
        }
        return ms.ToArray();
    }

    static byte[] ReadAll(Stream s)
    {
        MemoryStream result = new MemoryStream();
        // The small buffer forces many Read calls, so data must keep coming across calls until 0
        // marks the end.
        byte[] buf = new byte[3000];
        int n;
        while ((n = s.Read(buf, 0, buf.Length)) > 0) result.Write(buf, 0, n);
        return result.ToArray();
    }

    static byte[] Decompress(byte[] gz)
    {
        return ReadAll(new GZipStream(new MemoryStream(gz), CompressionMode.Decompress));
    }

    /// <summary>
    /// Text with repeats and random bytes, through several write sizes and a Flush, read back by
    /// the framework's own inflater and by this one.
    /// </summary>
    [Fact]
    public void RoundTripIsReadByAnyInflater()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < 5000; i++) sb.Append("line ").Append(i % 97).Append(" of some text\n");
        byte[] text = Encoding.ASCII.GetBytes(sb.ToString());
        byte[] random = new byte[70000];
        new Random(1).NextBytes(random);
        // Two inputs, three write sizes and three levels make 18 runs. 200000 exceeds both inputs,
        // so that size writes everything in one call, while 1000 splits the data into many writes.
        foreach (byte[] data in new[] { text, random })
            foreach (int chunk in new[] { 1000, 50000, 200000 })
                foreach (int level in new[] { -1, 0, 9 })
                {
                    byte[] gz = Compress(data, chunk, true, level);
                    byte[] framework = ReadAll(new System.IO.Compression.GZipStream(
                        new MemoryStream(gz), System.IO.Compression.CompressionMode.Decompress));
                    Assert.Equal(data, framework);
                    Assert.Equal(data, Decompress(gz));
                }
        // Without the flush, text that repeats only 97 line variants must shrink below a quarter
        // of its size.
        Assert.True(Compress(text, 4096, false).Length < text.Length / 4);
    }

    [Fact]
    public void ReadsGzipFileWithName()
    {
        byte[] text = Decompress(File.ReadAllBytes("data/words.txt.gz"));
        Assert.Equal(282837, text.Length);
        Assert.Equal("bc862733bc032478985d5d5910945f6683db3bcc0b7dfbced17bd1e60401fda3",
            Convert.ToHexString(SHA256.HashData(text)).ToLowerInvariant());
    }

    [Fact]
    public void BadHeaderThrowsFromConstructor()
    {
        byte[] gz = Compress(new byte[] { 1, 2, 3 }, 10, false);
        gz[2] = 7;  // method other than deflate
        // The header is checked in the constructor, before any Read.
        Assert.Throws<ZException>(() => new GZipStream(new MemoryStream(gz), CompressionMode.Decompress));
    }

    [Fact]
    public void DamagedCrcThrowsFromRead()
    {
        byte[] gz = File.ReadAllBytes("data/words.txt.gz");
        // The gzip trailer's last 8 bytes are the CRC-32 followed by the length. Flipping a bit of
        // the CRC is therefore expected to fail in Read, after the data has been inflated.
        gz[gz.Length - 8] ^= 1;
        Assert.Throws<ZException>(() => Decompress(gz));
    }

    [Fact]
    public void InputWithoutMagicComesBackUnchanged()
    {
        byte[] data = new byte[10000];
        new Random(2).NextBytes(data);
        // 0x41 is not the first gzip magic byte, so the stream hands the bytes back unchanged.
        data[0] = 0x41;
        Assert.Equal(data, Decompress(data));
    }

    /// <summary>
    /// GZipStream.Close closes its base stream; this keeps the bytes readable.
    /// </summary>
    class KeepOpen : MemoryStream
    {
        /// <summary>
        /// Writes go to this stream, which closing the wrapper leaves alone, so Compress can still
        /// copy its bytes.
        /// </summary>
        readonly MemoryStream target;
        public KeepOpen(MemoryStream t) { target = t; }
        public override void Write(byte[] buffer, int offset, int count) { target.Write(buffer, offset, count); }
    }
}
