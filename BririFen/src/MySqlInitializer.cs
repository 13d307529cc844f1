/*
 * Database initializer that creates the database when it does not exist. An existing database is
 * left untouched, with no migration or seeding.
 */
using System.Data.Entity;
using MySql.Data.MySqlClient;
using BririFen.Models;

namespace BririFen
{


    public class MySqlInitializer : IDatabaseInitializer<ApplicationDbContext>
    {
        public void InitializeDatabase(ApplicationDbContext context)
        {
            if (!context.Database.Exists())
            {

                context.Database.Create();


               
            }
        }

     



    }
}
