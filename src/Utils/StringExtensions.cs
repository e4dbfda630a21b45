using System;
using System.Text.RegularExpressions;

namespace Utils
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullAndEmpty(this string value) => !string.IsNullOrEmpty(value);

        public static bool IsInteger(this string value) => value != null && Regex.IsMatch(value, "^-?[0-9]+$");

        /// <summary>The value as an int, or 0 when it is not one.</summary>
        public static int ToInteger(this string value) => int.TryParse(value, out var number) ? number : 0;

        /// <summary>A mainland China mobile number: 11 digits starting 13 to 19.</summary>
        public static bool IsCellPhone(this string value) => value != null && Regex.IsMatch(value, "^1[3-9][0-9]{9}$");
    }

    public static class StringHelper
    {
        public static bool IsDate(string value) => DateTime.TryParse(value, out _);
    }
}
