/*
 * Decodes zlib-wrapped or raw deflate data into a Z_Stream's output buffer as a state machine that
 * can stop and resume. Each Inflate call copies the stream position into an InflateRegister. It
 * then steps through modes for the header, block type, stored copy, table building, symbol
 * decoding and the Adler-32 trailer. Finally it writes the register back, saves recent output into
 * a circular window, and updates the totals and the check value. All progress lives in fields, so
 * a call may stop mid-block and the next call resumes there. inflate_fast handles long runs of
 * symbols when input and output room allow.
 */
using System;

namespace NativeExcel.Compression.Zlib
{
    class inf_leave : Exception
    {
        public inf_leave()
        {
        }
        public inf_leave(string closeStream)
            : base(closeStream)
        {
        }
    }

    /// <summary>
    /// Decoder state for one stream. The fields persist between Inflate calls, so decoding resumes
    /// exactly where the previous call ran out of input or output space.
    /// </summary>
    internal sealed class Inflater
    {
        /// <summary>
        /// Order in which a dynamic block header lists the 19 code-length code lengths. LENLENS
        /// stores the i-th 3-bit value at lens[order[i]] and zeroes any positions not sent, so
        /// lens[0..18] ends up indexed by symbol.
        /// </summary>
        internal static readonly ushort[] order = {
        16, 17, 18, 0, 8, 7, 9, 6,
        10, 5, 11, 4, 12, 3, 13, 2,
        14, 1, 15 };

        /// <summary>
        /// Stream whose buffers, positions and counters every mode reads and updates. It is set
        /// once by InflateInit and never replaced.
        /// </summary>
        Z_Stream strm;
        /// <summary>
        /// Selects the next case of Inflate's switch. It starts at HEAD; the DONE and BAD cases
        /// leave it unchanged, so later calls return the same result.
        /// </summary>
        InflateMode mode = InflateMode.HEAD;    // current inflate mode

        // mode dependent information
        bool last;          // true if processing last block
        /// <summary>
        /// Derived by InflateInit: a negative windowBits gives 0 (raw deflate, with no header or
        /// trailer), otherwise it is (windowBits &gt;&gt; 4) + 1, so 15 gives 1. Every use tests
        /// only whether it is nonzero.
        /// </summary>
        int wrap;            // bit 0 true for zlib, bit 1 true for gzip
        bool havedict;      // true if dictionary provided
        /// <summary>
        /// Reset to 32768, then set to 1 &lt;&lt; len from the header's window field, e.g. 32768
        /// for a header nibble of 7.
        /// </summary>
        uint dmax;              // zlib header max distance (INFLATE_STRICT)
        /// <summary>
        /// Running Adler-32 of all output so far. CHECK compares it with the stream trailer, and
        /// each update is also copied into strm.adler.
        /// </summary>
        ulong check;             // protected copy of check value
        /// <summary>
        /// Bytes produced across all calls, advanced alongside strm.TotalOut.
        /// </summary>
        ulong total;             // protected copy of output counter

        // sliding window
        uint wbits;             // log base 2 of requested window size
        /// <summary>
        /// Stays 0 until updatewindow first runs, then becomes 1 &lt;&lt; wbits. From then on the
        /// exit path saves every call's output into the window.
        /// </summary>
        uint wsize;             // window size or zero if not using window
        uint whave;             // valid bytes in the window
        /// <summary>
        /// Circular position where the next saved output byte goes. Once whave equals wsize, the
        /// oldest byte sits at write.
        /// </summary>
        uint write;             // window write index
        byte[] window;          // allocated sliding window, if needed

        // bit accumulator
        internal ulong hold;    // input bit accumulator
        /// <summary>
        /// inflate_fast starts from these two fields and stores back into them; the switch in
        /// Inflate works on the InflateRegister copy instead.
        /// </summary>
        internal uint bits;        // number of bits in "in"

        // for string and stored block copying
        internal uint length;      // literal or length of data to copy
        /// <summary>
        /// Match distance built up in DIST and DISTEXT and consumed by MATCH.
        /// </summary>
        uint offset;      // distance back to copy string from

        // for table and code decoding
        uint extra;       // extra bits needed

        // fixed and dynamic code tables
        Codes lencode;   // starting table for length/literal codes...
        Codes distcode; // starting table for distance codes...
        uint lenbits;      // index bits for lencode
        uint distbits;     // index bits for distcode

        /// <summary>
        /// These three header counts are read in TABLE. After the range check, ncode is 4 to 19,
        /// nlen 257 to 286 and ndist 1 to 30.
        /// </summary>
        uint ncode;        // number of code length code lengths
        uint nlen;         // number of length code lengths
        uint ndist;        // number of distance code lengths
        /// <summary>
        /// Count of lengths stored so far. It is kept in a field so LENLENS and CODELENS resume at
        /// the right position after a call runs out of input.
        /// </summary>
        uint have;         // number of code lengths in lens[]
        /// <summary>
        /// Index into codes where the next table will be placed. inflate_table receives it by ref
        /// and advances it, which is how the distance table lands right after the literal/length
        /// table.
        /// </summary>
        uint next;      // next available space in codes[]

        /// <summary>
        /// First holds the 19 code-length code lengths, then up to nlen + ndist lengths, at most
        /// 286 + 30 = 316.
        /// </summary>
        ushort[] lens = new ushort[320];     // temporary storage for code lengths
        ushort[] work = new ushort[288];     // work area for code table building

        /// <summary>
        /// Backing store shared by the code-length, literal/length and distance tables. Each
        /// dynamic block rebuilds them from index 0, overwriting the previous block's tables.
        /// </summary>
        Codes codes = new Codes(2048); //enough room for incomplete codes

