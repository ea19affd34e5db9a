// Stand-in for Plugin.Fingerprint (not served): a sensor that accepts every request.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public class FingerprintSensor
    {
        /// <summary>
        /// Grants every request without showing a prompt, unlike Plugin.Fingerprint, which asks the
        /// device's sensor.
        /// </summary>
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration request)
            => Task.FromResult(new FingerprintAuthenticationResult { Authenticated = true });
    }

    public static class CrossFingerprint
    {
        public static FingerprintSensor Current { get; } = new FingerprintSensor();
    }
}
