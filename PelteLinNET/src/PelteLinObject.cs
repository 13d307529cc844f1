// Written for the missing legacy runtime PelteLin.NET: one record of a PelteLinObjects
// collection, with its field values and its insert/update/delete against the table.
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using MySql.Data.MySqlClient;

namespace PelteLin.NET
{
    public class PelteLinObject
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const int STATE_STORED = 0;
        public const int STATE_NEW = 1;
        public const int STATE_DELETED = 2;

        private PelteLinObjects owner;
        private SWDataFields fields;

        /// <summary>
        /// 0 as read or stored, 1 new (inserted on store), 2 deleted (removed on store).
        /// </summary>
        public int State { get; private set; } = STATE_NEW;

        /// <summary>
        /// Binds the record to its collection's column definitions; values start empty and new.
        /// </summary>
        public void initObject(PelteLinObjects owner)
        {
            this.owner = owner;
            fields = new SWDataFields(owner.FieldDefs);
            State = STATE_NEW;
        }

        /// <summary>
        /// Case-insensitive; null (logged) for a name that is no column of the collection.
        /// </summary>
        public SWDataField getFieldByName(string name)
        {
            SWDataField field = fields.getFieldByName(name);
            if (field == null)
            {
                log.Error("Field " + name + " is not defined for " + owner.FieldDefs.Tablename);
            }
            return field;
        }

        /// <summary>
        /// The key column's value as text.
        /// </summary>
        public string IDString
        {
            get { return fields[owner.FieldDefs.KeyIndex].AsString; }
        }

        public void deleteMe()
        {
            State = STATE_DELETED;
        }

        internal void readFromRecord(IDataReader rdr)
        {
            foreach (SWDataField field in fields)
            {
                field.readFromRecord(rdr);
            }
            State = STATE_STORED;
        }

        /// <summary>
        /// Inserts a new record (then takes the generated key), updates the changed columns of a
        /// stored one, or deletes a deleted one. false (logged) on a database error.
        /// </summary>
        public virtual bool storeInRecord(SJDBProperty dbp)
        {
            FieldDefs defs = owner.FieldDefs;
            SWDataField key = fields[defs.KeyIndex];
            string where = " where " + key.FieldnameFromDef + " = " + key.getQueryString(dbp);
            string sql = null;
            List<SWDataField> cols = fields.FindAll(f => f != key && f.FieldtypeFromDef != 2 && f.FieldtypeFromDef != 32 && !f.WriteLockedFromDef
                && (State == STATE_NEW ? !f.Null || f.Changed || !f.AllowedNULLFromDef : f.Changed));
            if (State == STATE_DELETED)
            {
                sql = "delete from " + defs.Tablename + where;
            }
            else if (State == STATE_NEW)
            {
                if (key.FieldtypeFromDef != FieldDefs.DBPK_Autoinc)
                {
                    cols.Insert(0, key);
                }
                sql = "insert into " + defs.Tablename + " (" + string.Join(", ", cols.ConvertAll(f => f.FieldnameFromDef))
                      + ") values (" + string.Join(", ", cols.ConvertAll(f => f.getQueryString(dbp))) + ")";
            }
            else if (cols.Count > 0)
            {
                sql = "update " + defs.Tablename + " set " + string.Join(", ", cols.ConvertAll(f => f.FieldnameFromDef + " = " + f.getQueryString(dbp))) + where;
            }
            if (sql == null)
            {
                return true;
            }
            log.Debug("storeInRecord: " + sql);
            try
            {
                dbp.withCommand(sql, cmd =>
                {
                    cmd.ExecuteNonQuery();
                    if (State == STATE_NEW && key.FieldtypeFromDef == FieldDefs.DBPK_Autoinc)
                    {
                        cmd.CommandText = "select last_insert_id()";
                        key.putAsInteger(Convert.ToInt32(cmd.ExecuteScalar()), false);
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                log.Error("storeInRecord failed: " + sql, ex);
                return false;
            }
            if (State != STATE_DELETED)
            {
                fields.ForEach(f => f.setOrgData());
                State = STATE_STORED;
            }
            return true;
        }
    }
}