        /// <summary>
        /// Binds the decoder to z_stream and throws ZException when InflateInit rejects the stream
        /// or window size. For example, WindowBits 15 expects a zlib header and -15 expects raw
        /// deflate data.
        /// </summary>
        public Inflater(Z_Stream z_stream, int WindowBits)
        {
            CompressionReturnCode ret = InflateInit(z_stream, WindowBits);
            if (ret != CompressionReturnCode.Z_OK)
                throw new ZException("Inflater initialization error");
        }

        /// <summary>
        /// Validates the arguments, derives wrap and wbits from windowBits, and ends with
        /// inflateReset so decoding starts at HEAD. Returns Z_STREAM_ERROR for a null stream or for
        /// window bits outside 8..15.
        /// </summary>
        CompressionReturnCode InflateInit(Z_Stream z_stream, int windowBits)
        {
            if (z_stream == null)
                return CompressionReturnCode.Z_STREAM_ERROR;
            strm = z_stream;
            strm.ErrorMessage = null;
            /* extract wrap request from windowBits parameter */
            if (windowBits < 0)
            {
                wrap = 0;
                // The sign only marks raw mode; the magnitude is the window size.
                windowBits = -windowBits;
            }
            else
            {
                wrap = (windowBits >> 4) + 1;
            }

            /* set number of window bits, free window if different */
            if (windowBits < 8 || windowBits > 15)
            {
                // The range is checked after the sign is removed, so both 15 and -15 pass while 16
                // or -7 fail.
                return CompressionReturnCode.Z_STREAM_ERROR;
            }
            wbits = (uint)windowBits;
            // The window is allocated later by updatewindow, sized from wbits.
            window = null;

            /* initialize state */
            return inflateReset();
        }

        /// <summary>
        /// Returns every field to the start-of-stream state while keeping strm, wrap and wbits, and
        /// points both table cursors at the start of codes.
        /// </summary>
        CompressionReturnCode inflateReset()
        {
            if (strm == null) return CompressionReturnCode.Z_STREAM_ERROR;
            strm.Reset();
            // 1 is the starting value of an Adler-32 sum.
            strm.adler = 1;
            total = 0;
            mode = InflateMode.HEAD;
            last = false;
            havedict = false;
            dmax = 32768u;

            /* reset window */
            wsize = 0u;
            // Marks the window empty; updatewindow refills it from later output.
            whave = 0u;
            write = 0u;

            /* reset bit accumulator */
            hold = 0;
            bits = 0u;
            /* start code tables at the beginning of codes */
            next = 0u;
            lencode = new Codes(codes, next);
            distcode = new Codes(codes, next);
            return CompressionReturnCode.Z_OK;
        }

        /// <summary>
        /// Extends an Adler-32 sum over len bytes of buf starting at offset.
        /// </summary>
        ulong UPDATE(ulong adler, byte[] buf, uint offset, uint len)
        {
            return Adler32.adler32(adler, buf, offset, len);
        }
        /// <summary>
        /// Selects the prebuilt fixed Huffman tables used by block type 1, indexed by 9 and 5 bits.
        /// The shared codes array is left untouched.
        /// </summary>
        void fixedtables()
        {
            lencode = new Codes(Codes.lenfix, 0u);
            lenbits = 9u;
            distcode = new Codes(Codes.distfix, 0u);
            distbits = 5u;
        }
        /// <summary>
        /// Swaps the four bytes of the low 32 bits, because the dictionary id and the trailer
        /// arrive most significant byte first while the accumulator fills from the low end. For
        /// example, 0x78563412 becomes 0x12345678; bits above 32 are dropped.
        /// </summary>
        ulong REVERSE(ulong q)
        {
            return (((q) >> 24) & 0xff) + (((q) >> 8) & 0xff00) +
              (((q) & 0xff00) << 8) + (((q) & 0xff) << 24);
        }

        /// <summary>
        /// Saves the output written since the current Inflate call started (a_out minus the
        /// remaining output space, ending just before NextOut) into the circular window, so later
        /// matches can reach back across calls. Returns 1 if no window array is available,
        /// otherwise 0.
        /// </summary>
        int updatewindow(uint a_out)
        {
            /* if it hasn't been done already, allocate space for the window */
            if (window == null)
            {
                // The size follows wbits, e.g. 32768 bytes for 15.
                window = new byte[1 << (int)wbits];
                if (window == null) return 1;
            }

            /* if window not in use yet, initialize */
            if (wsize == 0u)
            {
                wsize = 1u << (int)wbits;
                write = 0u;
                whave = 0u;
            }

            //Decide what to copy
            uint copy = a_out - strm.AvailableOut;

            // When at least a full window was produced, only its last wsize bytes matter. They
            // fill the window from 0, and write restarts at 0.
            if (copy >= wsize)
            {
                strm.read_from_out_buf(strm.NextOut - wsize, window, 0u, wsize);
                write = 0u;
                whave = wsize;
            }
            else
            {
                // Otherwise the copy fills from write up to the end of the window and wraps the
                // rest to the front. Example: with wsize 32768, write 32000 and copy 1000, 768
                // bytes go to 32000..32767 and the remaining 232 go to 0..231; write becomes 232
                // and the window counts as full.
                uint dist = wsize - write;
                if (dist > copy) dist = copy;
                strm.read_from_out_buf(strm.NextOut - copy, window, write, dist);
                copy -= dist;

                if (copy > 0u)
                {
                    strm.read_from_out_buf(strm.NextOut - copy, window, 0u, copy);
                    write = copy;
                    whave = wsize;
                }
                else
                {
                    // No wrap happened, so write advances and returns to 0 exactly at the end,
                    // while whave grows until the window is full.
                    write += dist;
                    if (write == wsize) write = 0;
                    if (whave < wsize) whave += dist;
                }
            }
            return 0;
        }

