/*
 * Reads a log file into LogMessage records. The constructor scans the raw bytes once, finding
 * records separated by the bytes 1, 2, 3 and undoing escapes in place. AddMessage then decodes
 * each record as DumbCrypt chars with seed 0 and splits it into a time, a number and four
 * length-prefixed strings. GetFiles lists the day-named .SLLog files for a date or a date range.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Win32;
using EvveVex;
using Common;

namespace SLCommonWork
    {
    public class ReadLog
        {
        List<LogMessage> Messages;
        byte[] Buffer;
        const byte Byte1 = 1, Byte2 = 2, Byte3 = 3;
        const int MaxType = 100;
        const int MaxOwner = 100;
        const int MaxSource = 1000;
        const int MaxMessage = 4000;
        const int MinCharLength = 14;
        public static List<LogMessage> Read(string name) => new ReadLog(name).Messages;
        ReadLog(string name)
            {
            Messages = new List<LogMessage>();
            Buffer = File.ReadAllBytes(name);
            int start = -1;
            int count = Buffer.Length;
            int compress = -1;
            int state = 0;
            int i = 0;
            while (i < count)
                {
                byte value = Buffer[i++];
                // Bytes 1, 2, 3 end the previous record at the 1 and start the next one after the
                // 3. Bytes before the first separator are skipped, because start is still -1.
                if (value == Byte3 && state == Byte2)
                    {
                    if (start > 0)
                        AddMessage(start, compress < 0 ? i - 3 : compress - 2);
                    start = i;
                    compress = -1;
                    state = 0;
                    continue;
                    }
                // The sequence 1, 2, 2, 3 is the escape for data bytes 1, 2, 3: the extra 2 is
                // dropped. From then on, bytes are copied down one place per escape, with compress
                // as the write index. Example: for file bytes 10..13 = 1, 2, 2, 3, i is 14,
                // compress becomes 12 and the 3 overwrites the second 2.
                if (value == Byte3 && state == Byte3)
                    compress = compress < 0 ? i - 2 : compress - 1;
                if (compress >= 0)
                    Buffer[compress++] = value;
                state = NextState(state, value);
                }
            if (start > 0)
                AddMessage(start, compress < 0 ? count : compress);
            }
        /// <summary>
        /// Tracks how much of a separator has been seen: 1 after a 1, 2 after 1, 2, and 3 after 1,
        /// 2 followed by further 2s. Any other byte resets it to 0.
        /// </summary>
        static int NextState(int state, byte value)
            {
            switch (value)
                {
            case Byte1:
                return Byte1;
            case Byte2:
                return state == Byte1 ? Byte2 : state > Byte1 ? Byte3 : 0;
            default:
                return 0;
                }
            }
        void AddMessage(int start, int finish)
            {
            // An odd trailing byte is dropped. 14 chars is the minimum record: 4 for the time, 2
            // for the number and a 2-char length for each of the four strings.
            int length = (finish - start) / 2;

            if (length < MinCharLength)
                return;
            char[] chars = new char[length];
            System.Buffer.BlockCopy(Buffer, start, chars, 0, length * 2);

            DumbCrypt.Decrypt(chars, 0, chars.Length, 0);

            LogMessage log = default(LogMessage);
            // Chars 0-3 form a FILETIME read as UTC; chars 4-5 hold the number.
            log.Time = DateTime.FromFileTimeUtc(GetLong(chars, 0));
            log.Number = GetInt(chars, 4);
            int index = 6;
            log.Type = GetString(chars, ref index);
            log.Owner = GetString(chars, ref index);
            log.Source = GetString(chars, ref index);
            log.Message = GetString(chars, ref index);
            Messages.Add(log);
            }
        /// <summary>
        /// Two chars make one int, low char first. GetLong joins two such ints and treats the low
        /// one as unsigned.
        /// </summary>
        int GetInt(char[] chars, int offset) => chars[offset] + (chars[offset + 1] << 16);
        long GetLong(char[] chars, int offset) => (uint)GetInt(chars, offset) + ((long)GetInt(chars, offset + 2) << 32);
        string GetString(char[] chars, ref int index)
            {
            int count = chars.Length;
            // Returns null when fewer than 2 chars remain for the length, so the later fields of a
            // short record stay null.
            if (index > count - 2)
                return null;
            int length = GetInt(chars, index).Minv(count - index - 2);
            string ret = new string(chars, index + 2, length);
            index += length + 2;
            return ret;
            }
        public static List<string> GetFiles(string folder, DateTime date)
            {
            var list = new List<string>();
            // A missing or unreadable folder gives an empty list.
            try
                {
                list.AddRange(Directory.GetFiles(folder, SM.New+date.ToString("yyyy_MM_dd") + "*.SLLog"));
                }
            catch { }
            return list;
            }
        public static List<string> GetFiles(string folder, DateTime start, DateTime finish)
            {
            var list=new List<string>();
            // Both ends move to the start of their day plus one and two minutes, so the finish day
            // is still reached when the loop steps a whole day at a time. Example: from day D at
            // 15:00 to day D + 2 at 08:00, files for D, D + 1 and D + 2 are listed.
            start = start.Date.AddMinutes(1);
            finish = finish.Date.AddMinutes(2);
            for (; start < finish; start=start.AddDays(1))
                {
                list.AddRange(GetFiles(folder, start));
                }
            return list;
            }
        }  
    }
