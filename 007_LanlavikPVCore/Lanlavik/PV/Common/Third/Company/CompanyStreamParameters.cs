using System;
using System.IO;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>The companies sent to the company service to add or update, serialized in a stream (CompanyStream); disposing it releases the stream.</summary>
    public class CompanyStreamParameters : IDisposable
    {
        public Stream Stream { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
        }
    }
}