        /// <summary>
        /// Decodes as much as the current input and output space allow. It returns Z_OK after
        /// progress, Z_STREAM_END after a verified end, Z_NEED_DICT when a preset dictionary is
        /// required and Z_DATA_ERROR for malformed data. It returns Z_BUF_ERROR when nothing moved
        /// or when Z_FINISH was given before the end. With Z_BLOCK it also returns at each block
        /// boundary. Call it repeatedly, refilling input or draining output between calls.
        /// </summary>
        public CompressionReturnCode Inflate(FlushMode flush)
        {
            uint out_start, in_start;	/* save starting available input and output */
            InflateRegister inf_reg = new InflateRegister();
            uint n, e;	/* stored or copy length (copy) */
            Code here, prev;
            // Source cursor for MATCH, pointed at either the window or the output already written.
            mapped_arr p = new mapped_arr((byte[])null, 0);
            #region Param checks
            if (strm == null)
            {
                return CompressionReturnCode.Z_STREAM_ERROR;
            }
            if (!strm.CheckBuffer())
                return CompressionReturnCode.Z_STREAM_ERROR;
            // A call resuming at a block boundary skips the Z_BLOCK stop once, so it makes
            // progress into the next block.
            if (mode == InflateMode.TYPE) 
                mode = InflateMode.TYPEDO; /* skip check */
            // The starting input and output counts are kept so the exit path can compute what this
            // call consumed and produced.
            strm.LoadToInflateRegister(inf_reg);
            in_start = inf_reg.have;
            out_start = inf_reg.left;
            CompressionReturnCode ret = CompressionReturnCode.Z_OK;
            #endregion
            // Any exception from the loop falls through to the inf_leave label, so state is
            // written back the same way as after goto inf_leave.
            try
            {
                // Each case sets mode and then either breaks to run the switch again, jumps
                // straight into the next case, or leaves through inf_leave.
                for (; ; )
                {
                    switch (mode)
                    {
                        case InflateMode.HEAD:
                            #region HEAD, ignore header
                            // Raw deflate has no header, so decoding begins at the first block.
                            if (wrap==0)
                            {
                                mode = InflateMode.TYPEDO;
                                break;
                            }
                            strm.NEEDBITS(16, inf_reg);
                            // The first header byte is taken as the high byte and the second as
                            // the low byte, and that 16-bit value must be a multiple of 31. For
                            // the pair 0x78 0x9C, 0x789C is 30876 = 31 × 996.
                            if ((((inf_reg.BITS(8) << 8) + (inf_reg.hold >> 8)) % 31) != 0)
                            {
                                strm.ErrorMessage = "incorrect header check";
                                mode = InflateMode.BAD;
                                break;
                            }
                            // The low nibble of the first byte is the compression method; only 8
                            // (deflate) is accepted.
                            if (inf_reg.BITS(4) != 8u) /* deflate */
                            {
                                strm.ErrorMessage = "unknown compression method";
                                mode = InflateMode.BAD;
                                break;
                            }
                            inf_reg.DROPBITS(4);
                            // The next nibble is the log2 window size minus 8, so 0x78 gives 7 + 8
                            // = 15. A stream needing a larger window than wbits is rejected.
                            uint len = inf_reg.BITS(4) + 8u;
                            if (len > wbits)
                            {
                                strm.ErrorMessage = "invalid window size";
                                mode = InflateMode.BAD;
                                break;
                            }

                            dmax = 1u << (int)len;
                            strm.adler = check = Adler32.adler32(0u, null, 0u, 0u);
                            // Bit 0x200 of the accumulator is the preset-dictionary flag in the
                            // second byte. With 0x9C it is clear, so decoding goes to TYPE.
                            mode = (inf_reg.hold & 0x200) > 0 ? InflateMode.DICTID : InflateMode.TYPE;
                            // Both header bytes are consumed here.
                            inf_reg.INITBITS();
                            break;
                            #endregion
                        // Reads the 4-byte dictionary id and exposes it in strm.adler so the
                        // caller can tell which dictionary is wanted.
                        case InflateMode.DICTID:
                            strm.NEEDBITS(32, inf_reg);
                            strm.adler = check = REVERSE(inf_reg.hold);
                            inf_reg.INITBITS();
                            mode = InflateMode.DICT;
                            goto case InflateMode.DICT;
                        case InflateMode.DICT:
                            // State is written back before returning, so a later call re-enters at
                            // DICT.
                            if (!havedict)
                            {
                                strm.RestoreFromInflateRegister(inf_reg);
                                return CompressionReturnCode.Z_NEED_DICT;
                            }
                            // Once a dictionary is present, the check restarts from the initial
                            // Adler-32 value.
                            strm.adler = check = Adler32.adler32(0u, null, 0u, 0u);
                            mode = InflateMode.TYPE;
                            goto case InflateMode.TYPE;
                        // With Z_BLOCK the call returns here, between blocks, before reading the
                        // next header.
                        case InflateMode.TYPE:
                            if (flush == FlushMode.Z_BLOCK) 
                                goto inf_leave;
                            goto case InflateMode.TYPEDO;
                        case InflateMode.TYPEDO:
                            #region Type deciding
                            // After the final block, leftover bits up to the byte boundary are
                            // discarded and the trailer is read.
                            if (last)
                            {
                                inf_reg.BYTEBITS();
                                mode = InflateMode.CHECK;
                                break;
                            }
                            // The block header is one BFINAL bit followed by a 2-bit type.
                            strm.NEEDBITS(3, inf_reg);
                            last = (inf_reg.BITS(1) != 0);
                            inf_reg.DROPBITS(1);
                            switch (inf_reg.BITS(2))
                            {
                                case 0:	/* stored block */
                                    mode = InflateMode.STORED;
                                    break;
                                case 1:	/* fixed block */
                                    fixedtables();
                                    mode = InflateMode.LEN; /* decode codes */
                                    break;
                                case 2:	/* dynamic block */
                                    mode = InflateMode.TABLE;
                                    break;
                                case 3:
                                    strm.ErrorMessage = "invalid block type";
                                    mode = InflateMode.BAD;
                                    break;
                            }
                            inf_reg.DROPBITS(2);
                            break;
                            #endregion
                        case InflateMode.STORED:
                            #region Stored Block
                            // Stored data starts on a byte boundary with a 16-bit LEN and NLEN,
                            // where NLEN must be the ones' complement of LEN; for LEN 5 that is
                            // 0xFFFA.
                            inf_reg.BYTEBITS(); /* go to byte boundary */
                            strm.NEEDBITS(32, inf_reg);
                            if ((inf_reg.hold & 0xffff) != (inf_reg.hold >> 16 ^ 0xffff))
                            {
                                strm.ErrorMessage = "invalid stored block lengths";
                                mode = InflateMode.BAD;
                                break;
                            }
                            length = (uint)inf_reg.hold & 0xffff;
                            inf_reg.INITBITS();
                            mode = InflateMode.COPY;
                            goto case InflateMode.COPY;
                        case InflateMode.COPY:

                            // Each pass copies min(length, input left, output left) bytes. For
                            // example, length 1000 with 300 input bytes gives a 300-byte chunk; if
                            // either side is at zero, the call leaves to wait for more.
                            n = length;
                            if (n != 0)
                            {
                                if (n > inf_reg.have) n = inf_reg.have;
                                if (n > inf_reg.left) n = inf_reg.left;
                                if (n == 0)
                                    goto inf_leave;
                                strm.Copy(inf_reg, n);
                                break;
                            }
                            // Zero remaining stored bytes ends the block.
                            mode = InflateMode.TYPE;
                            break;
                            #endregion
                        case InflateMode.TABLE:
                            #region Table reading

                            // The 14 bits are 5 for the literal/length count minus 257, 5 for the
                            // distance count minus 1, and 4 for the code-length count minus 4. For
                            // example, a first field of 29 gives nlen 286.
                            strm.NEEDBITS(14, inf_reg);
                            nlen = inf_reg.BITS(5) + 257u;
                            inf_reg.DROPBITS(5);
                            ndist = inf_reg.BITS(5) + 1u;
                            inf_reg.DROPBITS(5);
                            ncode = inf_reg.BITS(4) + 4u;
                            inf_reg.DROPBITS(4);
                            // 286 and 30 are the largest counts deflate allows.
                            if (nlen > 286 || ndist > 30)
                            {
                                strm.ErrorMessage = "too many length or distance symbols";
                                mode = InflateMode.BAD;
                                break;
                            }
					        have=0;
                            mode = InflateMode.LENLENS;
                            goto case InflateMode.LENLENS;
                        case InflateMode.LENLENS:
                            while (have < ncode)
                            {
                                strm.NEEDBITS(3, inf_reg);
                                // Values arrive in order's sequence, so the i-th value lands at
                                // the symbol position order[i].
                                lens[order[have++]] = (ushort)inf_reg.BITS(3);
                                inf_reg.DROPBITS(3);
                            }
                            // Symbols not sent get length 0, i.e. they are unused.
                            for (; have < 19; lens[order[have++]] = 0) ;

                            next = 0;
                            lencode = new Codes(codes, 0u);
                            // lenbits requests a 7-bit root index for the code-length table;
                            // inflate_table may change it through ref.
                            lenbits = 7u;
                            ret = InfTrees.inflate_table(codetype.CODES, lens, 0, 19u, codes,
                                            ref next, ref lenbits, work);
                            if (ret != CompressionReturnCode.Z_OK)
                            {
                                strm.ErrorMessage = "invalid code lengths set";
                                mode = InflateMode.BAD;
                                break;
                            }
                            have = 0;
                            mode = InflateMode.CODELENS;
                            goto case InflateMode.CODELENS;
                        case InflateMode.CODELENS:
                            // Decodes nlen + ndist lengths with the code-length code. Symbols
                            // 0..15 are lengths themselves, 16 repeats the previous length 3..6
                            // times, 17 writes 3..10 zeros and 18 writes 11..138 zeros.
                            while (have < nlen + ndist)
                            {
                                for (; ; )
                                {
                                    // Peeks lenbits bits and pulls one more input byte at a time
                                    // until the matched entry's code length is available.
                                    here = lencode.getCode(inf_reg.BITS((int)lenbits));
                                    if (here.bits <= inf_reg.bits) break;
                                    strm.PULLBYTE(inf_reg);
                                }
                                if (here.val < 16)
                                {
                                    strm.NEEDBITS(here.bits, inf_reg);
                                    inf_reg.DROPBITS(here.bits);
                                    lens[have++] = here.val;
                                }
                                else
                                {
                                    if (here.val == 16)
                                    {
                                        strm.NEEDBITS(here.bits + 2, inf_reg);
                                        inf_reg.DROPBITS(here.bits);
                                        // Repeating the previous length requires that a previous
                                        // length exists.
                                        if (have == 0)
                                        {
                                            strm.ErrorMessage = "invalid bit length repeat";
                                            mode = InflateMode.BAD;
                                            break;
                                        }
                                        // len is the local declared in the HEAD case; switch
                                        // sections share one scope, and here it carries the value
                                        // to repeat.
                                        len = lens[have - 1];
                                        // Example: 2 extra bits holding 3 give e = 6 copies.
                                        e = 3u + inf_reg.BITS(2);
                                        inf_reg.DROPBITS(2);
                                    }
                                    else if (here.val == 17)
                                    {
                                        strm.NEEDBITS(here.bits + 3, inf_reg);
                                        inf_reg.DROPBITS(here.bits);
                                        len = 0u;
                                        e = 3u + inf_reg.BITS(3);
                                        inf_reg.DROPBITS(3);
                                    }
                                    else
                                    {
                                        strm.NEEDBITS(here.bits + 7, inf_reg);
                                        inf_reg.DROPBITS(here.bits);
                                        len = 0;
                                        // Example: 7 extra bits holding 127 give 138 zeros, the
                                        // largest run.
                                        e = 11u + inf_reg.BITS(7);
                                        inf_reg.DROPBITS(7);
                                    }
                                    // A run must not fill past the nlen + ndist lengths announced
                                    // in the header.
                                    if (have + e > nlen + ndist)
                                    {
                                        strm.ErrorMessage = "invalid bit length repeat";
                                        mode = InflateMode.BAD;
                                        break;
                                    }
                                    for (; e != 0; lens[have++] = (ushort)len, e--) ;
                                }
                            }
                            /* handle error breaks in while */
                            if (mode == InflateMode.BAD) 
                                break;
                            // The literal/length table is built from lens[0..nlen) at the start of
                            // codes with a 9-bit root; next then marks where it ends.
                            next = 0u;
                            lencode = new Codes(codes, 0u);
                            lenbits = 9u;
                            ret = InfTrees.inflate_table(codetype.LENS, lens, 0u, nlen, codes, ref next, ref lenbits, work);
                            if (ret != CompressionReturnCode.Z_OK)
                            {
                                strm.ErrorMessage = "invalid literal/lengths set";
                                mode = InflateMode.BAD;
                                break;
                            }
                            // The distance table goes right after it, built from
                            // lens[nlen..nlen+ndist) with a 6-bit root.
                            distcode = new Codes(codes, next);
                            distbits = 6u;
                            ret = InfTrees.inflate_table(codetype.DISTS, lens, nlen, ndist, codes, ref next, ref distbits, work);
                            if (ret != CompressionReturnCode.Z_OK)
                            {
                                strm.ErrorMessage = "invalid distances set";
                                mode = InflateMode.BAD;
                                break;
                            }
                            mode = InflateMode.LEN;
                            goto case InflateMode.LEN;
                            #endregion
                        case InflateMode.LEN:
                            // 6 input bytes cover the longest length/distance pair and 258 output
                            // bytes the longest match, which lets inflate_fast skip per-symbol
                            // checks. The register is written back before and reloaded after
                            // because inflate_fast reads and advances the stream positions itself.
                            if (inf_reg.have >= 6 && inf_reg.left >= 258)
                            {
                                strm.RestoreFromInflateRegister(inf_reg);

                                inflate_fast(out_start);

                                strm.LoadToInflateRegister(inf_reg);
                                break;
                            }
                            for (; ; )
                            {
                                here = lencode.getCode(inf_reg.BITS((int)lenbits));
                                if (here.bits <= inf_reg.bits) break;
                                strm.PULLBYTE(inf_reg);
                            }
                            // A nonzero op with a zero high nibble marks a link to a second-level
                            // table: val is the subtable start and op its index width. Example:
                            // with lenbits 9 and an 11-bit code, the root entry has bits 9 and op
                            // 2, and the next 2 bits pick the subtable entry.
                            if (here.op > 0 && (here.op & 0xf0) == 0)
                            {
                                prev = here;
                                for (; ; )
                                {
                                    here = lencode.getCode(prev.val + (inf_reg.BITS(prev.bits + prev.op) >> prev.bits));
                                    if ((uint)(prev.bits + here.bits) <= inf_reg.bits) break;
                                    strm.PULLBYTE(inf_reg);
                                }
                                inf_reg.DROPBITS(prev.bits);
                            }
                            inf_reg.DROPBITS(here.bits);
                            // Holds the literal byte or the base match length, depending on op.
                            length = here.val;
                            // op 0 is a literal, bit 32 is end of block and bit 64 is an invalid
                            // code; otherwise the low 4 bits count the extra length bits.
                            if (here.op == 0)
                            {
                                mode = InflateMode.LIT;
                                break;
                            }
                            if ((here.op & 32) > 0)
                            {
                                mode = InflateMode.TYPE;
                                break;
                            }
                            if ((here.op & 64) > 0)
                            {
                                strm.ErrorMessage = "invalid literal/length code";
                                mode = InflateMode.BAD;
                                break;
                            }
                            extra = (uint)(here.op & 15);
                            mode = InflateMode.LENEXT;
                            goto case InflateMode.LENEXT;
                        case InflateMode.LENEXT:
                            // Extra bits are added to the base, e.g. base 11 with one extra bit of
                            // 1 gives a length of 12.
                            if (extra != 0)
                            {
                                strm.NEEDBITS((int)extra, inf_reg);
                                length += inf_reg.BITS((int)extra);
                                inf_reg.DROPBITS((int)extra);
                            }
                            mode = InflateMode.DIST;
                            goto case InflateMode.DIST;
                        // Same two-level lookup as LEN, using the distance table.
                        case InflateMode.DIST:
                            for (; ; )
                            {
                                here = distcode.getCode(inf_reg.BITS((int)distbits));
                                if (here.bits <= inf_reg.bits) break;
                                strm.PULLBYTE(inf_reg);
                            }
                            if ((here.op & 0xf0) == 0)
                            {
                                prev = here;
                                for (; ; )
                                {
                                    here = distcode.getCode(prev.val + (inf_reg.BITS(prev.bits + prev.op) >> prev.bits));
                                    if ((uint)(prev.bits + here.bits) <= inf_reg.bits) break;
                                    strm.PULLBYTE(inf_reg);
                                }
                                inf_reg.DROPBITS(prev.bits);
                            }
                            inf_reg.DROPBITS(here.bits);
                            if ((here.op & 64) > 0)
                            {
                                strm.ErrorMessage = "invalid distance code";
                                mode = InflateMode.BAD;
                                break;
                            }
                            // Base distance; extra bits may follow.
                            offset = here.val;
                            extra = (uint)(here.op & 15);
                            mode = InflateMode.DISTEXT;
                            goto case InflateMode.DISTEXT;
                        case InflateMode.DISTEXT:
                            if (extra != 0u)
                            {
                                strm.NEEDBITS((int)extra, inf_reg);
                                offset += inf_reg.BITS((int)extra);
                                inf_reg.DROPBITS((int)extra);
                            }
                            // A match may reach back only over bytes that exist: whave in the
                            // window plus the out_start - left bytes written in this call.
                            // Example: whave 100 and 50 bytes written now allow distances up to
                            // 150.
                            if (offset > whave + out_start - inf_reg.left)
                            {
                                strm.ErrorMessage = "invalid distance too far back";
                                mode = InflateMode.BAD;
                                break;
                            }
                            mode = InflateMode.MATCH;
                            goto case InflateMode.MATCH;
                        case InflateMode.MATCH:
                            if (inf_reg.left == 0) 
                                goto inf_leave;
                            // n is the output produced in this call; a longer distance starts
                            // inside the window.
                            n = out_start - inf_reg.left;
                            if (offset > n)
                            {
                                // Example: with 10 bytes written now and offset 30, the source
                                // lies 20 bytes before them. With write 5 the source wraps,
                                // starting at wsize - 15, and only 15 bytes are taken before
                                // reaching the window's end.
                                n = offset - n;
                                if (n > write)
                                {
                                    n -= write;
                                    p.Assign(window, (int)(wsize - n));
                                }
                                else
                                    p.Assign(window, (int)(write - n));
                                // The rest of the match is taken on a later pass through MATCH,
                                // from the window start or the output.
                                if (n > length) n = length;
                            }
                            else
                            {
                                // The source lies inside the current output, offset bytes behind
                                // the write position.
                                p.Assign(inf_reg.put, (int)(-offset));
                                n = length;
                            }
                            // Output space caps the chunk. While length stays above zero the mode
                            // remains MATCH, and the next pass or call continues the copy.
                            if (n > inf_reg.left) n = inf_reg.left;
                            inf_reg.left -= n;
                            length -= n;
                            // Forward byte-by-byte copying lets an overlapping match repeat a
                            // pattern: offset 1 with length 5 writes the previous byte five times.
                            do
                            {
                                inf_reg.put.PUSH(p.POP());
                            } while ((n = n - 1) != 0);
                            if (length == 0) mode = InflateMode.LEN;
                            break;
                        case InflateMode.LIT:
                            // The mode stays LIT when output is full, so the already decoded byte
                            // is written on the next call.
                            if (inf_reg.left == 0) goto inf_leave;
                            inf_reg.put.PUSH((byte)length);
                            inf_reg.left--;
                            mode = InflateMode.LEN;
                            break;
                        case InflateMode.CHECK:
                            // A trailer exists only with a zlib wrapper; raw streams go straight
                            // to DONE.
                            if (wrap > 0)
                            {
                                strm.NEEDBITS(32, inf_reg);
                                // This call's output is folded into the totals and check now,
                                // because the trailer is compared against the sum over every byte,
                                // including these.
                                out_start -= inf_reg.left;
                                strm.TotalOut += out_start;
                                total += out_start;
                                if (out_start != 0)
                                    strm.adler = check = UPDATE(check, inf_reg.put.Buffer, (uint)(inf_reg.put.Offset - out_start), out_start);
                                // Resetting out_start to left keeps the exit path from counting
                                // the same bytes again.
                                out_start = inf_reg.left;
                                // The trailer stores Adler-32 most significant byte first, so it
                                // is reversed before comparing.
                                if (REVERSE(inf_reg.hold) != check)
                                {
                                    strm.ErrorMessage = "incorrect data check";
                                    mode = InflateMode.BAD;
                                    break;
                                }
                                inf_reg.INITBITS();
                            }
                            mode = InflateMode.DONE;
                            goto case InflateMode.DONE;
                        // Later calls land here again and keep returning Z_STREAM_END.
                        case InflateMode.DONE:
                            ret = CompressionReturnCode.Z_STREAM_END;
                            goto inf_leave;
                        // BAD is kept, so every later call also returns Z_DATA_ERROR.
                        case InflateMode.BAD:
                            ret = CompressionReturnCode.Z_DATA_ERROR;
                            goto inf_leave;
                        case InflateMode.MEM:
                            return CompressionReturnCode.Z_MEM_ERROR;
                        case InflateMode.SYNC:
                        default:
                            return CompressionReturnCode.Z_STREAM_ERROR;
                    }
                }
            }
            catch { }
            // The register goes back to the stream first. The window is then updated if it is
            // already in use, or if output was produced before the trailer stage, so later calls
            // can match against it.
            inf_leave:
            strm.RestoreFromInflateRegister(inf_reg);
            if ((wsize != 0u) || ((mode < InflateMode.CHECK) && (out_start != strm.AvailableOut)))
                if (updatewindow(out_start) != 0)
                {
                    mode = InflateMode.MEM;
                    return CompressionReturnCode.Z_MEM_ERROR;
                }
            // The counts become what this call consumed and produced. They are added to the totals
            // and, with a wrapper, to the check over the bytes just before NextOut.
            in_start -= strm.AvailableIn;
            out_start -= strm.AvailableOut;
            strm.TotalIn += in_start;
            strm.TotalOut += out_start;
            total += out_start;
            if (wrap > 0 && out_start != 0)
                strm.adler = check = UPDATE(check,
                    strm.buff_out, strm.NextOut - out_start, out_start);
            // A call that neither consumed nor produced anything, or a Z_FINISH call that did not
            // reach the end, reports Z_BUF_ERROR instead of Z_OK.
            if (((in_start == 0 && out_start == 0) || flush == FlushMode.Z_FINISH)
                && (ret == CompressionReturnCode.Z_OK))
                ret = CompressionReturnCode.Z_BUF_ERROR;
            return ret;
        }

