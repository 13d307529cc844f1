// Stand-in for Google.Authenticator (not served): TwoFactorAuthenticator and SetupCode, handed on to Otp.NET (TOTP) and QRCoder (QR image as a data: URL).
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public string Account { get; internal set; }
        public string ManualEntryKey { get; internal set; }
        public string QrCodeSetupImageUrl { get; internal set; }
    }

    public class TwoFactorAuthenticator
    {
        // The account secret's UTF-8 bytes are the TOTP key (30 s steps, 6 digits, SHA1).
        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, int qrPixelsWidth, int qrPixelsHeight)
        {
            string key = Base32Encoding.ToString(Encoding.UTF8.GetBytes(accountSecretKey)).TrimEnd('=');
            string account = (accountTitleNoSpaces ?? string.Empty).Replace(" ", "");
            string uri = "otpauth://totp/" + Uri.EscapeDataString(issuer) + ":" + Uri.EscapeDataString(account)
                + "?secret=" + key + "&issuer=" + Uri.EscapeDataString(issuer);
            using (var gen = new QRCodeGenerator())
            using (var data = gen.CreateQrCode(uri, QRCodeGenerator.ECCLevel.M))
            {
                // About qrPixelsWidth pixels wide: modules (with quiet zone) times pixels per module.
                int ppm = Math.Max(1, qrPixelsWidth / Math.Max(1, data.ModuleMatrix.Count));
                byte[] png = new PngByteQRCode(data).GetGraphic(ppm);
                return new SetupCode { Account = account, ManualEntryKey = key, QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(png) };
            }
        }

        // True when the PIN matches the current step or one up to 5 minutes before or after.
        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient)
        {
            var totp = new Totp(Encoding.UTF8.GetBytes(accountSecretKey));
            return totp.VerifyTotp((twoFactorCodeFromClient ?? string.Empty).Trim(), out _, new VerificationWindow(10, 10));
        }
    }
}
