using System;
using System.Globalization;
using bLockManager.Services;
using DraneTra.ClientLibrary;

namespace bLockManager.Data
{
    /// <summary>
    /// App-wide state shared by the pages: the chosen organisation, the signed-in user, the
    /// sign-in options and this device's id, with the helpers several view models use.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Sender of the "Import" message; App sets success before sending it.
        /// </summary>
        public static MessagingCenterObject msgObjImport = new MessagingCenterObject();

        public static string ServerString;
        public static string LogoPath;
        public static OrganisationData SelectedOrganisation;

        /// <summary>
        /// Organisation guid and user name of the signed-in user; together they key the user's
        /// cached data in Preferences.
        /// </summary>
        public static string UserGuid;
        public static string Username;
        public static string tempPW;

        public static bool BioAuth;
        public static bool Polling;
        public static bool RememberMe;
        public static bool ResetPW;

        /// <summary>
        /// The "Import" message is subscribed to once, by the first sign-in page.
        /// </summary>
        public static bool RegisterImport = true;

        public static byte[] DevId;

        /// <summary>
        /// Dates are shown, and calendar weeks counted, the German way (ISO 8601 weeks).
        /// </summary>
        public static CultureInfo cultureInfo = new CultureInfo("de-DE");
        public static string datePatt = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Parses pairs of hex digits and returns the bytes in reverse order, so "0A0B0C" gives {
        /// 0x0C, 0x0B, 0x0A }. With an odd length, the last Substring call runs past the end and
        /// throws.
        /// </summary>
        public static byte[] ToByteArray(string hexString)
        {
            byte[] splitBuffer = new byte[hexString.Length / 2];

            for (int i = 0; i < hexString.Length; i += 2)
            {
                splitBuffer[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }

            var orderedBuffer = new byte[splitBuffer.Length];

            for (int i = 0; i < splitBuffer.Length; i++)
            {
                orderedBuffer[i] = splitBuffer[splitBuffer.Length - 1 - i];
            }

            return orderedBuffer;
        }

        public static string DisplayTime(string pattern, DateTime dateTime)
        {
            return dateTime.ToString(pattern, cultureInfo);
        }

        public static string GetErrorMessage(ApiRequestResult result)
        {
            return result.GetErrorMessage();
        }
    }
}
