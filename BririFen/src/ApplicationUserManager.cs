/*
 * Builds the per-request user manager that the sign-in manager and pages fetch from the OWIN
 * context. Users are stored through the ApplicationDbContext already placed in that context. The
 * factory sets validation, two-factor, lockout, messaging and token rules before returning it.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using BririFen.Models;
using System;
using System.Web;


namespace BririFen
{
    // Configure the application user manager used in this application. UserManager is defined in ASP.NET Identity and is used by the application.

    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        public ApplicationUserManager(IUserStore<ApplicationUser> store)
            : base(store)
        {
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            var manager = new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<ApplicationDbContext>()));
            // User names may contain non-alphanumeric characters, so an email address can serve as
            // the user name, and no two users may share an email.
            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };
            // A password needs at least 8 characters, including an uppercase letter, a lowercase
            // letter, a digit and a symbol.
            manager.PasswordValidator = new PasswordValidator
            {
                RequiredLength = 8,
                RequireNonLetterOrDigit = true,
                RequireDigit = true,
                RequireLowercase = true,
                RequireUppercase = true
                
            };
            manager.RegisterTwoFactorProvider("Phone Code", new PhoneNumberTokenProvider<ApplicationUser>
            {
                MessageFormat = "Your security code is {0}"
            });
            // Subject and body are read once, in the language that ResourceConfig.LanguageToken
            // holds when this manager is created; {0} receives the code.
            manager.RegisterTwoFactorProvider("Email Code", new EmailTokenProvider<ApplicationUser>
            {
                Subject = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_mail_subject"),
                BodyFormat = SelvaLix.service.CPConfiguration.getText(ResourceConfig.LanguageToken, "tfa_mail_body") + " : {0}"
            });
            // Lockout applies to new users, and five failed attempts lock an account for five
            // minutes.
            manager.UserLockoutEnabledByDefault = true;
            manager.DefaultAccountLockoutTimeSpan = TimeSpan.FromMinutes(5);
            manager.MaxFailedAccessAttemptsBeforeLockout = 5;
            manager.EmailService = new EmailService();
            manager.SmsService = new SmsService();
            var dataProtectionProvider = options.DataProtectionProvider;
            // Without a data protection provider no UserTokenProvider is set, so token-based
            // operations such as password reset have no provider.
            if (dataProtectionProvider != null)
            {
                manager.UserTokenProvider =
                    new DataProtectorTokenProvider<ApplicationUser>(dataProtectionProvider.Create("ASP.NET Identity"));
            }
            return manager;
        }
    }
}
