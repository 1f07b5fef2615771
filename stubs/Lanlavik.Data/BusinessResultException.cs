// Stand-in for the maker's framework class Lanlavik.Data.BusinessResultException: a business result in error, thrown.
using System;

namespace Lanlavik.Data
{
    public class BusinessResultException : Exception
    {
        public BusinessResultException()
        {
        }

        public BusinessResultException(string message) : base(message)
        {
        }
    }
}
