/*
 * Checks a license code made of a short user part and a 14-character check part against an MD5
 * hash of the fixed application name plus the user part. VerifyUser cleans the code and chooses
 * the user-part length from the total length. It decodes a count and an optional expiry from the
 * user part using LongNum's alphabet, then compares the decoded check part with the first half of
 * the hash. EditUser instead opens the Register window modally and returns what it accepted.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace UserVerify
{
    public static class VerifyCode
    {
        private const int BaseYear = 2025;
        const string appName = "PLQC";

        public static bool VerifyUser(string key, out DateOnly expiryDate, out byte count)
        {
            key = RemoveChars(key);

            int userLength;
            // The cleaned length decides the layout: 17 means three user characters with no
            // expiry, and 18 means four with a three-character expiry; both leave 14 check
            // characters.
            switch (key.Length)
            {
                case 17:
                    userLength = 3;
                    break;

                case 18:
                    userLength = 4;
                    expiryDate = DateOnly.MaxValue;
                    count = 0;
                    break;

                default:
                    expiryDate = DateOnly.MaxValue;
                    count = 0;
                    return false;
            }

            if (!VerifyUser(appName, key, userLength, out expiryDate, out count))
                return false;

            if (count > 30)
                count = 100;
            
            return true;
        }


        public static bool EditUser(string app, string alias, string prompt,
            string key, out bool? isValid, out string newKey, out int count, out DateOnly? expiryDateOnly)
        {
            var reg = new Register(app, prompt, alias, key);
            reg.ShowDialog();
            // Result comes from the EnterEvent that closed the window. Closing by other means
            // leaves it false, which gives empty outputs, with isValid still read from the window.
            if (reg.Result)
            {
                newKey = reg.LicenseCode;
                count = reg.LicenseCount;
                expiryDateOnly = reg.ExpiryDate;
                isValid = reg.IsValid;
                return true;
            }

            newKey = string.Empty;
            count = 0;
            expiryDateOnly = null;
            isValid = reg.IsValid;
            return false;
        }

        private static bool VerifyUser(string appName, string key, int userLength, out DateOnly expiryDate,
            out byte count)
        {
            var userKey = key.Substring(0, userLength);
            var licenseKey = key.Substring(userLength);
            // In the four-character layout the first three characters are the expiry digits and
            // the last is the count; e.g. user part "3462" gives the expiry from "346" and a count
            // of 0.
            var secondTo = userKey[0..(userLength - 1)];
            var fourthL = userKey.Substring(userLength - 1, 1);

            if (userLength == 4)
            {
                expiryDate = GetExpiry(secondTo);
                count = GetCount(fourthL);
            }
            else
            {
                count = GetCount(fourthL);
                expiryDate = DateOnly.MaxValue;
            }


            // The check uses the whole user part, including the expiry and count characters, so
            // changing any of them invalidates the code.
            return VerifyUser(appName, userKey, licenseKey);
        }

        static bool VerifyUser(string appname, string username, string key)
        {
            key = RemoveChars(key);

            var keyBytes = GetBytes(key);
            if (keyBytes == null)
                return false;

            var hash = GetHash(appname + username.Trim());

            // MD5 yields 16 bytes and 14 check characters decode to 8 bytes, so only the first 8
            // hash bytes are compared.
            if (hash.Length / 2 != keyBytes.Length)
                return false;

            for (int i = 0; i < keyBytes.Length; i++)
            {
                if (hash[i] != keyBytes[i])
                    return false;
            }

            return true;
        }
        
      
        private static byte GetCount(string code)
        {
            return LongNum.LookupNumber(Convert.ToChar(code));
        }
        

        private static DateOnly GetExpiry(string code, bool useDays = false)
        {
            var bytes = GetExpiryBytes(code);
            if (bytes == null)
                throw new NullReferenceException();

            // Each byte is one base-32 digit; e.g. "346" decodes to 1, 2 and 4, giving year
            // BaseYear + 1, month 2 and day 4.
            var year = BaseYear + bytes[0];
            var month = bytes[1];
            var day = bytes[2];
            if (useDays)
            {
                return new DateOnly(year, 1, 1).AddDays(month);
            }

            // Impossible dates and years above the upper limit give DateOnly.MaxValue, which
            // callers treat as no expiry.
            if (month < 1 || month > 12 || day < 1 || day > 31 || year > 2030
                || day > DateTime.DaysInMonth(year, month))
                return DateOnly.MaxValue;
            return new DateOnly(year, month, day);
        }

        static string RemoveChars(string str)
        {
            var r = new Regex("[^0-9a-zA-Z]+");
            return r.Replace(str, "");
        }

        static byte[]? GetBytes(string key)
        {
            // Every 7 characters decode to one uint stored as 4 bytes, so 14 characters give 8
            // bytes. Any exception while decoding a group makes the whole result null.
            var keyBytes = new byte[4 * key.Length / 7];

            int j = 0;
            for (int i = 0; i < key.Length - 1; i += 7)
            {
                byte[] number;
                try
                {
                    number = LongNum.GetNumberFrom7Code(key.Substring(i, 7));
                }
                catch (Exception e)
                {
                    return null;
                }

                keyBytes[j] = number[0];
                keyBytes[j + 1] = number[1];
                keyBytes[j + 2] = number[2];
                keyBytes[j + 3] = number[3];
                j += 4;
            }

            return keyBytes;
        }
        

        static byte[]? GetExpiryBytes(string key)
        {
            var keyBytes = new byte[key.Length];

            for (int j = 0; j < key.Length; j++)
            {
                keyBytes[j] = LongNum.LookupNumber(key[j]);
            }


            return keyBytes;
        }


        static byte[] GetHash(string username)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] temp = Encoding.ASCII.GetBytes(username);
                byte[] hash = md5.ComputeHash(temp);
                md5.Clear();
                return hash;
            }
        }
    }
}
