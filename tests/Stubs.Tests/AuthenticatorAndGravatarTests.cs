/*
 * Checks two-factor setup and PIN validation against OtpNet's TOTP, and the avatar URL
 * GravatarService builds for an address.
 */
using System.Text;
using Google.Authenticator;
using Gravatar.NET;
using OtpNet;
using Xunit;

namespace Stubs.Tests
{
    public class AuthenticatorAndGravatarTests
    {
        [Fact]
        public void SetupCodeAndPinCheckUseTheSecret()
        {
            var tfa = new TwoFactorAuthenticator();
            var setup = tfa.GenerateSetupCode("Activation Server", "admin", "0a1b2c3d4e", 300, 300);

            // The manual key is the Base32 form of the secret's UTF-8 bytes with padding stripped.
            Assert.Equal(Base32Encoding.ToString(Encoding.UTF8.GetBytes("0a1b2c3d4e")).TrimEnd('='), setup.ManualEntryKey);
            Assert.StartsWith("data:image/png;base64,", setup.QrCodeSetupImageUrl);
            string pin = new Totp(Encoding.UTF8.GetBytes("0a1b2c3d4e")).ComputeTotp();
            // A PIN computed now from the same bytes must pass, and must fail for another secret.
            Assert.True(tfa.ValidateTwoFactorPIN("0a1b2c3d4e", pin));
            Assert.False(tfa.ValidateTwoFactorPIN("other-secret", pin));
        }

        [Fact]
        public void GravatarUrlIsTheHashOfTheTrimmedLowerCasedAddress()
        {
            // The input is padded and mixed-case, so the fixed expected digest only matches if the
            // address is normalised first.
            Assert.Equal("https://www.gravatar.com/avatar/0bc83cb571cd1c50ba6f3e8a78ef1346",
                GravatarService.GetGravatarUrlForAddress(" MyEmailAddress@example.com "));
        }
    }
}
