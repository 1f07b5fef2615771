// Stand-in for Lanlavik.Data.DbExceptionHandlerAnalyserMethodGroupAttribute: the group of analysers an exception
// handler belongs to (the entity whose database errors it turns into violations).
using System;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DbExceptionHandlerAnalyserMethodGroupAttribute : Attribute
    {
        public DbExceptionHandlerAnalyserMethodGroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; }
    }
}
