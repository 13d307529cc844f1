/*
 * Extension methods that read DataAnnotations attributes (Key, Editable, StringLength, Timestamp)
 * and the custom DatabaseAttribute from entity properties. EntityDBHelper uses them to decide
 * which columns go into insert and update statements. Each call looks the attributes up again
 * through reflection, and nothing is cached. The IsAutoUpdate methods are the only ones that
 * change the entity: they write DateTime.Now into the property and report true. In insert
 * building, `IsAutoUpdateOnInsert || IsUpdateableOnInsert` runs the stamping method first, so a
 * Timestamp column is still included even though IsUpdateableOnInsert rejects it.
 */
using System;
using PelteLin.NET.Dapper.Domain.Entities;
using System.Reflection;
using DAAttrib = System.ComponentModel.DataAnnotations;

namespace PelteLin.NET.Dapper.Attributes
{
    public static class AttributeHelper
    {
        /// <summary>
        /// Fallback size that Length returns when the property has no StringLengthAttribute.
        /// </summary>
        private const int DEFAULT_VARCHAR_LENGTH = 255;
        public static bool IsPK(this PropertyInfo pi)
        {
            return Attribute.GetCustomAttribute(pi, typeof(DAAttrib.KeyAttribute)) is DAAttrib.KeyAttribute;
        }

