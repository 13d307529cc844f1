// Written for the missing legacy runtime PelteLin.NET: error raised by the field classes.
using System;

namespace PelteLin.NET
{
    public class PelteLinException : Exception
    {
        public PelteLinException(string message) : base(message)
        {
        }
    }
}
