/*
 * Base class for stored rows. It keeps a list of changed property names, a table name that falls
 * back to the runtime class name, and a primary key found by reflection on properties for which
 * IsPK() holds. The repository decides from PrimaryKey whether a Save inserts or updates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PelteLin.NET.Dapper.Attributes;

using System.ComponentModel.DataAnnotations;

namespace PelteLin.NET.Dapper.Domain.Entities

{
    public class Entity
    {
        protected List<string> _changedAttributes;
        protected string _tablename;
        [Database(IgnoreProperty = true)]
        public string Tablename { get { if (String.IsNullOrEmpty(_tablename)) { return this.GetType().Name; } else return _tablename; } }
        [Database(IgnoreProperty = true)]
        public List<string> ChangedAttributes { get { return _changedAttributes; } }
        [Database(IgnoreProperty = true)]
        public int PrimaryKey
        {
            get
            {
                // Uses the first primary key property found. Numeric keys go through
                // Convert.ToInt32, so 0 stays 0, and a class without such a property gives -1.
                // Repository.Save treats only results above 0 as stored rows.
                foreach (PropertyInfo painfo in this.GetType().GetProperties())
                {
                    if (painfo.IsPK())
                    {
                        object key = painfo.GetValue(this, null);
                        // A text key (AspNetUsers.Id) is not numbered: once set, the row is stored.
                        if (key is string) return string.IsNullOrEmpty((string)key) ? -1 : 1;
                        return Convert.ToInt32(key);
                    }
                }

                return -1;
            }
            set
            {
                // Writes the int to every primary key property, not just the first. SetValue
                // throws if such a property cannot take an int.
                foreach (PropertyInfo painfo in this.GetType().GetProperties())
                {
                    if (painfo.IsPK())
                    {
                        painfo.SetValue(this, value, null);
                    }
                }
            }
        }

        public Entity()
        {
            _changedAttributes = new List<string>();
            _tablename = String.Empty;
        }

        public void ClearChangedAttributes()
        {
            _changedAttributes.Clear();
        }
        /// <summary>
        /// Copies every public property of T with both a getter and a setter by plain assignment,
        /// so reference-typed values end up shared between source and target.
        /// </summary>
        public static void Copy<T>(T source, T target)
        {
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
            {
                var value = Attribute.GetCustomAttribute(prop, typeof(DataTypeAttribute)) as DataTypeAttribute;
                if (prop.CanWrite && prop.CanRead)
                {
                    prop.SetValue(target, prop.GetValue(source, null), null);
                }
            }
        }

    }
}
