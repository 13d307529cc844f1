using SelvaLix.Tests;

namespace PelteLin.Tests
{
    /// <summary>
    /// A MariaDB database of its own for one test class, dropped afterwards.
    /// </summary>
    public sealed class TestDb : OwnDatabase
    {
        public TestDb(params string[] ddl) : base("pltest_")
        {
            try
            {
                foreach (string sql in ddl)
                {
                    Exec(sql);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }
    }
}
