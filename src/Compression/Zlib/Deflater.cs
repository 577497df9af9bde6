using System;

namespace NativeExcel.Compression.Zlib
{
    /// <summary>
    /// Raw deflate (no zlib header or trailer) on a Z_Stream. Repeated strings are found in a 32 KB
    /// window through hash chains and written with the fixed Huffman codes; level 0 writes stored
    /// blocks. All input is taken on every call; output that does not fit the room waits in
    /// pending for later calls.
    /// </summary>
    internal sealed class Deflater
    {
        private const int WSIZE = 32768;
        private const int WMASK = WSIZE - 1;
        private const int MIN_MATCH = 3;
        private const int MAX_MATCH = 258;
        private const int MIN_LOOKAHEAD = MAX_MATCH + MIN_MATCH + 1;
        /// <summary>
        /// Matches reach back no farther, so a match never starts in the part of the window that
        /// the next slide drops.
        /// </summary>
        private const int MAX_DIST = WSIZE - MIN_LOOKAHEAD;
        private const int HASH_BITS = 15;
        private const int HASH_MASK = (1 << HASH_BITS) - 1;
        private const int STORED_MAX = 65535;
        private const int END_BLOCK = 256;

        /// <summary>
        /// How many earlier strings are compared, by level 1..9.
        /// </summary>
        private static readonly int[] max_chain = { 0, 4, 8, 16, 32, 64, 128, 256, 1024, 4096 };

        /// <summary>
        /// The fixed literal/length codes, bit-reversed, since deflate sends codes from their top
        /// bit while bits are packed from the low end of each byte.
        /// </summary>
        private static readonly ushort[] lit_code = new ushort[288];
        private static readonly byte[] lit_len = new byte[288];

        static Deflater()
        {
            for (int n = 0; n < 288; n++)
            {
                int code, len;
                if (n < 144) { code = 0x30 + n; len = 8; }
                else if (n < 256) { code = 0x190 + n - 144; len = 9; }
                else if (n < 280) { code = n - 256; len = 7; }
                else { code = 0xC0 + n - 280; len = 8; }
                lit_code[n] = (ushort)Reverse(code, len);
                lit_len[n] = (byte)len;
            }
        }

        private static int Reverse(int code, int len)
        {
            int r = 0;
            while (len-- > 0)
            {
                r = (r << 1) | (code & 1);
                code >>= 1;
            }
            return r;
        }

        Z_Stream strm;
        int level;
        int chain;

        // sliding window: strstart is the next byte to code, lookahead the bytes after it
        byte[] window = new byte[2 * WSIZE];
        int[] head = new int[1 << HASH_BITS];   // latest position of each hash, -1 for none
        int[] prev = new int[WSIZE];            // the position before, by position & WMASK
        int strstart;
        int lookahead;

        bool blockOpen;     // a fixed-code block is started and not ended
        bool dirty;         // input taken since the last flush
        bool finished;      // the final block is written

        // output waiting for room, and the bits not yet making a byte
        byte[] pending = new byte[4096];
        int pendingStart;
        int pendingEnd;
        ulong bitBuf;
        int bitCount;

        /// <summary>
        /// level -1 is the default (6), 0 stores, 1..9 search ever longer chains.
        /// </summary>
        public Deflater(Z_Stream z_stream, int Level)
        {
            strm = z_stream;
            level = Level < 0 ? 6 : Math.Min(Level, 9);
            chain = max_chain[level];
            Array.Fill(head, -1);
        }

        /// <summary>
        /// Z_NO_FLUSH takes the input and answers Z_OK. Z_FULL_FLUSH also hands out all data so far,
        /// ending on a byte boundary, and matching starts afresh. Z_FINISH writes the final block;
        /// Z_STREAM_END comes once every byte is out. Z_BUF_ERROR when nothing could be done.
        /// </summary>
        public CompressionReturnCode Deflate(FlushMode flush)
        {
            uint in_start = strm.AvailableIn;
            uint out_start = strm.AvailableOut;
            if (!finished)
            {
                if (in_start > 0) dirty = true;
                if (level == 0)
                    StoreInput();
                else
                {
                    while (true)
                    {
                        FillWindow();
                        Compress(false);
                        if (strm.AvailableIn == 0) break;
                    }
                }
                if (flush == FlushMode.Z_FULL_FLUSH && dirty)
                {
                    Compress(true);
                    EndBlock();
                    // An empty stored block brings the output to a byte boundary.
                    PutBits(0, 3);
                    AlignBits();
                    PutBits(0xFFFF0000u, 32);
                    Array.Fill(head, -1);
                    dirty = false;
                }
                else if (flush == FlushMode.Z_FINISH)
                {
                    Compress(true);
                    EndBlock();
                    // An empty final block with fixed codes: BFINAL 1, BTYPE 01, end of block.
                    PutBits(3, 3);
                    PutBits(lit_code[END_BLOCK], lit_len[END_BLOCK]);
                    AlignBits();
                    finished = true;
                }
            }
            Drain();
            if (finished && pendingStart == pendingEnd)
                return CompressionReturnCode.Z_STREAM_END;
            if (in_start == strm.AvailableIn && out_start == strm.AvailableOut)
                return CompressionReturnCode.Z_BUF_ERROR;
            return CompressionReturnCode.Z_OK;
        }

