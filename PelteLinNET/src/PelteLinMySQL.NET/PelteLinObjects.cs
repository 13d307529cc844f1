// Written for the missing legacy runtime PelteLinMySQL.NET: the PelteLin record classes under the
// names MySQL-side callers import; they are PelteLin.NET's.
using System;

namespace PelteLinMySQL.NET
{
    public class SJDBProperty : PelteLin.NET.SJDBProperty
    {
        public SJDBProperty(string user, string connStr) : base(user, connStr)
        {
        }
    }

    public class PelteLinObject : PelteLin.NET.PelteLinObject
    {
    }

    public class PelteLinObjects : PelteLin.NET.PelteLinObjects
    {
        public PelteLinObjects(Type itemType) : base(itemType)
        {
        }
    }
}
