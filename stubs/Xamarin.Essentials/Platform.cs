// Stand-in for what Xamarin.Essentials hands to the phone (the served package throws off-device):
// a mail to compose or an address to open goes to the host as one line of text.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Action<string> HandOff { get; set; } = Console.WriteLine;
    }
}
