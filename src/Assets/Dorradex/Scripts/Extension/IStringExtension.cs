/*
 * Left-pads newString with one "0" per extra character of baseString, then wraps newString in a
 * rich-text color tag with colorCode placed right after "#".
 */
using UnityEngine;
using TMPro;
using Dorradex.Managers;

namespace Dorradex.Managers
{
    public static class IStringExtension
    {
        public static string MergeStrings(this string baseString, string newString, string colorCode)
        {
            char[] baseArray = baseString.ToCharArray();
            char[] newArray = newString.ToCharArray();
            int diff = baseArray.Length - newArray.Length;

            string str = "";

            // For "1234" and "56" diff is 2, giving "00" before the tag; a diff of zero or less
            // adds no padding.
            for (int i = 0; i < diff; i++)
            {
                str += "0";
            }

            str = str + "<color=#" + colorCode + ">" + newString + "</color>";

            return str;
        }
    }
}
