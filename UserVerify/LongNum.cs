/*
 * Converts between unsigned 32-bit numbers and base-32 codes written with the 32-character
 * alphabet in enc, where each character's index is its digit value. GetCode builds the digits by
 * repeated division, most significant first, and some overloads pad the result to seven characters
 * with the zero digit. GetNumberFrom7Code reverses this and returns the number's four bytes, which
 * VerifyCode compares against a hash.
 */
using System;

namespace UserVerify
{
    internal static class LongNum
    {
        const string enc = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";    //letter 0 is missing by design

        /// <summary>
        /// Reads the characters from the right, so the last character has weight 1 and each earlier
        /// one 32 times more; e.g. "2222232" gives 1*32 + 0 = 32.
        /// </summary>
        public static byte[] GetNumberFrom7Code(string inp)
        {
            if (inp.Length > 7)
                throw new Exception("Invalid code length");
            uint res = 0;
            var j = inp.Length - 1;
            for (var i = 0; i < inp.Length; i++)
            {
                int idx = LookupNumber(inp.Substring(j, 1));
                if (i == 0)
                    res += (uint)idx;
                else
                    res = (uint)(res + idx * Math.Pow(32, i));
                j--;
            }

            return BitConverter.GetBytes(res);
        }

        public static string GetCode(byte inp1, byte inp2, byte inp3, byte inp4)
        {
            var v = BitConverter.ToUInt32(new byte[] { inp1, inp2, inp3, inp4 }, 0);
            return GetCode(v).PadLeft(7, '2');
        }

        public static string GetDateCode(byte inp1, byte inp2, byte inp3)
        {
            var v = BitConverter.ToUInt32(new byte[] { inp1, inp2, inp3, 0 }, 0);
            return GetCode(v);
        }

        public static string GetDateCode(byte inp1, byte inp2)
        {
            var v = BitConverter.ToUInt32(new byte[] { inp1, inp2, 0, 0 }, 0);
            return GetCode(v);
        }

        public static string GetDateCode(byte inp1, byte inp2, byte inp3, byte inp4)
        {
            var v = BitConverter.ToUInt32(new byte[] { inp1, inp2, inp3, inp4 }, 0);
            return GetCode(v);
        }

        /// <summary>
        /// Only the first two bytes reach the number, because ToUInt16 reads two bytes; inp3 has no
        /// effect on the code.
        /// </summary>
        public static string GetCode(byte inp1, byte inp2, byte inp3)
        {
            var v = (uint)BitConverter.ToUInt16(new byte[] { inp1, inp2, inp3 }, 0);
            return GetCode(v).PadLeft(7, '2');
        }

        /// <summary>
        /// A character not in enc makes IndexOf return -1, which becomes 255 after the byte cast.
        /// </summary>
        public static byte LookupNumber(char s)
        {
            return (byte)enc.IndexOf(s);
        }

        static int LookupNumber(string s)
        {
            return enc.IndexOf(s, StringComparison.Ordinal);
        }

        /// <summary>
        /// e.g. 100 = 3*32 + 4 gives enc[3] then enc[4], which is "56"; values below 32 end the
        /// recursion with a single character.
        /// </summary>
        static string GetCode(uint inpNumber)
        {
            if (inpNumber < 32)
                return enc.Substring((int)inpNumber, 1);
            var remainder = 0L;
            var div = Math.DivRem(inpNumber, 32, out remainder);
            return GetCode((uint)div) + GetCode((uint)remainder);
        }
    }
}
