/*
 * Reads account-flow values from the query string and builds absolute links for the password
 * reset, account confirmation and linked-email confirmation pages. It also offers a redirect that
 * follows only local return URLs. The query keys are shared constants, so the names the builders
 * write are the ones the getters later read back on the landing pages. The reset and confirmation
 * builders put their target page into the current raw URL in place of a path segment that contains
 * "Login". When no segment contains it, the target is resolved relative to the current request
 * URL.
 */
using System;
using System.Web;

namespace BririFen
{
    public static class IdentityHelper
    {
        // Used for XSRF when linking external logins
        public const string XsrfKey = "XsrfId";

        /// <summary>
        /// The reset and confirmation builders below write "code", "pemail" and "userId" as literal
        /// text, so renaming one of these constants also means editing those strings.
        /// </summary>
        public const string ProviderNameKey = "providerName";
        public const string CodeKey = "code";
        public const string PrimaryEmailKey = "pemail";
        public const string LinkedEmailKey = "lemail";
        public const string UserIdKey = "userId";

        public static string GetProviderNameFromRequest(HttpRequest request)
        {
            return request.QueryString[ProviderNameKey];
        }
        public static string GetCodeFromRequest(HttpRequest request)
        {
            return request.QueryString[CodeKey];
        }
        public static string GetPrimaryEmailFromRequest(HttpRequest request)
        {
            return request.QueryString[PrimaryEmailKey];
        }
        public static string GetLinkedEmailFromRequest(HttpRequest request)
        {
            return request.QueryString[LinkedEmailKey];
        }
        public static string GetUserIdFromRequest(HttpRequest request)
        {
            // This is the only reader that also runs UrlDecode on the value it gets from the query
            // string.
            return HttpUtility.UrlDecode(request.QueryString[UserIdKey]);
        }
        public static string GetResetPasswordRedirectUrl(string email, string code, HttpRequest request)
        {
            var returnUrl = "ResetPassword?code=" + HttpUtility.UrlEncode(code)+ "&&pemail="+HttpUtility.UrlEncode(email);
            // Example: RawUrl "/app/Account/Login.aspx" splits to "", "app", "Account",
            // "Login.aspx". The last element contains "Login", so the result becomes
            // "/app/Account/ResetPassword?code=...". The match is case-sensitive, and it also sees
            // any query string, because that stays attached to the last element.
            var strRawURLs = request.RawUrl.Split('/');
            var pageName = strRawURLs[strRawURLs.Length - 1];
            var isLastLogin = pageName.Contains("Login") ? request.RawUrl.Split('/')[request.RawUrl.Split('/').Length - 1] : "";
            var pageName2 = pageName = strRawURLs[strRawURLs.Length - 2];
            var isLastSecondLogin = pageName2.Contains("Login") ? request.RawUrl.Split('/')[request.RawUrl.Split('/').Length - 2] : "";
           if (!string.IsNullOrEmpty(isLastLogin) || !string.IsNullOrEmpty(isLastSecondLogin)) {
            var oldValue = isLastLogin != "" ? isLastLogin : isLastSecondLogin;
                // String.Replace swaps every occurrence of the matched segment text in the raw
                // URL, not only the final one.
                returnUrl = request.RawUrl.Replace(oldValue, returnUrl).ToString();
            }
            

            // A relative returnUrl resolves against the folder of the current page. A rooted
            // returnUrl from the splice keeps its own path and takes only the scheme and host from
            // the request.
            var absoluteUri = new Uri(request.Url, returnUrl).AbsoluteUri;
            return absoluteUri.ToString() ;
           
        }
        /// <summary>
        /// Uses the same splice and resolution as the reset link, but with the confirmation page
        /// and the user id.
        /// </summary>
        public static string GetUserConfirmationRedirectUrl(string code, string userId, HttpRequest request)
        {
            var returnUrl = "AccountConfirm?code=" + HttpUtility.UrlEncode(code) + "&userId=" + HttpUtility.UrlEncode(userId);


            var strRawURLs = request.RawUrl.Split('/');
            var pageName = strRawURLs[strRawURLs.Length - 1];
            var isLastLogin = pageName.Contains("Login") ? request.RawUrl.Split('/')[request.RawUrl.Split('/').Length - 1] : "";
            var pageName2 = pageName = strRawURLs[strRawURLs.Length - 2];
            var isLastSecondLogin = pageName2.Contains("Login") ? request.RawUrl.Split('/')[request.RawUrl.Split('/').Length - 2] : "";
            if (!string.IsNullOrEmpty(isLastLogin) || !string.IsNullOrEmpty(isLastSecondLogin))
            {
                var oldValue = isLastLogin != "" ? isLastLogin : isLastSecondLogin;
                returnUrl = request.RawUrl.Replace(oldValue, returnUrl).ToString();
            }

            var absoluteUri = new Uri(request.Url, returnUrl).AbsoluteUri;
            return absoluteUri.ToString();
        }
        public static string GetUserEmailLinkRedirectUrl(string primaryEmail, string linkedEmail, string userId, HttpRequest request)
        {
            var returnUrl = "EmailLinkConfirm?pemail=" + HttpUtility.UrlEncode(primaryEmail) + "&lemail=" + HttpUtility.UrlEncode(linkedEmail) + "&userId=" + HttpUtility.UrlEncode(userId);
            // Relative to the current request URL: the confirmation page sits beside the inviting page.
            var absoluteUri = new Uri(request.Url, returnUrl).AbsoluteUri;
            return absoluteUri.ToString();
        }

        private static bool IsLocalUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && ((url[0] == '/' && (url.Length == 1 || (url[1] != '/' && url[1] != '\\'))) || (url.Length > 1 && url[0] == '~' && url[1] == '/'));
        }

        public static void RedirectToReturnUrl(string returnUrl, HttpResponse response)
        {
            // Anything empty or not local falls back to the site root. Response.Redirect ends the
            // response in both branches.
            if (!String.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
            {
                response.Redirect(returnUrl);
            }
            else
            {
                response.Redirect("~/");
            }
        }
    }
}
