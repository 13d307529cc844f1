// Stand-in for ASP.NET Identity 2's token providers (not served): 6-digit time-based codes over the security stamp, the purpose and
// the user's e-mail address or phone number, sent through EmailService or SmsService (own code: HMAC-SHA1, 3-minute steps).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.AspNet.Identity
{
    /// <summary>
    /// Unlike ASP.NET Identity 2, whose token providers have only async members (GenerateAsync,
    /// ValidateAsync, NotifyAsync, IsValidProviderForUserAsync), this stub's interface is
    /// synchronous.
    /// </summary>
    public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        string Generate(string purpose, UserManager<TUser, TKey> manager, TUser user);
        bool Validate(string purpose, string token, UserManager<TUser, TKey> manager, TUser user);
        void Notify(string token, UserManager<TUser, TKey> manager, TUser user);
        bool IsValidProviderForUser(UserManager<TUser, TKey> manager, TUser user);
    }

    public abstract class TotpSecurityStampBasedTokenProvider<TUser, TKey> : IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        protected abstract string GetUserModifier(string purpose, TUser user);

        public string Generate(string purpose, UserManager<TUser, TKey> manager, TUser user) => Rfc6238.Generate(user.SecurityStamp, GetUserModifier(purpose, user));

        public bool Validate(string purpose, string token, UserManager<TUser, TKey> manager, TUser user) => Rfc6238.Validate(user.SecurityStamp, GetUserModifier(purpose, user), token);

        public abstract void Notify(string token, UserManager<TUser, TKey> manager, TUser user);

        public abstract bool IsValidProviderForUser(UserManager<TUser, TKey> manager, TUser user);
    }

    public class EmailTokenProvider<TUser> : TotpSecurityStampBasedTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public string Subject { get; set; } = string.Empty;
        public string BodyFormat { get; set; } = "{0}";

        protected override string GetUserModifier(string purpose, TUser user) => "Email:" + purpose + ":" + user.Email;

        public override void Notify(string token, UserManager<TUser, string> manager, TUser user) => manager.SendEmail(user.Id, Subject, string.Format(BodyFormat, token));

        public override bool IsValidProviderForUser(UserManager<TUser, string> manager, TUser user) => !string.IsNullOrWhiteSpace(user.Email) && user.EmailConfirmed;
    }

    public class PhoneNumberTokenProvider<TUser> : TotpSecurityStampBasedTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public string MessageFormat { get; set; } = "{0}";

        protected override string GetUserModifier(string purpose, TUser user) => "PhoneNumber:" + purpose + ":" + user.PhoneNumber;

        public override void Notify(string token, UserManager<TUser, string> manager, TUser user) => manager.SendSms(user.Id, string.Format(MessageFormat, token));

        public override bool IsValidProviderForUser(UserManager<TUser, string> manager, TUser user) => !string.IsNullOrWhiteSpace(user.PhoneNumber) && user.PhoneNumberConfirmed;
    }

    /// <summary>Time-based one-time codes: HMAC-SHA1 keyed by the security stamp over the time step and a modifier; a code stays valid two steps either side.</summary>
    internal static class Rfc6238
    {
        private static readonly TimeSpan Step = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Counts 3-minute steps from DateTime's year 1, where the library counts them from the
        /// Unix epoch; the step boundaries line up, but the counter values differ, so codes from
        /// this stub and from the library do not match.
        /// </summary>
        private static long CurrentStep() => DateTime.UtcNow.Ticks / Step.Ticks;

        public static string Generate(string stamp, string modifier) => Code(stamp, modifier, CurrentStep()).ToString("D6");

        public static bool Validate(string stamp, string modifier, string token)
        {
            if (!int.TryParse(token, out var code)) return false;
            long now = CurrentStep();
            for (long step = now - 2; step <= now + 2; step++)
                if (Code(stamp, modifier, step) == code) return true;
            return false;
        }

        private static int Code(string stamp, string modifier, long step)
        {
            var counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian) Array.Reverse(counter);
            var extra = Encoding.UTF8.GetBytes(modifier ?? string.Empty);
            var message = new byte[counter.Length + extra.Length];
            counter.CopyTo(message, 0);
            extra.CopyTo(message, counter.Length);
            byte[] hash;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(stamp ?? string.Empty)))
                hash = hmac.ComputeHash(message);
            int offset = hash[hash.Length - 1] & 0xf;
            int binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return binary % 1000000;
        }
    }
}