        #region Matching
        /// <summary>
        /// Copies as much input as the window holds, sliding it down by WSIZE first once the
        /// current position is deep in its upper half.
        /// </summary>
        private void FillWindow()
        {
            if (strstart >= WSIZE + MAX_DIST)
            {
                Array.Copy(window, WSIZE, window, 0, WSIZE);
                strstart -= WSIZE;
                for (int i = 0; i < head.Length; i++)
                    head[i] = head[i] >= WSIZE ? head[i] - WSIZE : -1;
                for (int i = 0; i < prev.Length; i++)
                    prev[i] = prev[i] >= WSIZE ? prev[i] - WSIZE : -1;
            }
            int n = Math.Min(window.Length - strstart - lookahead, (int)strm.AvailableIn);
            if (n == 0) return;
            Array.Copy(strm.next_in_buf, strm.next_in, window, strstart + lookahead, n);
            strm.UpdateNextIn(n);
            lookahead += n;
        }

        private int Hash(int p)
        {
            return ((window[p] << 10) ^ (window[p + 1] << 5) ^ window[p + 2]) & HASH_MASK;
        }

        /// <summary>
        /// Enters the string at p in its hash chain and returns the previous one with that hash.
        /// </summary>
        private int Insert(int p)
        {
            int h = Hash(p);
            int cur = head[h];
            prev[p & WMASK] = cur;
            head[h] = p;
            return cur;
        }

        /// <summary>
        /// Codes the lookahead while enough of it is there for the longest match, or all of it
        /// when flushing.
        /// </summary>
        private void Compress(bool flush)
        {
            while (lookahead >= MIN_LOOKAHEAD || (flush && lookahead > 0))
            {
                int len = 0, dist = 0;
                if (lookahead >= MIN_MATCH)
                {
                    int cur = Insert(strstart);
                    if (cur >= 0) len = LongestMatch(cur, out dist);
                }
                if (len >= MIN_MATCH)
                {
                    SendMatch(len, dist);
                    for (int i = 1; i < len; i++)
                        if (lookahead - i >= MIN_MATCH) Insert(strstart + i);
                    strstart += len;
                    lookahead -= len;
                }
                else
                {
                    SendSymbol(window[strstart]);
                    strstart++;
                    lookahead--;
                }
            }
        }

        /// <summary>
        /// Follows the chain from cur for the longest earlier string equal to the one at
        /// strstart. Returns its length (below MIN_MATCH for none) and distance.
        /// </summary>
        private int LongestMatch(int cur, out int dist)
        {
            int limit = strstart > MAX_DIST ? strstart - MAX_DIST : 0;
            int maxLen = Math.Min(MAX_MATCH, lookahead);
            int best = MIN_MATCH - 1;
            int chainLeft = chain;
            dist = 0;
            while (cur >= limit && chainLeft-- > 0)
            {
                if (window[cur + best] == window[strstart + best] && window[cur] == window[strstart])
                {
                    int len = 1;
                    while (len < maxLen && window[cur + len] == window[strstart + len]) len++;
                    if (len > best)
                    {
                        best = len;
                        dist = strstart - cur;
                        if (len >= maxLen) break;
                    }
                }
                int next = prev[cur & WMASK];
                if (next >= cur) break;     // an entry overwritten by a newer position
                cur = next;
            }
            return best;
        }
        #endregion

        #region Output
        /// <summary>
        /// Level 0: the input goes out as stored blocks of at most 65535 bytes.
        /// </summary>
        private void StoreInput()
        {
            while (strm.AvailableIn > 0)
            {
                int n = Math.Min((int)strm.AvailableIn, STORED_MAX);
                PutBits(0, 3);
                AlignBits();
                PutBits((uint)(n | (~n << 16)), 32);
                for (int i = 0; i < n; i++) PutByte(strm.next_in_buf[strm.next_in + i]);
                strm.UpdateNextIn(n);
            }
        }

        private void SendSymbol(int sym)
        {
            if (!blockOpen)
            {
                PutBits(2, 3);  // BFINAL 0, BTYPE 01: fixed codes
                blockOpen = true;
            }
            PutBits(lit_code[sym], lit_len[sym]);
        }

        private void SendMatch(int len, int dist)
        {
            int c = 28;
            while (InfTrees.lbase[c] > len) c--;
            SendSymbol(257 + c);
            PutBits((uint)(len - InfTrees.lbase[c]), InfTrees.lext[c] - 16);
            int d = 29;
            while (InfTrees.dbase[d] > dist) d--;
            PutBits((uint)Reverse(d, 5), 5);
            PutBits((uint)(dist - InfTrees.dbase[d]), InfTrees.dext[d] - 16);
        }

        private void EndBlock()
        {
            if (blockOpen)
            {
                PutBits(lit_code[END_BLOCK], lit_len[END_BLOCK]);
                blockOpen = false;
            }
        }

        private void PutBits(uint value, int count)
        {
            bitBuf |= (ulong)value << bitCount;
            bitCount += count;
            while (bitCount >= 8)
            {
                PutByte((byte)bitBuf);
                bitBuf >>= 8;
                bitCount -= 8;
            }
        }

        private void AlignBits()
        {
            if (bitCount > 0) PutBits(0, 8 - bitCount);
        }

        private void PutByte(byte value)
        {
            if (pendingEnd == pending.Length)
                Array.Resize(ref pending, pending.Length * 2);
            pending[pendingEnd++] = value;
        }

        /// <summary>
        /// Hands out as much pending output as the room takes.
        /// </summary>
        private void Drain()
        {
            int n = Math.Min(pendingEnd - pendingStart, (int)strm.AvailableOut);
            Array.Copy(pending, pendingStart, strm.buff_out, (int)strm.NextOut, n);
            strm.UpdateNextOut(n);
            pendingStart += n;
            if (pendingStart == pendingEnd)
            {
                pendingStart = 0;
                pendingEnd = 0;
            }
        }
        #endregion
    }
}