        /// <summary>
        /// Decodes literals and length/distance pairs straight from the stream buffers without
        /// per-symbol exhaustion checks; Inflate calls it only with at least 6 input and 258 output
        /// bytes. It stops at an end-of-block code, at an error, or when the cursors reach margins
        /// of 5 input or 257 output bytes. It then returns whole unused bytes to the input and
        /// stores positions and the accumulator. start is the output space Inflate had on entry.
        /// </summary>
        void inflate_fast(uint start)
        {
            // The cursors start one before the next byte, matching the Offset + 1 written back at
            // exit.
            mapped_arr _in = strm.GetInMappedArray(-1); // local strm.next_in
            mapped_arr _last = new mapped_arr(_in, (int)strm.AvailableIn - 5); // have enough input while in < last
            mapped_arr _out = strm.GetOutMappedArray(-1); // local strm.next_out
            // _beg marks where this Inflate call began writing, so distances longer than _out -
            // _beg must come from the window.
            mapped_arr _beg = new mapped_arr(_out, -(int)(start - strm.AvailableOut));    // inflate()'s initial strm.next_out
            mapped_arr _end = new mapped_arr(_out, (int)strm.AvailableOut - 257);   // while strm.next_out < end, enough space to copy a maximum match
            // The window and accumulator fields are copied to locals; only hold and bits are
            // written back.
            uint wsize = this.wsize;        // window size or zero if not using window
            uint whave = this.whave;        // valid bytes in the window
            uint write = this.write;        // window write index
            byte[] window = this.window;    // allocated sliding window, if wsize != 0
            ulong hold = this.hold;       // local strm.hold
            uint bits = this.bits;         // local strm.bits
            Codes lcode = lencode;          // local strm.lencode
            Codes dcode = distcode;         // local strm.distcode
            // Example: lenbits 9 gives 0x1FF, selecting the 9-bit root index.
            uint lmask = (uint)((1 << (int)lenbits) - 1);  // mask for first level of length codes
            uint dmask = (uint)((1 << (int)distbits) - 1); // mask for first level of distance codes

            /* decode literals and length/distances until end-of-block or not enough
               input data or output space */
            uint op;                /* code bits, operation, extra bits, or */
            Code here;      /* retrieved table entry */
            uint len;               /* match length, unused bytes */
            uint dist;              /* match distance */
            mapped_arr from=new mapped_arr((byte[])null, 0); /* where to copy match from */

            do
            {			/* do until either in goes to little space OR out goes to little space */
                // Two bytes bring the accumulator to at least 15 bits, the longest deflate code.
                if (bits < 15)
                {
                    hold += (ulong)_in.PUP << (int)bits;
                    bits += 8;
                    hold += (ulong)_in.PUP << (int)bits;
                    bits += 8;
                }
                here = lcode.getCode((uint)(hold & lmask));
            // dolen is re-entered for second-level entries; the entry's code bits are consumed
            // before op is examined.
            dolen:
                op = here.bits;
                hold >>= (int)op;
                bits -= op;
                op = here.op;
                if (op == 0)
                {                      /* literal */
                    _out.PUP = (byte)here.val;
                }
                else if ((op & 16) > 0)
                {                     /* length base */
                    len = here.val;
                    op &= 15;                     /* number of extra bits */
                    if (op != 0)
                    {
                        // Length extra bits are at most 5, so one more byte is enough.
                        if (bits < op)
                        {
                            hold += (ulong)_in.PUP << (int)bits;
                            bits += 8;
                        }
                        len += (uint)hold & ((1u << (int)op) - 1u);
                        hold >>= (int)op;
                        bits -= op;
                    }
                    
                    // Refill for the distance code, which is also up to 15 bits.
                    if (bits < 15)
                    {
                        hold += (ulong)_in.PUP << (int)bits;
                        bits += 8;
                        hold += (ulong)_in.PUP << (int)bits;
                        bits += 8;
                    }
                    here = dcode.getCode((uint)(hold & dmask));
                dodist:
                    op = here.bits;
                    hold >>= (int)op;
                    bits -= op;
                    op = here.op;
                    if ((op & 16) > 0)
                    {                      /* distance base */
                        dist = here.val;
                        op &= 15;                       /* number of extra bits */
                        // Distance extra bits reach 13, so up to two bytes may be needed.
                        if (bits < op)
                        {
                            hold += (ulong)_in.PUP << (int)bits;
                            bits += 8;
                            if (bits < op)
                            {
                                hold += (ulong)_in.PUP << (int)bits;
                                bits += 8;
                            }
                        }
                        dist += (uint)hold & ((1u << (int)op) - 1u);
                        hold >>= (int)op;
                        bits -= op;
                        // op becomes the number of bytes written in this call; a larger distance
                        // reaches into the window.
                        op = (uint)(_out.Offset - _beg.Offset);
                        if (dist > op)
                        {                /* see if copy from window */
                            op = dist - op;                /* distance back in window */
                            // whave limits how far back the window can go.
                            if (op > whave)
                            {
                                strm.ErrorMessage = "invalid distance too far back";
                                mode = InflateMode.BAD;
                                goto _exit;
                            }
                            // from starts one before the window start; the branches below add the
                            // start position.
                            from.Assign(window, -1);
                            // Window content ends exactly at its buffer end, so the source starts
                            // wsize - op bytes in. After those op bytes, the rest comes from the
                            // output.
                            if (write == 0)
                            {           /* very common case */
                                from.Offset += (int)(wsize - op);
                                if (op < len)
                                {         /* some from window */
                                    len -= op;

                                    do
                                    {
                                        _out.PUP = from.PUP;
                                    } while ((op = op - 1) != 0);
                                    from.Assign(_out, (int)-dist);
                                }
                            }
                            else if (write < op)
                            {      /* wrap around window */
                                // Window content wraps: the first part starts at the buffer end
                                // from wsize + write - op, then up to write bytes come from its
                                // start, then the rest from the output. Example: wsize 32768,
                                // write 100 and op 300 copy 200 bytes from 32568, then 100 from 0,
                                // then the rest from the output.
                                from.Offset += (int)(wsize + write - op);
                                op -= write;
                                if (op < len)
                                {         /* some from end of window */
                                    len -= op;
                                    do
                                    {
                                        _out.PUP = from.PUP;
                                    } while ((op = op - 1) != 0);
                                    from.Assign(window, -1);
                                    if (write < len)
                                    {  /* some from start of window */
                                        op = write;
                                        len -= op;
                                        do
                                        {
                                            _out.PUP = from.PUP;
                                        } while ((op = op - 1) != 0);
                                        from.Assign(_out, (int)-dist);      /* rest from output */
                                    }
                                }
                            }
                            else
                            {                     /* contiguous in window */
                                // The needed bytes lie contiguously before write.
                                from.Offset += (int)(write - op);
                                if (op < len)
                                {         /* some from window */
                                    len -= op;
                                    do
                                    {
                                        _out.PUP = from.PUP;
                                    } while ((op = op - 1) != 0);
                                    from.Assign(_out, (int)-dist);     /* rest from output */
                                }
                            }

                            // Remaining bytes are copied three at a time, followed by one or two
                            // leftovers.
                            while (len > 2)
                            {
                                _out.PUP = from.PUP;
                                _out.PUP = from.PUP;
                                _out.PUP = from.PUP;
                                len -= 3;
                            }
                            if (len != 0)
                            {
                                _out.PUP = from.PUP;
                                if (len > 1)
                                    _out.PUP = from.PUP;
                            }
                        }
                        else
                        {
                            // The source overlaps the output when dist < len, which forward byte
                            // copying handles; the do-while relies on the minimum match length of
                            // 3.
                            from.Assign(_out, (int)-dist);         /* copy direct from output */
                            do
                            {                        /* minimum length is three */
                                _out.PUP = from.PUP;
                                _out.PUP = from.PUP;
                                _out.PUP = from.PUP;
                                len -= 3;
                            } while (len > 2);
                            if (len != 0)
                            {
                                _out.PUP = from.PUP;
                                if (len > 1)
                                    _out.PUP = from.PUP;
                            }
                        }
                        continue;
                    }
                    else if ((op & 64) == 0)
                    {              /* 2nd level distance code */
                        // Second-level distance entry: the next op bits index the subtable at val.
                        here = dcode.getCode(here.val + (uint)(hold & ((1u << (int)op) - 1u)));
                        goto dodist;
                    }
                    else
                    {
                        strm.ErrorMessage = "invalid distance code";
                        mode = InflateMode.BAD;
                        goto _exit;
                    }
                }
                else if ((op & 64) == 0)
                {                 /* 2nd level length code */
                    // Second-level length entry, indexed the same way.
                    here = lcode.getCode(here.val + (uint)(hold & ((1u << (int)op) - 1u)));
                    goto dolen;
                }
                else if ((op & 32) > 0)
                {                     /* end-of-block */
                    // End of block: Inflate continues at TYPE to read the next block header.
                    mode = InflateMode.TYPE;
                    break;
                }
                else
                {
                    strm.ErrorMessage = "invalid literal/length code";
                    mode = InflateMode.BAD;
                    break;
                }
            } while (_in.Offset < _last.Offset && _out.Offset < _end.Offset);
            // Whole bytes still in the accumulator are handed back to the input; for example, 21
            // bits return 2 bytes and keep 5.
            _exit: ;
            /* return unused bytes (on entry, bits < 8, so in won't go too far back) */
            len = bits >> 3;
            _in.Offset -= (int)len;
            bits -= len << 3;
            // Example: 5 bits left gives the mask 0x1F, clearing the bits above them.
            hold &= (uint)((1 << (int)bits) - 1);

            /* update state and return */
            strm.UpdateNextIn((uint)(_in.Offset + 1), (uint)(_in.Offset < _last.Offset ? 5 + (_last.Offset - _in.Offset) : 5 - (_in.Offset - _last.Offset)));
            // Remaining counts are rebuilt from the distance to _last and _end plus their margins.
            // For example, an output cursor 10 before _end leaves 267 bytes of space, and an input
            // cursor 3 before _last leaves 8 bytes.
            strm.UpdateNextOut((uint)(_out.Offset + 1), (uint)(_out.Offset < _end.Offset ? 257 + (_end.Offset - _out.Offset) : 257 - (_out.Offset - _end.Offset)));
            // The accumulator goes back to the fields; Inflate then reloads its register from the
            // stream.
            this.hold = hold;
            this.bits = bits;
        }
    }
}
