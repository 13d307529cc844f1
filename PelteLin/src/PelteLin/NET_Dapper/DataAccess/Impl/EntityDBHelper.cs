using System;
using System.Linq;
using PelteLin.NET.Dapper.Domain.Entities;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using System.Reflection;
using log4net;
using PelteLin.NET.Dapper.Attributes;

namespace PelteLin.NET.Dapper.DataAccess.Impl
{
    /// <summary>
    /// Builds parameterised SQL from the properties of an entity. The parameter names are "@" plus
    /// the property name, so Dapper can bind the entity object itself.
    /// </summary>
    public static class EntityDBHelper
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates an insert statement for a give Entity
        /// </summary>
        /// <typeparam name="T">A subclass of Entity</typeparam>
        /// <param name="obj">An object instance of subclass type</param>
        /// <param name="isSQLServer">Flag indicating if a SQL Server or MySql database is used</param>
        /// <returns>The insert statement string</returns>
        public static string CreateInsertStatement<T>(T obj, bool isSQLServer = true) where T : Entity
        {
            string statement = string.Empty;
            string values = string.Empty;
            string returning = string.Empty;
            Type type = typeof(T);
            foreach (PropertyInfo pi in type.GetProperties())
            {
                // The auto-increment key is left out of the column list. A select is added after
                // the insert so the statement also returns the new id.
                if (AttributeHelper.IsPKAutoInc(pi))
                {
                    if (isSQLServer)
                        returning = ";select cast(SCOPE_IDENTITY() as int)";
                    else
                        returning = ";SELECT CAST(LAST_INSERT_ID() AS UNSIGNED)";
                }
                else if (AttributeHelper.IsAutoUpdateOnInsert(obj, pi) || AttributeHelper.IsUpdateableOnInsert(obj, pi))
                {
                    if (!string.IsNullOrEmpty(statement))
                        statement += ", ";
                    statement += pi.Name;

                    // Check if NOT NULL field getting null value (the server will never know like this!)
                    if (!AttributeHelper.NullAllowed(pi) && pi.GetValue(obj, null) == null)
                        throw new System.Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");

                    if (!string.IsNullOrEmpty(values))
                        values += ", ";
                    values += valueOf(obj, pi);
                }
            }

            // Returns an empty string when the entity has no columns to insert, and callers must
            // handle that.
            if (!string.IsNullOrEmpty(statement))
            {
                log.Debug(System.Reflection.MethodBase.GetCurrentMethod().Name + " Insert Statement: insert into " + obj.Tablename + " (" + statement + ") values (" + values + ")" + returning);
                return "insert into " + obj.Tablename + " (" + statement + ") values (" + values + ")" + returning;
            }
            else
                return string.Empty;

        }

        /// <summary>
        /// Creates an update statement for a give Entity
        /// </summary>
        /// <typeparam name="T">A subclass of Entity</typeparam>
        /// <param name="obj">An object instance of subclass type</param>
        /// <returns>The update statement string</returns>
        public static string CreateUpdateStatement<T>(T obj) where T : Entity
        {
            string statement = string.Empty;
            string where = string.Empty;
            Type type = typeof(T);
            foreach (PropertyInfo pi in type.GetProperties())
            {
                // Every [Key] property becomes part of the WHERE clause, joined with "and", so
                // composite keys are supported.
                if (AttributeHelper.IsPK(pi))
                {
                    // Check if NOT NULL field getting null value (the server will never know like this!)
                    if (!AttributeHelper.NullAllowed(pi) && pi.GetValue(obj, null) == null)
                        throw new System.Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");

                    if (!string.IsNullOrEmpty(where))
                        where += " and ";
                    where += pi.Name + " = @" + pi.Name;
                }
                else if (AttributeHelper.IsAutoUpdateOnUpdate(obj, pi))
                {
                    if (!string.IsNullOrEmpty(statement))
                        statement += ", ";
                    statement += pi.Name + " = @" + pi.Name;
                }
                else if (AttributeHelper.IsUpdateableOnUpdate(pi) && obj.ChangedAttributes.Contains(pi.Name))
                {
                    // Check if NOT NULL field getting null value (the server will never know like this!)
                    if (!AttributeHelper.NullAllowed(pi) && pi.GetValue(obj, null) == null)
                        throw new System.Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");

                    if (!string.IsNullOrEmpty(statement))
                        statement += ", ";
                    statement += pi.Name + " = " + valueOf(obj, pi);
                }
            }

            // We must have a PK to be able to update
            if (string.IsNullOrEmpty(where))
            {
                log.Error("Error creating update statement for " + type.FullName + ": a PK is required!");
                throw new System.Exception("Can not build update statement for there is no PK for " + type.FullName);
            }

            // When no column has to be set, an empty string is returned instead of throwing. A
            // missing key throws.
            if (string.IsNullOrEmpty(statement))
            {
                log.Debug("CreateUpdateStatement for " + type.FullName + ": no field has changed.");
                return string.Empty;
            }
            else
            {
                string retUpdateStmt = "update " + obj.Tablename + " set " + statement + " where " + where;
                log.Debug("The update statement for " + type.FullName + " is: " + retUpdateStmt);
                return retUpdateStmt;
            }
        }

        /// <summary>
        /// The value of a property in a statement: "@" plus its name, or NULL for an unset date
        /// (DateTime.MinValue, which the entities return for a null column).
        /// </summary>
        private static string valueOf<T>(T obj, PropertyInfo pi) where T : Entity
        {
            return pi.PropertyType == typeof(DateTime) && (DateTime)pi.GetValue(obj, null) == DateTime.MinValue ? "NULL" : "@" + pi.Name;
        }

        /// <summary>
        /// Creates a delete statement for a give Entity
        /// </summary>
        /// <typeparam name="T">A subclass of Entity</typeparam>
        /// <param name="obj">An object instance of subclass type</param>
        /// <returns>The delete statement string</returns>
        public static string CreateDeleteStatement<T>(T obj) where T : Entity, new()
        {
            string where = string.Empty;
            Type type = typeof(T);
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (AttributeHelper.IsPK(pi))
                {
                    if (!string.IsNullOrEmpty(where))
                        where += " and ";
                    where += pi.Name + " = @" + pi.Name;
                }
            }

            // We must have a PK to be able to delete
            if (string.IsNullOrEmpty(where))
            {
                log.Error("Error creating delete statement for " + type.FullName + ": a PK is required!");
                throw new System.Exception("Can not build delete statement for there is no PK for " + type.FullName);
            }
            else
            {
                string retDeleteStmt = "delete from " + obj.Tablename + " where " + where;
                log.Debug("The delete statement for " + type.FullName + " is: " + retDeleteStmt);
                return retDeleteStmt;
            }
        }

        /// <summary>
        /// Reads the last identity value for a given Dapperconnection and passes it to setId
        /// </summary>
        /// <typeparam name="T">The type of the identity value</typeparam>
        /// <param name="connection">A DapperConnection</param>
        /// <param name="setId">Receives the identity value</param>
        public static void SetIdentity<T>(IDbConnection connection, Action<T> setId)
        {
            // @@IDENTITY is SQL Server syntax and can return an identity made by a trigger rather
            // than the insert itself. The cast below fails if T does not match the returned
            // numeric type.
            dynamic identity = connection.Query("SELECT @@IDENTITY AS Id").Single();
            T newId = (T)identity.Id;
            setId(newId);
        }
    }
}
