// Stand-in for Lanlavik.Data.DbTools.SqlElementAttribute: marks a member that takes its value from a column of the row read (a SQL element of the request).
using System;

namespace Lanlavik.Data.DbTools
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class SqlElementAttribute : Attribute
    {
    }
}
