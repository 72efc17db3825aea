/*
 * Checks a string character by character with RegexUtility.IsChinese. It returns true when the
 * input is null, empty, or has any character that fails the check, for example "ab".
 */
using System.Collections.Generic;
using BralaDor;
using UnityEngine;

namespace ObvaZa
{
    public static class StringTool
    {
        public static bool StrNotAllChinese(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return true;
            }
            List<bool> states = new List<bool>();
            for (int i = 0; i < input.Length; i++)
            {
                if (!RegexUtility.IsChinese(input[i].ToString()))
                {
                    states.Add(false);
                }
                else
                {
                    states.Add(true);
                }
            }
            return states.Contains(false);
        }
    }
}
