// Stand-in for Plugin.Fingerprint (Android build: the fingerprint sensor). This device has no fingerprint sensor:
// the sensor is never available, and an authentication never succeeds.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        // First, so that a result without a status is no success.
        Unknown,
        Succeeded,
        NotAvailable
    }

    public class AuthenticationRequestConfiguration
    {
        // Title and reason are the text of the sensor dialog, which this device never shows.
        public AuthenticationRequestConfiguration(string title, string reason) { }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;

        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static readonly IFingerprint kein = new KeinSensor();

        public static IFingerprint Current => kein;

        // The activity is the Android side of the sensor dialog; without a sensor nothing uses it.
        public static void SetCurrentActivityResolver(Func<object> resolver) { }

        class KeinSensor : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(false);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
                => Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable });
        }
    }
}
