using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace es.talsaro.utils.validate
{
    public class ValidateData
    {
        public static bool verifyEmail(string mail)
        {
            // The pattern is unanchored, so a match alone does not prove the whole string is an
            // address.
            string pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

            if (Regex.IsMatch(mail, pattern))
            {
                if (Regex.Replace(mail, pattern, String.Empty).Length == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public static bool verifyTwoPassword(string password1, string password2)
        {
            // Requires a lowercase letter, an uppercase letter, a digit and a symbol, with total
            // length 8 to 15.
            System.Text.RegularExpressions.Regex passwd = new System.Text.RegularExpressions.Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{8,15}$");

            // Only the length of 8 or more is checked here; the upper limit of 15 is enforced by
            // the pattern.
            if (password1.Length >= 8 && password2.Length>=8)
            {
                if (password1 == password2)
                {
                    if (passwd.IsMatch(password1))
                    {                        
                        return true;
                    }
                    else
                    {                        
                        return false;
                    }
                }
                else
                {                    
                    return false;
                }
            }
            else
            {                
                return false;
            }
        }
        public static bool verifyIdentityDocument(string value)
        {
            var patternDNI = "[0-9]{8}[A-Z]{1}";
            var patternCIF = "[ABCDEFGHJKLMNPQRSUVW][0-9]{7}[ABCDEFGHI0-9]{1}";
            var patternNIE = "[XYZ][0-9]{7}[A-Z0-9]";

            // Spaces are removed anywhere, so "1234 5678Z" is checked as "12345678Z".
            var correctWay = value.Trim().Replace(" ", "");

            System.Text.RegularExpressions.Regex reDni = new System.Text.RegularExpressions.Regex(patternDNI);
            // Replacing the match with "OK" and comparing to "OK" means the pattern must cover the
            // whole string, with no extra characters before or after.
            string checkDni = reDni.Replace(correctWay.ToUpper(), "OK");
            System.Text.RegularExpressions.Regex reCif = new System.Text.RegularExpressions.Regex(patternCIF);
            string checkCif = reCif.Replace(correctWay.ToUpper(), "OK");
            System.Text.RegularExpressions.Regex reNie = new System.Text.RegularExpressions.Regex(patternNIE);
            string checkNie = reNie.Replace(correctWay.ToUpper(), "OK");

            if (checkDni == "OK")
            {                
                return true;
            }
            if (checkCif == "OK")
            {                
                return true;
            }
            if (checkNie == "OK")
            {                
                return true;
            }

            // Tested on the raw value, before trimming and removing spaces.
            if (value.Length == 9)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A null or whitespace-only entry fails; an empty list returns true.
        /// </summary>
        public static bool VerifyText(params string[] list)
        {
            for (int i = 0; i < list.Count(); i++)
            {
                if (string.IsNullOrWhiteSpace(list[i]))
                {
                    return false;
                }
            }            
            return true;
        }
        public static bool verifyPhoneNumber(string phone)
        {
            string value = phone.Replace(" ", "");

            // Accepts an optional leading + or -, digits, and at most one decimal part; dashes or
            // parentheses inside the number fail.
            Regex regular = new Regex(@"^[+-]?\d+(\.\d+)?$");

            if(regular.Match(value).Success)
            {                
                return true;
            }
            else
            {                
                return false;
            }                        
        }
    }
}
