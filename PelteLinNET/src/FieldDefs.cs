// Written for the missing legacy runtime PelteLin.NET: column definitions of a PelteLinObjects
// collection (FieldDefs), one column (SJDBFieldDef), the values of one record (SWDataFields).
using System;
using System.Collections.Generic;

namespace PelteLin.NET
{
    /// <summary>
    /// Datatype numbers written as PelteLin.NET.PelteLinDefinitionTypes.*; they equal SWDataField's
    /// DATA_* values.
    /// </summary>
    public enum PelteLinDefinitionTypes
    {
        dbInt = 3,
        dbBool = 11,
        dbDateTime = 135,
        dbChar = 200
    }

    public class SJDBFieldDef
    {
        /// <summary>
        /// Datatype numbers; they equal SWDataField's DATA_* values.
        /// </summary>
        public enum Types
        {
            T_INT = 3,
            T_BOOL = 11,
            T_DATETIME = 135,
            T_STRING = 200
        }

        public string Fieldname { get; set; }
        public int Datatype { get; set; }
        /// <summary>
        /// 1 read and written, 2 read only, 4 auto-increment primary key, 32 read when the result
        /// holds the column and never written.
        /// </summary>
        public int Fieldtype { get; set; }
        public bool AllowedNULL { get; set; }
        /// <summary>
        /// Maximum string length written; 0 means no limit.
        /// </summary>
        public int Fieldsize { get; set; }
        public int Order { get; set; }
        public bool ReadLocked { get; set; }
        public bool WriteLocked { get; set; }
        public bool Coded { get; set; }
        public int FktType { get; set; }
    }

    /// <summary>
    /// The table name and column list shared by all records of a collection.
    /// </summary>
    public class FieldDefs : List<SJDBFieldDef>
    {
        public const int DBPK_Autoinc = 4;

        public string Tablename { get; set; }

        public void add(string fieldname, int datatype, int fieldtype, bool allowNull, int size = 0)
        {
            Add(new SJDBFieldDef
            {
                Fieldname = fieldname, Datatype = datatype, Fieldtype = fieldtype, AllowedNULL = allowNull, Fieldsize = size, Order = Count
            });
        }

        public void add(string fieldname, PelteLinDefinitionTypes datatype, int fieldtype, bool allowNull, int size = 0)
        {
            add(fieldname, (int)datatype, fieldtype, allowNull, size);
        }

        public void add(string fieldname, PelteLinObjects.COLTYPE datatype, int fieldtype, bool allowNull, int size = 0)
        {
            add(fieldname, (int)datatype, fieldtype, allowNull, size);
        }

        public void add(string fieldname, PelteLinObjects.TYP datatype, PelteLinObjects.TYPMOD fieldtype, bool allowNull, int size = 0)
        {
            add(fieldname, (int)datatype, (int)fieldtype, allowNull, size);
        }

        /// <summary>
        /// The key column: the first auto-increment column, else the first column.
        /// </summary>
        internal int KeyIndex
        {
            get
            {
                int idx = FindIndex(d => d.Fieldtype == DBPK_Autoinc);
                return idx < 0 ? 0 : idx;
            }
        }
    }

    /// <summary>
    /// One SWDataField per definition in MyDefs, in the same order.
    /// </summary>
    public class SWDataFields : List<SWDataField>
    {
        public FieldDefs MyDefs { get; }

        public SWDataFields(FieldDefs defs)
        {
            MyDefs = defs;
            for (int i = 0; i < defs.Count; i++)
            {
                Add(new SWDataField(this, i));
            }
        }

        public SWDataField getFieldByName(string name)
        {
            return Find(f => string.Equals(MyDefs[f.Index].Fieldname, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
