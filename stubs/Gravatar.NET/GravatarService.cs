// Stand-in for Gravatar.NET (not served): GravatarService.GetGravatarUrlForAddress, the avatar URL of an e-mail address (no network call).
using System.Security.Cryptography;
using System.Text;

namespace Gravatar
{
    internal static class NamespaceMarker { }
}

namespace Gravatar.NET
{
    public static class GravatarService
    {
        // https://www.gravatar.com/avatar/<md5 of the trimmed, lower-cased address>, without query (callers append it).
        public static string GetGravatarUrlForAddress(string email)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes((email ?? string.Empty).Trim().ToLowerInvariant()));
                var sb = new StringBuilder("https://www.gravatar.com/avatar/");
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
