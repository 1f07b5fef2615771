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

        /// <summary>The business result thrown, its violations as the message.</summary>
        public BusinessResultException(BusinessResult businessResult) : base(businessResult.ToString())
        {
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }
    }
}
