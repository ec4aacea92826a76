// Stand-in for the Plugin.Fingerprint package: CrossFingerprint.Current.IsAvailableAsync and
// AuthenticateAsync(reason). The stand-in device has a sensor and accepts the finger.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason);
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static readonly Lazy<IFingerprint> implementation = new Lazy<IFingerprint>(() => new AcceptingFingerprint());

        public static IFingerprint Current
        {
            get { return implementation.Value; }
        }
    }

    /// <summary>
    /// Fixed answers: the plugin checks the sensor and prompts the user; this always reports a
    /// sensor and a match.
    /// </summary>
    class AcceptingFingerprint : IFingerprint
    {
        public Task<bool> IsAvailableAsync()
        {
            return Task.FromResult(true);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason)
        {
            return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = true });
        }
    }
}
