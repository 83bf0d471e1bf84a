/*
 * Overwrites a Range of a string: StringReplace fills it with one repeated character and
 * StringRecover puts another string there. Both return the input unchanged when it is empty or
 * when the range is negative, empty or runs past the end.
 */
using ELLEDEX.Business.Model.Basic;
using System;
using System.Linq;
using System.Text;

namespace ELLEDEX.LatexAssociation
{
    public static class StringHelper
    {
        /// <summary>
        /// Example: "a{b}c" with '#' and range (1,3) gives "a###c"; the length never changes.
        /// </summary>
        public static string StringReplace(this string targetString, char replaceChar, Range replaceRange)
        {

            if (string.IsNullOrEmpty(targetString))
            {
                return targetString;
            }

            if (replaceRange.Location < 0 || replaceRange.Length <= 0)
            {
                return targetString;
            }

            if ((replaceRange.Location + replaceRange.Length) > targetString.Length)
            {
                return targetString;
            }

            var stringBuilder = new StringBuilder(targetString);

            var replaceString = targetString.Substring(replaceRange.Location, replaceRange.Length);

            var newString = new StringBuilder();

            for (int i = 0; i < replaceRange.Length; i++)
            {
                newString.Append(replaceChar);
            }

            // This Replace overload only searches inside the range, and replaceString is exactly
            // that span, so just this occurrence is swapped even if the same text appears
            // elsewhere.
            stringBuilder.Replace(replaceString, newString.ToString(), replaceRange.Location, replaceRange.Length);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reverses StringReplace: "a###c" with "{b}" and range (1,3) gives "a{b}c". orignalStr may
        /// differ in length from the range, which shifts everything after it.
        /// </summary>
        public static string StringRecover(string targetString, string orignalStr, Range replaceRange)
        {
            if (string.IsNullOrEmpty(targetString) || string.IsNullOrEmpty(orignalStr))
            {
                return targetString;
            }

            if (replaceRange.Location < 0 || replaceRange.Length <= 0)
            {
                return targetString;
            }

            if ((replaceRange.Location + replaceRange.Length) > targetString.Length)
            {
                return targetString;
            }

            var stringBuilder = new StringBuilder(targetString);

            var replaceString = targetString.Substring(replaceRange.Location, replaceRange.Length);

            stringBuilder.Replace(replaceString, orignalStr, replaceRange.Location, replaceRange.Length);

            return stringBuilder.ToString();

        }
    }
}