        /// <summary>
        /// A key counts as auto-increment only when it also has [Editable(false)]. With
        /// [Editable(true)], or no Editable attribute, the key is treated as supplied by the
        /// caller.
        /// </summary>
        public static bool IsPKAutoInc(this PropertyInfo pi)
        {
            DAAttrib.EditableAttribute ea = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.EditableAttribute)) as DAAttrib.EditableAttribute;
            return IsPK(pi) && (ea != null) && !ea.AllowEdit;
        }

        public static int Length(this PropertyInfo pi)
        {
            // Example: [StringLength(50)] gives 50, and a property without the attribute gives
            // 255.
            DAAttrib.StringLengthAttribute ea = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.StringLengthAttribute)) as DAAttrib.StringLengthAttribute;
            if (ea != null)
                return ea.MaximumLength;
            else
                return DEFAULT_VARCHAR_LENGTH;
        }

        /// <summary>
        /// Checks if the field is updateable on insert operation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="pi"></param>
        /// <returns></returns>
        public static bool IsUpdateableOnInsert<T>(T obj, PropertyInfo pi) where T : Entity
        {
            // The checks run in a fixed order: Timestamp, then auto-increment key, then the
            // DatabaseAttribute flags. A property with none of these attributes is always included
            // in the insert, even when its value is null.
            DAAttrib.TimestampAttribute TSAttrib = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.TimestampAttribute)) as DAAttrib.TimestampAttribute;
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // Is TIMESTAMP Attribute?
            if (TSAttrib != null)
                return false;

            // Is PK Auto inc Attribute?
            if (AttributeHelper.IsPKAutoInc(pi))
                return false;

            if (dbAttrib != null)
            {
                if (dbAttrib.IgnoreProperty)
                    return false;

                if (dbAttrib.RelatedTable)
                    return false;

                // Because IgnorePropertyOnInsertWhenNull defaults to true, any [Database] property
                // holding null is left out of the insert. That lets the column's server default
                // apply. A non-nullable value type never reads as null here.
                if (dbAttrib.IgnorePropertyOnInsertWhenNull && pi.GetValue(obj, null) == null)
                    return false;

                return true;
            }

            return true; // Default is updateble
        }

        /// <summary>
        /// Checks if the field is updateable on update operation
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        public static bool IsUpdateableOnUpdate(this PropertyInfo pi)
        {
            // Unlike the insert check, only Timestamp, auto-increment keys and IgnoreProperty
            // exclude a property here. Whether a column is actually written also depends on the
            // entity's ChangedAttributes, which the caller checks.
            DAAttrib.TimestampAttribute TSAttrib = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.TimestampAttribute)) as DAAttrib.TimestampAttribute;
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // Is TIMESTAMP Attribute?
            if (TSAttrib != null)
                return false;

            // Is PK Auto inc Attribute?
            if (AttributeHelper.IsPKAutoInc(pi))
                return false;

            if (dbAttrib != null)
            {
                if (dbAttrib.IgnoreProperty)
                    return false;

                return true;
            }

            return true; // Default is updateble
        }

        public static bool IsAutoUpdateOnInsert<T>(T obj, PropertyInfo pi) where T : Entity
        {
            DAAttrib.TimestampAttribute TSAttrib = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.TimestampAttribute)) as DAAttrib.TimestampAttribute;
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            DAAttrib.DataTypeAttribute dtAttrib = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.DataTypeAttribute)) as DAAttrib.DataTypeAttribute;

            // A DatabaseAttribute takes precedence: when one is present, a Timestamp attribute on
            // the same property is never consulted.
            if (dbAttrib != null)
            {
                if (dbAttrib.IgnoreProperty)
                    return false;

                // Example: [Database(SetCurrentDateTimeOnInsert = true)] on a DateTime property
                // overwrites whatever value it held with DateTime.Now before the insert is built.
                // PropertyInfo.SetValue throws if the property cannot hold a DateTime.
                if (dbAttrib.SetCurrentDateTimeOnInsert)
                {
                    pi.SetValue(obj, DateTime.Now, null);
                    return true;
                }
                return false;
            }

            // Is TIMESTAMP Attribute?
            if (TSAttrib != null)
            {
                // A bare [Timestamp] property is stamped with the local time on insert and
                // reported as needing a column.
                pi.SetValue(obj, DateTime.Now, null);
                return true;
            }
            return false;

        }

        public static bool IsAutoUpdateOnUpdate<T>(T obj, PropertyInfo pi) where T : Entity
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            DAAttrib.DataTypeAttribute dtAttrib = Attribute.GetCustomAttribute(pi, typeof(DAAttrib.DataTypeAttribute)) as DAAttrib.DataTypeAttribute;
            // Update stamping comes only from SetCurrentDateTimeOnUpdate. A Timestamp attribute is
            // not stamped here.
            if (dbAttrib != null)
            {
                if (dbAttrib.IgnoreProperty)
                    return false;

                if (dbAttrib.SetCurrentDateTimeOnUpdate)
                {
                    pi.SetValue(obj, DateTime.Now, null);
                    return true;
                }
                return false;
            }
            return false;
        }

        public static bool IgnoreAttribute(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            return (dbAttrib != null && dbAttrib.IgnoreProperty);
        }

        public static bool NullAllowed(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // A property counts as NOT NULL only when it has [Database(NotNull = true)]. If it has
            // no attribute, nulls are allowed.
            return (dbAttrib == null || !dbAttrib.NotNull);
        }

        public static bool IsUnicode(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // Unicode is opt-in: it is false when there is no DatabaseAttribute.
            return (dbAttrib != null && dbAttrib.Unicode);

        }

        public static bool IsForeignKey(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // Only the table name decides whether this is a foreign key. ForeignKeyField is not
            // checked.
            return (dbAttrib != null) && (!string.IsNullOrEmpty(dbAttrib.ForeignKeyTable));
        }

        public static string ForeignKeyTable(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            // This can return null when the attribute exists but ForeignKeyTable was never set,
            // because that backing field has no initializer.
            return dbAttrib != null ? dbAttrib.ForeignKeyTable : string.Empty;
        }

        public static string ForeignKeyField(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            return dbAttrib != null ? dbAttrib.ForeignKeyField : string.Empty;
        }

        public static bool IsRelatedTable(this PropertyInfo pi)
        {
            DatabaseAttribute dbAttrib = Attribute.GetCustomAttribute(pi, typeof(DatabaseAttribute)) as DatabaseAttribute;
            return (dbAttrib != null && dbAttrib.RelatedTable);
        }
    }

    /// <summary>
    /// Database Attribute (SQL Server and MySQl)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DatabaseAttribute : Attribute
    {
        private bool _ignoreProperty = false;
        /// <summary>
        /// This is the only flag that defaults to true. Adding [Database] to a property therefore
        /// changes insert behaviour for null values, even with no settings.
        /// </summary>
        private bool _ignorePropertyOnInsertWhenNull = true;
        private bool _setCurrentDateTimeOnUpdate = false;
        private bool _setCurrentDateTimeOnInsert = false;
        private bool _notNull = false;
        private bool _unicode = false;
        /// <summary>
        /// The foreign key strings default to null, not empty.
        /// </summary>
        private string _foreignKeyTable;
        private string _foreignKeyField;
        private bool _relatedTable = false;

        public bool IgnoreProperty { get { return _ignoreProperty; } set { _ignoreProperty = value; } }
        public bool IgnorePropertyOnInsertWhenNull { get { return _ignorePropertyOnInsertWhenNull; } set { _ignorePropertyOnInsertWhenNull = value; } }
        public bool SetCurrentDateTimeOnUpdate { get { return _setCurrentDateTimeOnUpdate; } set { _setCurrentDateTimeOnUpdate = value; } }
        public bool SetCurrentDateTimeOnInsert { get { return _setCurrentDateTimeOnInsert; } set { _setCurrentDateTimeOnInsert = value; } }
        public bool NotNull { get { return _notNull; } set { _notNull = value; } }
        public bool Unicode { get { return _unicode; } set { _unicode = value; } }
        public string ForeignKeyTable { get { return _foreignKeyTable; } set { _foreignKeyTable = value; } }
        public string ForeignKeyField { get { return _foreignKeyField; } set { _foreignKeyField = value; } }
        public bool RelatedTable { get { return _relatedTable; } set { _relatedTable = value;} }
        

        /// <summary>
        /// The constructor assigns the same defaults as the field initializers, and leaves the
        /// foreign key strings null.
        /// </summary>
        public DatabaseAttribute()
        {
            _ignoreProperty = false;
            _ignorePropertyOnInsertWhenNull = true;
            _setCurrentDateTimeOnInsert = false;
            _setCurrentDateTimeOnUpdate = false;
            _notNull = false;
            _unicode = false;
            _relatedTable = false;
        }
    }

}
