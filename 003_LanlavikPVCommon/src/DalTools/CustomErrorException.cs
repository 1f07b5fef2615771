using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Thrown when the database raises an error of the product.
    /// </summary>
    public class CustomErrorException : Exception
    {
        public CustomErrorException() { }

        public CustomErrorException(string message) : base(message) { }

        public CustomErrorException(string message, Exception innerException) : base(message, innerException) { }
    }
}
