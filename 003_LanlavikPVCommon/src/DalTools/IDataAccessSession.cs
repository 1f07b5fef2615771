using System;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// A data access session seen without its exception handler type: created on a connection and a business result,
    /// giving its connection, completed at the end of the work.
    /// </summary>
    public interface IDataAccessSession : IDisposable
    {
        void CreateInstance(Lanlavik.Data.ConnectBase connectBase, Lanlavik.Data.BusinessResult businessResult);

        Lanlavik.Data.ConnectBase GetConnection();

        void Complete();
    }
}
