// Stand-in for Xamarin.Essentials.Email and Browser (the served package throws off-device): the
// message or address is handed to the host through Platform.HandOff.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message.To == null ? "" : string.Join(", ", message.To);
            var body = (message.Body ?? "").Replace("\r\n", " ").Replace("\n", " ");
            Platform.HandOff($"mail to {to}: {message.Subject} / {body}");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        /// <summary>
        /// launchMode is ignored here, unlike Xamarin.Essentials, where it chooses between an
        /// in-app system browser and an external one.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Platform.HandOff($"browser: {uri}");
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
