using System;
using System.Linq;
using DraneTra.ClientLibrary;

namespace bLockManager.Data
{
    public static class Extensions
    {
        /// <summary>
        /// Trims a text field; null stays null.
        /// </summary>
        public static string SecureTrim(this string value)
        {
            return value?.Trim();
        }

        /// <summary>
        /// Parses pairs of hex digits in the order written, so "0A0B" gives { 0x0A, 0x0B }.
        /// </summary>
        public static byte[] HexToByteArray(this string hexString)
        {
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The server's messages for a failed request, one line per message; the problem's title
        /// when it gave no field errors, and null when there is no problem description at all.
        /// </summary>
        public static string GetErrorMessage(this ApiRequestResult result)
        {
            var problem = result?.ValidationResults;
            if (problem?.Errors != null && problem.Errors.Count > 0)
            {
                return string.Join(Environment.NewLine, problem.Errors.SelectMany(e => e.Value));
            }
            return problem?.Detail ?? problem?.Title;
        }
    }
}
