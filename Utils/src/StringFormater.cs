using System;

namespace Utils
{
    public class StringFormater
    {
        /******************************************************************************************
         * Description: Sets char to be upper case.
         * Params: string theString - string to check if empty, if so - return the same string.
         *         int charIndex - the index to set the char in.
         *******************************************************************************************/
        public static string CharToUpper(string theString, int charIndex)
        {
            try
            {
                // check if string is empty,
                if (String.IsNullOrEmpty(theString))
                {
                    return theString;
                }

                // An index at or past the end throws here. A negative index makes Substring throw
                // ArgumentOutOfRangeException.
                if (theString.Length <= charIndex)
                {
                    throw new Exception("Char index not in string scope");
                }
                string firstPart = theString.Substring(0, charIndex);
                string lastPart = theString.Substring((charIndex + 1), (theString.Length - charIndex - 1));

                // Example: ("abc", 1) gives "aBc". Char.ToUpper uses the current culture.
                return firstPart + Char.ToUpper(theString[charIndex]) + lastPart;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /******************************************************************************************
         * Description: Uppercase the odd char in the string.
         * Params: string theString - string to chnage.
         *******************************************************************************************/
        public static string OddCharToUpper(string theString)
        {
            try
            {
                string retString = theString;
                // Null input throws here; empty input comes back unchanged. Indexes count from
                // zero, so "abcd" gives "aBcD". Each step rebuilds the string without changing its
                // length, so every index stays in range.
                for (int i = 0; i < theString.Length; i++)
                {
                    if (i % 2 != 0)
                    {
                        retString = CharToUpper(retString, i);
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /******************************************************************************************
         * Description: Uppercase the even char in the string.
         * Params: string theString - string to chnage.
         *******************************************************************************************/
        public static string EvenCharToUpper(string theString)
        {
            try
            {
                string retString = theString;
                // "abcd" gives "AbCd". Null and empty input behave as in OddCharToUpper.
                for (int i = 0; i < theString.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        retString = CharToUpper(retString, i);
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
