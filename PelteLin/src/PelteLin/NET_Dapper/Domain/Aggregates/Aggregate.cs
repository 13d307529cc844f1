/*
 * A List of entities of one type that can clear every member's change list at once and report the
 * element type and its table name.
 */
using System;
using System.Collections.Generic;

using PelteLin.NET.Dapper.Domain.Entities;

namespace PelteLin.NET.Dapper.Domain.Aggregates
{
    public class Aggregate<T> : List<T> where T : Entity, new()
    {
        public Aggregate() { }
        public Aggregate(IEnumerable<T> collection)
        {
            this.AddRange(collection);
        }
        public void ClearChangedAttributes()
        {
            foreach (Entity e in this)
            {
                e.ClearChangedAttributes();
            }
        }
        public Type GetChildType()
        {
            return typeof(T);
        }
        /// <summary>
        /// Builds a new T on each call just to read its Tablename.
        /// </summary>
        public string GetTablename()
        {
            return new T().Tablename;
        }
    }
}
