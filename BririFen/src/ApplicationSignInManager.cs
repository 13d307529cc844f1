/*
 * Adapts the Identity sign-in manager to this app's user type. Claims identities come from the
 * user's own GenerateUserIdentityAsync. The OWIN factory builds one instance per request from that
 * request's user manager and authentication manager, so the user manager must already be in the
 * context.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using BririFen.Models;
using System.Threading.Tasks;
using System.Web;

namespace BririFen
{
    public class ApplicationSignInManager : SignInManager<ApplicationUser, string>
    {
        public ApplicationSignInManager(ApplicationUserManager userManager, IAuthenticationManager authenticationManager) : base(userManager, authenticationManager)
        {
        }

        public override Task<System.Security.Claims.ClaimsIdentity> CreateUserIdentityAsync(ApplicationUser user)
        {
            // The cast holds because the only constructor takes an ApplicationUserManager.
            return user.GenerateUserIdentityAsync((ApplicationUserManager)UserManager);
        }

        public static ApplicationSignInManager Create(IdentityFactoryOptions<ApplicationSignInManager> options, IOwinContext context)
        {
            return new ApplicationSignInManager(context.GetUserManager<ApplicationUserManager>(), context.Authentication);
        }
    }
}
