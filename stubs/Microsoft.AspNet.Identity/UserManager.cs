// Stand-in for ASP.NET Identity 2's UserManager (not served): the synchronous calls the portal makes (Identity 2 has them as
// extension methods over async ones), password and lockout rules, tokens through the registered providers, and claims for the cookie.
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        internal const string ResetPasswordPurpose = "ResetPassword";
        internal const string ConfirmationPurpose = "Confirmation";
        private readonly Dictionary<string, IUserTokenProvider<TUser, TKey>> twoFactorProviders = new Dictionary<string, IUserTokenProvider<TUser, TKey>>();

        public UserManager(IUserStore<TUser, TKey> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
            UserValidator = new UserValidator<TUser, TKey>(this);
        }

        protected internal IUserStore<TUser, TKey> Store { get; set; }
        public IIdentityValidator<TUser> UserValidator { get; set; }
        public IIdentityValidator<string> PasswordValidator { get; set; }
        public IIdentityMessageService EmailService { get; set; }
        public IIdentityMessageService SmsService { get; set; }
        public IUserTokenProvider<TUser, TKey> UserTokenProvider { get; set; }
        public bool UserLockoutEnabledByDefault { get; set; }
        public TimeSpan DefaultAccountLockoutTimeSpan { get; set; } = TimeSpan.Zero;
        public int MaxFailedAccessAttemptsBeforeLockout { get; set; }

        public void RegisterTwoFactorProvider(string twoFactorProvider, IUserTokenProvider<TUser, TKey> provider) => twoFactorProviders[twoFactorProvider] = provider;

        public TUser FindById(TKey userId) => Store.FindById(userId);
        public TUser FindByName(string userName) => Store.FindByName(userName);
        public TUser FindByEmail(string email) => Store.FindByEmail(email);

        private TUser Get(TKey userId) => FindById(userId) ?? throw new InvalidOperationException("UserId not found.");

        public IdentityResult Create(TUser user)
        {
            var result = Validate(user);
            if (!result.Succeeded) return result;
            if (user.SecurityStamp == null) user.SecurityStamp = NewStamp();
            // LockoutEnabled is always overwritten here, so a user passed in with it set is saved
            // with false when UserLockoutEnabledByDefault is off. Identity 2 only ever sets it to
            // true, and only when that default is on.
            user.LockoutEnabled = UserLockoutEnabledByDefault;
            Store.Create(user);
            return IdentityResult.Success;
        }

        public IdentityResult Create(TUser user, string password)
        {
            var result = SetPassword(user, password);
            return result.Succeeded ? Create(user) : result;
        }

        public IdentityResult Update(TUser user)
        {
            var result = Validate(user);
            if (result.Succeeded) Store.Update(user);
            return result;
        }

        private IdentityResult Validate(TUser user) => UserValidator?.Validate(user) ?? IdentityResult.Success;

        private IdentityResult SetPassword(TUser user, string password)
        {
            var result = PasswordValidator?.Validate(password) ?? IdentityResult.Success;
            if (!result.Succeeded) return result;
            user.PasswordHash = PasswordHasher.Hash(password);
            user.SecurityStamp = NewStamp();
            return result;
        }

        private static string NewStamp() => Guid.NewGuid().ToString();

        public bool CheckPassword(TUser user, string password) => user != null && PasswordHasher.Verify(user.PasswordHash, password);

        public bool HasPassword(TKey userId) => Get(userId).PasswordHash != null;

        public IdentityResult ChangePassword(TKey userId, string currentPassword, string newPassword)
        {
            var user = Get(userId);
            if (!CheckPassword(user, currentPassword)) return IdentityResult.Failed("Incorrect password.");
            var result = SetPassword(user, newPassword);
            return result.Succeeded ? Update(user) : result;
        }

        public string GeneratePasswordResetToken(TKey userId) => Token().Generate(ResetPasswordPurpose, this, Get(userId));

        public IdentityResult ResetPassword(TKey userId, string token, string newPassword)
        {
            var user = Get(userId);
            if (!Token().Validate(ResetPasswordPurpose, token, this, user)) return IdentityResult.Failed("Invalid token.");
            var result = SetPassword(user, newPassword);
            return result.Succeeded ? Update(user) : result;
        }

        public string GenerateEmailConfirmationToken(TKey userId) => Token().Generate(ConfirmationPurpose, this, Get(userId));

        public IdentityResult ConfirmEmail(TKey userId, string token)
        {
            var user = Get(userId);
            if (!Token().Validate(ConfirmationPurpose, token, this, user)) return IdentityResult.Failed("Invalid token.");
            user.EmailConfirmed = true;
            return Update(user);
        }

        private IUserTokenProvider<TUser, TKey> Token() => UserTokenProvider ?? throw new NotSupportedException("No IUserTokenProvider is registered.");

        public bool IsEmailConfirmed(TKey userId) => Get(userId).EmailConfirmed;

        public string GetPhoneNumber(TKey userId) => Get(userId).PhoneNumber;

        public IdentityResult SetPhoneNumber(TKey userId, string phoneNumber)
        {
            var user = Get(userId);
            user.PhoneNumber = phoneNumber;
            user.PhoneNumberConfirmed = false;
            user.SecurityStamp = NewStamp();
            return Update(user);
        }

        /// <summary>A code over the security stamp and the new number (confirming it is not called by the portal).</summary>
        public string GenerateChangePhoneNumberToken(TKey userId, string phoneNumber) =>
            Rfc6238.Generate(Get(userId).SecurityStamp, "PhoneNumber:" + phoneNumber);

        public bool GetTwoFactorEnabled(TKey userId) => Get(userId).TwoFactorEnabled;

        public IdentityResult SetTwoFactorEnabled(TKey userId, bool enabled)
        {
            var user = Get(userId);
            user.TwoFactorEnabled = enabled;
            user.SecurityStamp = NewStamp();
            return Update(user);
        }

        public IList<UserLoginInfo> GetLogins(TKey userId) => Store.GetLogins(Get(userId));

        /// <summary>The providers that can reach this user (e-mail or phone confirmed).</summary>
        public IList<string> GetValidTwoFactorProviders(TKey userId)
        {
            var user = Get(userId);
            var names = new List<string>();
            foreach (var pair in twoFactorProviders)
                if (pair.Value.IsValidProviderForUser(this, user)) names.Add(pair.Key);
            return names;
        }

        public string GenerateTwoFactorToken(TKey userId, string twoFactorProvider) => Provider(twoFactorProvider).Generate(twoFactorProvider, this, Get(userId));

        public bool VerifyTwoFactorToken(TKey userId, string twoFactorProvider, string token) => Provider(twoFactorProvider).Validate(twoFactorProvider, token, this, Get(userId));

        public void NotifyTwoFactorToken(TKey userId, string twoFactorProvider, string token) => Provider(twoFactorProvider).Notify(token, this, Get(userId));

        private IUserTokenProvider<TUser, TKey> Provider(string name) =>
            twoFactorProviders.TryGetValue(name, out var provider) ? provider : throw new NotSupportedException("No IUserTokenProvider named '" + name + "' is registered.");

        public bool IsLockedOut(TKey userId)
        {
            var user = Get(userId);
            return user.LockoutEnabled && user.LockoutEndDateUtc > DateTime.UtcNow;
        }

        /// <summary>Counts a failed attempt; at the limit the account is locked for the lockout time and the count starts again.</summary>
        public IdentityResult AccessFailed(TKey userId)
        {
            var user = Get(userId);
            // For a user without LockoutEnabled, the lockout step is skipped here and the count
            // keeps rising. Identity 2 sets the end date and resets the count at the limit
            // whatever that flag says.
            if (++user.AccessFailedCount >= MaxFailedAccessAttemptsBeforeLockout && user.LockoutEnabled)
            {
                user.LockoutEndDateUtc = DateTime.UtcNow.Add(DefaultAccountLockoutTimeSpan);
                user.AccessFailedCount = 0;
            }
            return Update(user);
        }

        public IdentityResult ResetAccessFailedCount(TKey userId)
        {
            var user = Get(userId);
            if (user.AccessFailedCount == 0) return IdentityResult.Success;
            user.AccessFailedCount = 0;
            return Update(user);
        }

        public void SendEmail(TKey userId, string subject, string body) =>
            EmailService?.Send(new IdentityMessage { Destination = Get(userId).Email, Subject = subject, Body = body });

        public void SendSms(TKey userId, string message) =>
            SmsService?.Send(new IdentityMessage { Destination = Get(userId).PhoneNumber, Body = message });

        public ClaimsIdentity CreateIdentity(TUser user, string authenticationType)
        {
            // Only the user id and name claims are added here. Identity 2's claims factory also
            // adds the identity-provider and security-stamp claims, the user's roles and the
            // user's stored claims.
            var identity = new ClaimsIdentity(authenticationType);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return identity;
        }

        public void Dispose() => Store.Dispose();
    }

    public class UserManager<TUser> : UserManager<TUser, string> where TUser : class, IUser<string>
    {
        public UserManager(IUserStore<TUser> store) : base(store)
        {
        }
    }

    public static class UserManagerExtensions
    {
        // For calls written with explicit type arguments, FindById<ApplicationUser, string>(id).
        public static TUser FindById<TUser, TKey>(this UserManager<TUser, TKey> manager, TKey userId) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey> =>
            manager.FindById(userId);
    }
}
