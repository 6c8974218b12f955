/*
 * Static helpers for UTF-8 Base64 encoding and decoding, lowercase hex MD5 digests, and random
 * tokens and numbers drawn from a cryptographic generator. Token.generate picks each character by
 * index into ConfigToken.Characters through nextInt, which redraws biased values so every index in
 * range is equally likely; getRandomNumber uses the same nextInt. Each call creates and disposes
 * its own MD5 or RandomNumberGenerator, so calls share no state.
 */
using System;
using System.Security;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace es.talsaro.utils.crypt
{
    public class Base64
    {
        /// <summary>
        /// Encode in Base64
        /// </summary>
        /// <param name="plainText">Clear text</param>
        /// <returns>Based645 Encoded text</returns>
        public static string Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Decode in Base64
        /// </summary>
        /// <param name="base64Text">Based645 Encoded text</param>
        /// <returns>Clear text</returns>
        public static string Decode(string base64Text)
        {
            // Throws FormatException if the text is not valid Base64; the decoded bytes are read
            // back as UTF-8, mirroring Encode.
            byte[] by = Convert.FromBase64String(base64Text);
            return Encoding.UTF8.GetString(by);
        }
    }

    public class MD5Utils
    {
        static string GetMd5Hash(MD5 md5Hash, string input)
        {

            // Each hash byte becomes two lowercase hex digits, so a 16-byte MD5 digest yields a
            // 32-character string; for example byte 0x0A becomes "0a".
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {

            string hashOfInput = GetMd5Hash(md5Hash, input);
            // The comparison is ordinal and ignores case, so an uppercase hex hash also matches
            // the lowercase output of GetMd5Hash.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            if (comparer.Compare(hashOfInput, hash) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public static string getHash(string source)
        {
            string result;
            using (MD5 md5Hash = MD5.Create())
            {
                result = GetMd5Hash(md5Hash, source);
            }
            return result;
        }


    }

  

    public class Token
    {


        public static string generate(ConfigToken c)
        {
            var from = 0;
            var to = ConfigToken.Characters.Length;
            // Indexes are drawn from [from, to). Turning Letters off caps the upper bound at 10,
            // and turning Numbers off starts at 11. With both off, from exceeds to and nextInt
            // throws ArgumentOutOfRangeException.
            if (!c.Letters)
                to = 10;
            if (!c.Numbers)
                from = 11;

            var len = c.Length;
            // A length of zero or less falls back to 20 characters.
            if (len <= 0)
                len = 20;

            string result = "";
            using (var r = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < len; i++)
                    result += ConfigToken.Characters[nextInt(r, from, to)];
            }

            if (c.UpperCase)
                result = result.ToUpper();

            return result;

        }

        private static int nextInt(RandomNumberGenerator r, int min, int max)
        {
            if (min > max)
                throw new ArgumentOutOfRangeException(nameof(min));
            if (min == max)
                return min;
            // Rejection sampling: limit is the largest multiple of range not above uint.MaxValue,
            // so accepted values spread evenly over the residues. For range 10, uint.MaxValue % 10
            // is 5, so limit is 4294967290 and any draw from 4294967290 upward is redrawn.
            uint range = (uint)(max - min);
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            var bytes = new byte[4];
            uint value;
            do
            {
                r.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(min + value % range);
        }

        public static string generate(int length = 0, bool to_upper_case = false)
        {

            return generate(new ConfigToken
            {
                Length = length,
                UpperCase = to_upper_case
            });
        }

        public static int getRandomNumber()
        {

            // Drawn from a cryptographic generator in [0, int.MaxValue), the same range as
            // Random.Next().
            using (var r = RandomNumberGenerator.Create())
                return nextInt(r, 0, int.MaxValue);

        }

        public static string getRandomID(bool with_brackets = true)
        {
            // Produces a decimal string such as "[12345]" with brackets, or "12345" without them.
            var id = getRandomNumber().ToString();
            if (with_brackets)
                id = "[" + id + "]";
            return id;
        }

    }

}
