/*
 * Reversible character scrambling used for saved data and logs. Each char is shifted by a running
 * seed, and the seed advances from the plain char. Decrypt recovers the plain char first, so it
 * rebuilds the same seed sequence. The byte and Base64 forms store the starting seed in front, so
 * decoding needs no seed argument.
 */
using System;
using System.Text;

namespace SLCommonWork
    {
    public class DumbCrypt
        {
        static int SeedFunction(int seed, char value) => (seed + value + 1000000) * 3 / 7;
        public static void Encrypt(char[] buffer, int offset, int cnt, int seed)
            {
            while (cnt > 0)
                {
                char c = buffer[offset];
                // Example: seed 5 and 'A' (65) give 70; the next seed is (5+65+1000000)*3/7 =
                // 428601.
                buffer[offset] = (char)((c + seed) & 0xFFFF);
                seed = SeedFunction(seed, c);
                offset++;
                cnt--;
                }
            }
        public static void Decrypt(char[] buffer, int offset, int cnt, int seed)
            {
            while (cnt > 0)
                {
                char c = (char)((buffer[offset] - seed) & 0xFFFF);
                buffer[offset] = c;
                seed = SeedFunction(seed, c);
                offset++;
                cnt--;
                }
            }
        public static byte[] Encrypt(string value, int seed)
            {
            char[] chars=value.ToCharArray();
            Encrypt(chars, 0, chars.Length, seed);
            // Layout: the 4-byte seed in BitConverter byte order, then the scrambled chars at 2
            // bytes each.
            byte[] buffer = new byte[value.Length * 2 + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(seed), 0, buffer, 0, 4);
            Buffer.BlockCopy(chars, 0, buffer, 4, chars.Length*2);
            return buffer;
            }
        /// <summary>
        /// Seeds with Environment.TickCount, so the same text usually gives different bytes on each
        /// call.
        /// </summary>
        public static byte[] Encrypt(string value) => Encrypt(value, Environment.TickCount);
        public static string Decrypt(byte[] bytes)
            {
            int seed = BitConverter.ToInt32(bytes, 0);
            // An odd trailing byte is ignored; fewer than 4 bytes makes BitConverter throw.
            char[] chars = new char[(bytes.Length - 4) / 2];
            Buffer.BlockCopy(bytes, 4, chars, 0, chars.Length * 2);
            Decrypt(chars, 0, chars.Length, seed);
            return new string(chars);
            }
        public static string Encrypt64(string value, int seed) => Convert.ToBase64String(Encrypt(value, seed));
        public static string Encrypt64(string value) => Encrypt64(value, Environment.TickCount);
        public static string Decrypt64(string value) => Decrypt(Convert.FromBase64String(value));
        }
    }
