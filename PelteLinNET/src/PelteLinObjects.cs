// Written for the missing legacy runtime PelteLin.NET: a list of PelteLinObject records of one
// table, read with a query and stored back row by row.
using System;
using System.Collections;
using log4net;
using MySql.Data.MySqlClient;

namespace PelteLin.NET
{
    public class PelteLinObjects : ArrayList
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Datatype and fieldtype names in the forms subclasses write; the values equal
        // SWDataField's DATA_* and FIELD_* constants.
        public enum DBTypes
        {
            DBInteger = 3,
            DBBoolean = 11,
            DBDate = 133,
            DBDateTime = 135,
            DBString = 200
        }

        public enum TYP
        {
            NUMBER = 3,
            BOOLEAN = 11,
            DATETIME = 135,
            STRING = 200
        }

        public enum TYPMOD
        {
            NA = 1,
            KEYINDEXED = 1,
            READONLY = 2,
            AUTOINC = 4
        }

        public enum COLTYPE
        {
            ctKeyInteger = 3,
            ctDateTime = 135,
            ctString = 200
        }

        public enum fieldtypes
        {
            ftInteger = 3,
            ftBoolean = 11,
            ftTimeStamp = 135,
            ftString = 200
        }

        private readonly Type itemType;

        public FieldDefs FieldDefs { get; } = new FieldDefs();

        public PelteLinObjects(Type itemType)
        {
            this.itemType = itemType;
        }

        /// <summary>
        /// Replaces the content with one record per row of sql; false (logged) on error.
        /// </summary>
        public virtual bool readCollFromDB(SJDBProperty dbp, string sql)
        {
            Clear();
            try
            {
                return dbp.withCommand(sql, cmd =>
                {
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            PelteLinObject obj = (PelteLinObject)Activator.CreateInstance(itemType);
                            obj.initObject(this);
                            obj.readFromRecord(rdr);
                            Add(obj);
                        }
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                log.Error("readCollFromDB failed for " + sql, ex);
                return false;
            }
        }

        /// <summary>
        /// Stores every new, changed or deleted record; deleted records leave the list once stored.
        /// Stops with false at the first record that fails.
        /// </summary>
        public virtual bool storeCollInDB(SJDBProperty dbp)
        {
            for (int i = 0; i < Count; i++)
            {
                PelteLinObject obj = (PelteLinObject)base[i];
                if (!obj.storeInRecord(dbp))
                {
                    return false;
                }
                if (obj.State == PelteLinObject.STATE_DELETED)
                {
                    RemoveAt(i--);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the foreign key column of every record, e.g. to the id of a freshly stored parent.
        /// </summary>
        public void integrateToFamily(string fkCol, string val)
        {
            foreach (PelteLinObject obj in this)
            {
                obj.getFieldByName(fkCol).AsString = val;
            }
        }
    }
}
