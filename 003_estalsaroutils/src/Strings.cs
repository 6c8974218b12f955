/*
 * Capitalizes each word of a string: toFirstUpperCase walks the text once, upper-casing the first
 * ASCII letter after any non-letter and lower-casing the letters that follow. The private helpers
 * shift character codes by the fixed ASCII case distance.
 */
using System;

namespace es.talsaro.utils
{
    public class Strings
    {
        /// <summary>
        /// Distance between an ASCII lowercase letter and its uppercase form, e.g. 'a' (97) minus
        /// 32 gives 'A' (65).
        /// </summary>
        private static readonly int diff = 32;

        public static string toFirstUpperCase(string text)
        {
            string result = "";
            // True once a letter of the current run has been written; any non-letter resets it, so
            // "hELLO wORLD" becomes "Hello World" and "o'NEIL" becomes "O'Neil".
            bool first_letter = false;

            for (int i = 0; i <= text.Length - 1; i++)
            {
                if (Strings.isLetter(text[i]))
                {
                    if (!first_letter)
                    {
                        result += Strings.toUpper(text[i]).ToString();
                        first_letter = true;
                    }
                    else
                    {
                        result += Strings.toLower(text[i]).ToString();
                    }
                }
                else
                {
                    result += text[i].ToString();
                    first_letter = false;
                }
            }
            return result;
        }
        private static char toUpper(char l)
        {
            if ((l >= 'a') && (l <= 'z'))
            {
                return (char)(l - diff);
            }
            return l;
        }
        private static char toLower(char l)
        {
            if ((l >= 'A') && (l <= 'Z'))
            {
                return (char)(l + diff);
            }
            return l;
        }
        /// <summary>
        /// Only ASCII A-Z and a-z count, so accented letters and digits act as separators and are
        /// copied unchanged, e.g. "3rd" becomes "3Rd".
        /// </summary>
        private static bool isLetter(Char w)
        {
            return ((w >= 'a') && (w <= 'z')) || ((w >= 'A') && (w <= 'Z'));
        }
    }


}
