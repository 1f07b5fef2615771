// Stand-in for Lanlavik.Data.SqlClient.SqlClientDbExceptionHandlerAnalyserMethodGroupAttribute: the group of SQL
// Server analysers an exception handler belongs to.
using System;

namespace Lanlavik.Data.SqlClient
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class SqlClientDbExceptionHandlerAnalyserMethodGroupAttribute : Attribute
    {
        public SqlClientDbExceptionHandlerAnalyserMethodGroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; }
    }
}
