/*
 * Encodes strings as chunks and decodes them again. Each chunk is the text followed by a separator
 * character and the text's length in decimal. Join writes chunks into an SM. SepSplit reads from
 * the end: trailing digits give a length, the character before them is the separator, and the
 * length characters before that are the chunk. Split keeps only the chunk texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex
{
    public static class ChunkString
    {

        public static void AddChunkHeader(this SM sm, Int32 length, Char sep = '`') { sm.Add(sep).Add(length); }
        public static void AddChunkString(this SM sm, String value, Char sep = '`')
        {
            sm.Add(value);
            sm.AddChunkHeader(value.Length, sep);
        }
        /// <summary>
        /// Writes a header covering everything written since position index, so a chunk can be
        /// built from several pieces and closed afterwards.
        /// </summary>
        public static void CloseChunk(this SM sm, Int32 index, Char sep = '`') { sm.AddChunkHeader(sm.Length - index - 0, sep); }
        public static String Join(Char sep, params String[] values)
        {
            var sm = (SM)"";
            foreach (var item in values) sm.AddChunkString(item, sep);
            return (String)sm;
        }
        public class SepString
        {
            public SepString(Char sep, String str) { _Sep = sep; _String = str; }
            protected Char _Sep;
            public Char Sep { get { return _Sep; } }
            protected String _String;
            public String String { get { return _String; } }
        }
        public static SepString[] SepSplit(String value)
        {
            var list = new List<SepString>();
            var index = value.Length;
            while (index > 0)
            {
                var num = 0;
                var mult = 1;
                Char chr;
                do
                {
                    index--;
                    chr = value[index];
                    if (chr < '0' || chr > '9') break;
                    num += mult * (chr - '0');
                    mult *= 10;
                } while (index > 0);
                // If a length is longer than the text left before it, decoding stops, and the
                // chunks read so far are still returned.
                if (num > index) break;
                // For example, "ab`2c`1" gives "c" with separator ` first, then "ab". Inserting at
                // 0 puts the chunks back in the order they were written.
                list.Insert(0, new SepString(chr, value.Substring(index - num, num)));
                index -= num;
            }
            return list.ToArray();
        }
        public static String[] Split(String value)
        {
            var sepstrs = ChunkString.SepSplit(value);
            var strs = new String[sepstrs.Length];
            var index = 0;
            foreach (var sepstr in sepstrs) { strs[index] = sepstr.String; index++; }
            return strs;
        }
    }
}
