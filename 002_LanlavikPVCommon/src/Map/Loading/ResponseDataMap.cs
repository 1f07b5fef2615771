using System;
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Loading
{
    /// <summary>Answer of a load of map objects: the stream of the objects (open on the database reader while it is read), whether there is data, and the violations met.</summary>
    public class ResponseDataMap : IDisposable
    {
        public BusinessResult Br { get; set; } = new BusinessResult();

        public bool HasData { get; set; }

        public Stream Stream { get; set; }

        /// <summary>Closes the stream, which releases the reader and its connection.</summary>
        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
