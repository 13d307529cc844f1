// Stand-in for Microsoft.AspNet.Identity.EntityFramework (not served): IdentityUser, IdentityDbContext (an EF6 DbContext that only
// names the connection string) and a UserStore on the AspNetUsers table through MySql.Data and Dapper, since EF6's MySQL provider is
// not served. The store writes every public property of the user type that is a column of AspNetUsers, so subclass fields are kept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using Dapper;
using MySql.Data.MySqlClient;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser : IUser<string>
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public DateTime? LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
            NameOrConnectionString = nameOrConnectionString;
        }

        internal string NameOrConnectionString { get; }
    }

    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        private static readonly ConcurrentDictionary<string, string[]> Columns = new ConcurrentDictionary<string, string[]>();
        private readonly string connectionString;
        // As EF's DbContext does, the store hands out one instance per user: a later find of a loaded user gives that instance, so a
        // change made inside a manager call (ResetPassword, ConfirmEmail) is kept when the caller then updates its own copy.
        private readonly Dictionary<string, TUser> loaded = new Dictionary<string, TUser>();

        /// <summary>The context gives the connection: a name in connectionStrings (such as "AS3") or a connection string.</summary>
        public UserStore(DbContext context)
        {
            var name = (context as IdentityDbContext<TUser> ?? throw new ArgumentNullException(nameof(context))).NameOrConnectionString;
            connectionString = ConfigurationManager.ConnectionStrings[name]?.ConnectionString ?? name;
        }

        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        // The user type's public read-write properties that AspNetUsers has as columns.
        private string[] Written(MySqlConnection connection) => Columns.GetOrAdd(typeof(TUser).FullName + "|" + connectionString, _ =>
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = connection.ExecuteReader("SELECT * FROM AspNetUsers LIMIT 0"))
                for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
            return typeof(TUser).GetProperties().Where(p => p.CanRead && p.CanWrite && names.Contains(p.Name)).Select(p => p.Name).ToArray();
        });

        public void Create(TUser user)
        {
            using (var connection = Open())
            {
                var columns = Written(connection);
                connection.Execute("INSERT INTO AspNetUsers (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")", user);
            }
        }

        public void Update(TUser user)
        {
            using (var connection = Open())
            {
                var columns = Written(connection).Where(c => c != "Id");
                connection.Execute("UPDATE AspNetUsers SET " + string.Join(", ", columns.Select(c => c + " = @" + c)) + " WHERE Id = @Id", user);
            }
        }

        private TUser Find(string column, string value)
        {
            TUser user;
            using (var connection = Open())
                user = connection.QueryFirstOrDefault<TUser>("SELECT * FROM AspNetUsers WHERE " + column + " = @value", new { value });
            if (user == null) return null;
            if (loaded.TryGetValue(user.Id, out var known)) return known;
            return loaded[user.Id] = user;
        }

        public TUser FindById(string userId) => Find("Id", userId);
        public TUser FindByName(string userName) => Find("UserName", userName);
        public TUser FindByEmail(string email) => Find("Email", email);

        public IList<UserLoginInfo> GetLogins(TUser user)
        {
            using (var connection = Open())
                return connection.Query<UserLoginInfo>("SELECT LoginProvider, ProviderKey FROM AspNetUserLogins WHERE UserId = @Id", new { user.Id }).ToList();
        }

        public void Dispose()
        {
        }
    }
}
