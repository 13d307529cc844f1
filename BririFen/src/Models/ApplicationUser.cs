/*
 * Identity user record extended with profile, display-preference and audit fields. It also has
 * helpers that turn the user into a cookie claims identity through the user manager.
 */
using System;
using System.Web;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace BririFen.Models
{
    public class ApplicationUser : IdentityUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Language { get; set; }
        public string Theme { get; set; }
        public string Timezone { get; set; }
        public string DateFormat { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime LastLogin { get; set; }
        /// <summary>
        /// Set to the local server time whenever an instance is constructed, including when Entity
        /// Framework builds a row object before filling in the stored value.
        /// </summary>
        public DateTime PasswordUpdatedDate { get; set; } = DateTime.Now;
        public bool IsActive { get; set; }

        public ClaimsIdentity GenerateUserIdentity(ApplicationUserManager manager)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = manager.CreateIdentity(this, DefaultAuthenticationTypes.ApplicationCookie);
            return userIdentity;
        }

        public Task<ClaimsIdentity> GenerateUserIdentityAsync(ApplicationUserManager manager)
        {
            // Runs the synchronous version and wraps its result, so the identity work happens on
            // the caller's thread.
            return Task.FromResult(GenerateUserIdentity(manager));
        }
    }
}
