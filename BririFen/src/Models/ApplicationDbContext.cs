/*
 * Entity Framework context over the ASP.NET Identity tables for ApplicationUser, using the "AS3"
 * connection string. Its static constructor registers MySqlInitializer once, before the first
 * context is built.
 */
using System.Data.Entity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace BririFen.Models
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        static ApplicationDbContext()

        {
            Database.SetInitializer(new MySqlInitializer());
        }


        public ApplicationDbContext()
            : base("AS3")
        {
        }

        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }

    }
}
