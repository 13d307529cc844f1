using System.Data;

namespace Dapper
{
    /// <summary>
    /// Identifies a known string length for consideration in a query
    /// </summary>
    public sealed class DbString
    {
		public DbString() { Length = -1; }
        /// <summary>
        /// Ansi instead of unicode
        /// </summary>
        public bool IsAnsi { get; set; }
        /// <summary>
        /// Fixed length string; requires a Length
        /// </summary>
        public bool IsFixedLength { get; set; }
        /// <summary>
        /// Length of the string; -1 when not specified
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Get the raw value of the parameter
		/// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Add the parameter to the command... internal use only
        /// </summary>
        public void AddParameter(IDbCommand command, string name)
        {
            // A fixed-length type needs an explicit size, and -1 means no size was given, so the
            // call fails before any parameter is created.
            if (IsFixedLength && Length == -1)
            {
                throw new System.InvalidOperationException("If specifying IsFixedLength,  a Length must also be specified");
            }

            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = (object)Value ?? System.DBNull.Value;

            // Unsized strings of up to 4000 characters all get size 4000. A null or longer value
            // keeps Length, which is -1 when unspecified.
            if (Length == -1 && Value != null && Value.Length <= 4000) param.Size = 4000;
            else param.Size = Length;

            param.DbType = IsAnsi ? (IsFixedLength ? DbType.AnsiStringFixedLength : DbType.AnsiString) :
                    (IsFixedLength ? DbType.StringFixedLength : DbType.String);
            command.Parameters.Add(param);
        }
    }
}
