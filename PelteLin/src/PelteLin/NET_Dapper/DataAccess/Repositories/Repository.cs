/*
 * Loads, saves and deletes Entity subclasses through Dapper calls on a connection the caller
 * supplies, and builds or extends their tables from the entities' public properties found by
 * reflection. EntityDBHelper builds the insert, update and delete text, while the schema
 * statements are assembled here. Whether the connection is a SqlConnection decides the dialect:
 * the insert key type, IDENTITY or AUTO_INCREMENT, and bracket quoting. Save and Delete turn every
 * exception into a logged false. A successful Save or Delete, and every load, clears the entities'
 * change lists.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Dapper;
using log4net;
using System.Reflection;

using PelteLin.NET.Dapper.DataAccess.Impl;
using PelteLin.NET.Dapper.Domain.Aggregates;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Impl;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Attributes;
using System.Data.SqlTypes;

namespace PelteLin.NET.Dapper.DataAccess.Repositories
{
    public class Repository
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Owned by the caller: it is never opened, closed or disposed here, so it must already be
        /// usable, and any transaction passed in must belong to it.
        /// </summary>
        protected IDbConnection _connection;

        public IDbConnection Connection { get { return _connection; } }

        public Repository(IDbConnection con)
        {
            _connection = con;
        }

        /// <summary>
        /// Dapper maps each result column onto T's property of the same name, and the rows are
        /// wrapped in an Aggregate. param supplies values for named parameters in the query.
        /// </summary>
        public Aggregate<T> LoadByQuery<T>(string query, IDbTransaction trans = null, object param = null) where T : Entity, new()
        {
            Aggregate<T> list = null;
            Type type = typeof(T);
            T newObj = new T();

            log.Info(type.Name + ".LoadByQuery(base): " + query);
            list = new Aggregate<T>(_connection.Query<T>(query, param, trans));

            if (list != null)
            {
                // Cleared right after loading so every returned entity starts with an empty
                // ChangedAttributes list, whatever the mapping left in it.
                list.ClearChangedAttributes();
            }

            return list;
        }
        public bool Query(string query, IDbTransaction trans = null, object param = null)
        {
            return true;
        }
        /// <summary>
        /// The table name comes from a new T's Tablename, which is the class name unless the
        /// subclass sets _tablename.
        /// </summary>
        public Aggregate<T> LoadAll<T>(IDbTransaction trans = null) where T : Entity, new()
        {
            T newObj = new T();
            return LoadByQuery<T>("select * from " + newObj.Tablename, trans);
        }

        /// <summary>
        /// Only keys above 0 reach the database. An unsaved entity with key 0 or -1 still has its
        /// change list cleared and returns true. On an exception the change list is left untouched.
        /// </summary>
        public bool Delete<T>(T obj, IDbTransaction trans = null) where T : Entity, new()
        {
            Type type = typeof(T);
            try
            {
                if (obj.PrimaryKey > 0)
                {
                    string query = EntityDBHelper.CreateDeleteStatement<T>(obj);
                    int pk = _connection.Query<int>(query, obj, trans).SingleOrDefault();
                    log.Debug(type.Name + ".Delete(base) called");
                }
                obj.ClearChangedAttributes();
            }
            catch (Exception e)
            {
                log.Error(type.Name + ".Delete(base) caused an exception!", e);
                return false;
            }

            return true;
        }
        /// <summary>
        /// PrimaryKey above 0 means update, otherwise insert. Example: an entity with Id 0 is
        /// inserted, and if the database returns 17 it gets Id 17, so a second Save updates row 17.
        /// A failure returns false before the change list is cleared, so the same changes can be
        /// saved again.
        /// </summary>
        public bool Save<T>(T obj, IDbTransaction trans = null) where T : Entity
        {
            Type type = typeof(T);
            try
            {
                if (obj.PrimaryKey > 0)
                {
                    string updatestmt = EntityDBHelper.CreateUpdateStatement<T>(obj);
                    // An empty statement is treated as nothing to write, so no command is sent.
                    if (!String.IsNullOrEmpty(updatestmt))
                    {
                        int pk = _connection.Query<int>(updatestmt, obj, trans).SingleOrDefault();
                        log.Debug(type.Name + ".Save(base) updated entity " + obj.PrimaryKey);
                    }
                    else
                    {
                        log.Debug(type.Name + ".Save(base) no update needed for entity " + obj.PrimaryKey + ". No changes were made.");
                    }
                }
                else //insert
                {
                    int pk;
                    // The SQL Server form of the insert returns the new key as int. Other
                    // connections return it as UInt64, which is then cast to int.
                    if (_connection.GetType() == typeof(SqlConnection))
                    {
                        pk = _connection.Query<int>(EntityDBHelper.CreateInsertStatement<T>(obj, _connection.GetType() == typeof(SqlConnection)), obj, trans).Single();
                    }
                    else
                    {
                        pk = (int)_connection.Query<UInt64>(EntityDBHelper.CreateInsertStatement<T>(obj, _connection.GetType() == typeof(SqlConnection)), obj, trans).Single();
                    }

                    // Writes the new key into every primary key property, so the next Save becomes
                    // an update.
                    obj.PrimaryKey = pk;
                    log.Debug(type.Name + ".Save(base) inserted record " + obj.PrimaryKey);
                }
                obj.ClearChangedAttributes();
            }
            catch (Exception e)
            {
                log.Error(type.Name + ".Save(base) caused an exception!", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing table is created with all columns. An existing one only gains the columns it
        /// lacks; nothing is dropped or altered. Properties for which IgnoreAttribute() or
        /// IsRelatedTable() is true get no column.
        /// </summary>
        public void CreateTable<T>(IDbTransaction trans = null) where T : Entity, new()
        {
            Type type = typeof(T);
            T newobj = new T();

            log.Debug("CreateTableForSQLServer is called for class " + type.FullName);

            bool isSqlServer = true;
            if (_connection.GetType() != typeof(SqlConnection))
                isSqlServer = false;

            if (DBHelper.TableExists(newobj.Tablename, _connection, trans))
            {
                log.Info("The table " + newobj.Tablename + " already exists, check for changes.");
                foreach (PropertyInfo painfo in type.GetProperties())
                {
                    if (painfo.IgnoreAttribute() || painfo.IsRelatedTable())
                    {
                        log.Debug("The field " + painfo.Name + " has to be ignored.");
                        continue;
                    }

                    if (DBHelper.ColumnExists(newobj.Tablename, painfo.Name, _connection, trans))
                    {
                        continue;
                    }

                    log.Info("The field " + painfo.Name + " has to be added.");
                    string querystring = "ALTER TABLE " + newobj.Tablename + " ADD " + painfo.Name + " " +
                                         SqlType(painfo.PropertyType, painfo.Length(), painfo.IsUnicode()) +
                                         (painfo.NullAllowed() ? "" : " NOT NULL");
                    log.Info("The field " + painfo.Name + " has to be added with query: " + querystring);
                    _connection.Execute(querystring, null, trans);

                    if (painfo.IsForeignKey())
                    {
                        // Constraint names are cut to their first 30 characters. For example,
                        // OrderLine referencing Product.Id gives OrderLine_Product_Id, which at 20
                        // characters is kept whole. Brackets are removed for non-SQL Server
                        // connections.
                        string constname = newobj.Tablename + "_" + painfo.ForeignKeyTable() + "_" + painfo.ForeignKeyField();
                        string constquery = "ALTER TABLE [" + newobj.Tablename + "] ADD CONSTRAINT [" +
                                            constname.Substring(0, Math.Min(30, constname.Length)) +
                                            "] FOREIGN KEY ([" + painfo.Name + "]) REFERENCES [" + painfo.ForeignKeyTable() + "] ([" + painfo.ForeignKeyField() + "])";
                        if (!isSqlServer)
                            constquery = constquery.Replace("[", "").Replace("]", "");
                        log.Info("The field " + painfo.Name + " is a foreign key, create constraint with query: " + constquery);
                        _connection.Execute(constquery, null, trans);
                    }
                }
                return;
            }

            log.Info("The table " + newobj.Tablename + " has to be created.");
            string query = "CREATE TABLE " + newobj.Tablename;

            string fields = string.Empty;
            string primarykeys = string.Empty;
            string foreignkeyqueries = string.Empty;

            foreach (PropertyInfo painfo in type.GetProperties())
            {
                if (painfo.IgnoreAttribute() || painfo.IsRelatedTable())
                {
                    log.Debug("The field " + painfo.Name + " has to be ignored.");
                    continue;
                }

                // For example, a non-null auto-increment int key on SQL Server yields "Id INT
                // IDENTITY NOT NULL". Columns are joined with commas.
                fields += (String.IsNullOrEmpty(fields) ? string.Empty : ", ") + painfo.Name + " " +
                          SqlType(painfo.PropertyType, painfo.Length(), painfo.IsUnicode()) +
                          (painfo.IsPKAutoInc() ? (isSqlServer ? " IDENTITY" : " AUTO_INCREMENT") : string.Empty) +
                          (painfo.NullAllowed() ? "" : " NOT NULL");

                if (painfo.IsPK())
                {
                    primarykeys += (String.IsNullOrEmpty(primarykeys) ? string.Empty : ", ") + painfo.Name;
                }
                else if (painfo.IsForeignKey())
                {
                    // Each foreign key becomes its own ALTER TABLE, joined by semicolons and sent
                    // in the same Execute as the CREATE TABLE. A primary key property gets no
                    // foreign key here.
                    string constname = newobj.Tablename + "_" + painfo.ForeignKeyTable() + "_" + painfo.ForeignKeyField();
                    foreignkeyqueries += (String.IsNullOrEmpty(foreignkeyqueries) ? string.Empty : "; ") +
                        "ALTER TABLE [" + newobj.Tablename + "] ADD CONSTRAINT [" + constname.Substring(0, Math.Min(30, constname.Length)) +
                        "] FOREIGN KEY ([" + painfo.Name + "]) REFERENCES [" + painfo.ForeignKeyTable() + "] ([" + painfo.ForeignKeyField() + "])";
                    if (!isSqlServer)
                        foreignkeyqueries = foreignkeyqueries.Replace("[", "").Replace("]", "");
                }
            }

            string pkconstname = newobj.Tablename + "_PK";
            int cnt = 1;
            // Tries Orders_PK, then Orders_PK1, Orders_PK2 and so on until ConstraintExists finds
            // no constraint by that name.
            while (DBHelper.ConstraintExists(pkconstname, _connection, trans))
            {
                log.Debug("The constraint " + pkconstname + " already exists, try another one");
                pkconstname = newobj.Tablename + "_PK" + cnt;
                cnt++;
            }

            // All primary key properties share one composite constraint, e.g. PRIMARY KEY
            // (OrderId, LineNo).
            query = query + "(" + fields + ", CONSTRAINT " + pkconstname + " PRIMARY KEY (" + primarykeys + "))";

            if (!String.IsNullOrEmpty(foreignkeyqueries))
            {
                query = query + ";" + foreignkeyqueries;
            }

            log.Info("The table " + newobj.Tablename + " has to be added with query: " + query);
            _connection.Execute(query, null, trans);
        }

        /// <summary>
        /// Int16 also becomes INT. Any type not listed, including string, falls through to VARCHAR
        /// or NVARCHAR with the given length; for example, unicode with length 50 gives
        /// NVARCHAR(50).
        /// </summary>
        protected string SqlType(System.Type t, int length = 0, bool unicode = false)
        {
            if (t == typeof(Int16) || t == typeof(Int16?) || t == typeof(int) || t == typeof(int?))
            {
                return "INT";
            }
            else if (t == typeof(Int64) || t == typeof(Int64?))
            {
                return "BIGINT";
            }
            else if (t == typeof(Single) || t == typeof(Single?))
            {
                return "FLOAT";
            }
            else if (t == typeof(Double) || t == typeof(Double?))
            {
                return "DOUBLE PRECISION";
            }
            else if (t == typeof(decimal) || t == typeof(decimal?))
            {
                // exact, with SQL Server's money scale
                return "DECIMAL(19, 4)";
            }
            else if (t == typeof(bool) || t == typeof(bool?))
            {
                return "BIT";
            }
            else if (t == typeof(DateTime) || t == typeof(DateTime?) || t == typeof(SqlDateTime) || t == typeof(SqlDateTime?))
            {
                return "DATETIME";
            }
            else
            {
                return (unicode ? "NVARCHAR" : "VARCHAR") + "(" + length + ")";
            }
        }
    }
}
