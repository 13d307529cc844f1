// Stand-in for ASP.NET Identity 2 core (not served): the user and store contracts, results, validators, messages, claims helpers
// and a salted PBKDF2 password hash (own format). The account fields the manager works on sit on IUser (Identity 2 reads them through
// several store interfaces).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }
        string UserName { get; set; }
        string Email { get; set; }
        bool EmailConfirmed { get; set; }
        string PasswordHash { get; set; }
        string SecurityStamp { get; set; }
        string PhoneNumber { get; set; }
        bool PhoneNumberConfirmed { get; set; }
        bool TwoFactorEnabled { get; set; }
        DateTime? LockoutEndDateUtc { get; set; }
        bool LockoutEnabled { get; set; }
        int AccessFailedCount { get; set; }
    }

    public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class, IUser<TKey>
    {
        void Create(TUser user);
        void Update(TUser user);
        TUser FindById(TKey userId);
        TUser FindByName(string userName);
        TUser FindByEmail(string email);
        IList<UserLoginInfo> GetLogins(TUser user);
    }

    public interface IUserStore<TUser> : IUserStore<TUser, string> where TUser : class, IUser<string>
    {
    }

    public sealed class UserLoginInfo
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
        public const string TwoFactorCookie = "TwoFactorCookie";
    }

    public class IdentityResult
    {
        public IdentityResult(params string[] errors) : this(errors, false)
        {
        }

        private IdentityResult(IEnumerable<string> errors, bool succeeded)
        {
            Errors = errors ?? new string[0];
            Succeeded = succeeded;
        }

        public bool Succeeded { get; }
        public IEnumerable<string> Errors { get; }

        public static IdentityResult Success { get; } = new IdentityResult(null, true);

        public static IdentityResult Failed(params string[] errors) => new IdentityResult(errors);
    }

    public interface IIdentityValidator<in T>
    {
        IdentityResult Validate(T item);
    }

    public class UserValidator<TUser, TKey> : IIdentityValidator<TUser> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        private readonly UserManager<TUser, TKey> manager;

        public UserValidator(UserManager<TUser, TKey> manager)
        {
            this.manager = manager;
        }

        public bool AllowOnlyAlphanumericUserNames { get; set; } = true;
        public bool RequireUniqueEmail { get; set; }

        public IdentityResult Validate(TUser user)
        {
            var errors = new List<string>();
            // The user-name test here accepts any Unicode letter or digit plus @, _ and the dot.
            // Identity 2 uses an ASCII-only pattern, so a name with an accented letter passes here
            // but fails there.
            if (string.IsNullOrWhiteSpace(user.UserName))
                errors.Add("Name cannot be empty.");
            else if (AllowOnlyAlphanumericUserNames && !user.UserName.All(c => char.IsLetterOrDigit(c) || "@_.".IndexOf(c) >= 0))
                errors.Add("User name " + user.UserName + " is invalid, can only contain letters or digits.");
            else if (IsOther(manager.FindByName(user.UserName), user))
                errors.Add("Name " + user.UserName + " is already taken.");
            if (RequireUniqueEmail)
            {
                if (string.IsNullOrWhiteSpace(user.Email))
                    errors.Add("Email cannot be empty.");
                else if (!IsEmail(user.Email))
                    errors.Add("Email '" + user.Email + "' is invalid.");
                else if (IsOther(manager.FindByEmail(user.Email), user))
                    errors.Add("Email '" + user.Email + "' is already taken.");
            }
            return errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(errors.ToArray());
        }

        private static bool IsOther(TUser found, TUser user) => found != null && !found.Id.Equals(user.Id);

        private static bool IsEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    public class UserValidator<TUser> : UserValidator<TUser, string> where TUser : class, IUser<string>
    {
        public UserValidator(UserManager<TUser, string> manager) : base(manager)
        {
        }
    }

    /// <summary>All unmet rules are given in one error text.</summary>
    public class PasswordValidator : IIdentityValidator<string>
    {
        public int RequiredLength { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }

        public IdentityResult Validate(string password)
        {
            // A null password is checked here as if it were empty, unlike Identity 2, which throws
            // ArgumentNullException.
            password = password ?? string.Empty;
            var errors = new List<string>();
            if (password.Length < RequiredLength) errors.Add("Passwords must be at least " + RequiredLength + " characters.");
            // char.IsLetterOrDigit also counts non-ASCII letters and digits, so a password whose
            // only special character is such a letter fails this rule here. Identity 2 counts only
            // ASCII letters and digits as letters or digits.
            if (RequireNonLetterOrDigit && password.All(char.IsLetterOrDigit)) errors.Add("Passwords must have at least one non letter or digit character.");
            if (RequireDigit && !password.Any(c => c >= '0' && c <= '9')) errors.Add("Passwords must have at least one digit ('0'-'9').");
            if (RequireLowercase && !password.Any(c => c >= 'a' && c <= 'z')) errors.Add("Passwords must have at least one lowercase ('a'-'z').");
            if (RequireUppercase && !password.Any(c => c >= 'A' && c <= 'Z')) errors.Add("Passwords must have at least one uppercase ('A'-'Z').");
            return errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(string.Join(" ", errors));
        }
    }

    public class IdentityMessage
    {
        public string Destination { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }

    public static class IdentityMessageServiceExtensions
    {
        public static void Send(this IIdentityMessageService service, IdentityMessage message) => service.SendAsync(message).GetAwaiter().GetResult();
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null here, unlike Identity 2, which throws ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity) => (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value;

        public static string GetUserName(this IIdentity identity) => (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.Name)?.Value;
    }

    /// <summary>"PBKDF2$iterations$salt$hash" with HMAC-SHA1, a 16-byte salt and a 32-byte hash, both Base64.</summary>
    internal static class PasswordHasher
    {
        private const int Iterations = 10000;

        /// <summary>
        /// Identity 2's PasswordHasher stores a single Base64 blob made with 1000 PBKDF2
        /// iterations, so neither hasher can check a hash written by the other.
        /// </summary>
        public static string Hash(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, Iterations))
                return "PBKDF2$" + Iterations + "$" + Convert.ToBase64String(pbkdf2.Salt) + "$" + Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        public static bool Verify(string hash, string password)
        {
            var parts = (hash ?? string.Empty).Split('$');
            if (parts.Length != 4 || parts[0] != "PBKDF2" || password == null) return false;
            var expected = Convert.FromBase64String(parts[3]);
            byte[] actual;
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1])))
                actual = pbkdf2.GetBytes(expected.Length);
            int diff = 0;
            for (int i = 0; i < expected.Length; i++) diff |= expected[i] ^ actual[i];
            return diff == 0;
        }
    }
}
