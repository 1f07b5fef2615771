/*
 * Wraps a generic DataAccessSession behind the IDataAccessSession interface. CreateInstance must
 * run first, because Complete and GetConnection dereference the field it sets and would throw a
 * NullReferenceException otherwise.
 */
using Lanlavik.PV.Common.DalTools;
using System;
using Lanlavik.Progiciel.Data.SqlClient;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Le DAS ne peut pas être ajouté dans emap car la classe est générique
    /// </summary>
    public class DataAccessSessionHelper<TDataAccessExceptionHandler> : IDataAccessSession
        where TDataAccessExceptionHandler : DataAccessExceptionHandler, new()
    {
        /// <summary>
        /// Stays null until CreateInstance is called.
        /// </summary>
        private DataAccessSession<TDataAccessExceptionHandler> _daS;

        public void Complete()
        {
            _daS.Complete();
        }

        public void CreateInstance(Data.ConnectBase connectBase, Data.BusinessResult businessResult)
        {
            _daS = new DataAccessSession<TDataAccessExceptionHandler>(connectBase, businessResult);
        }

        public Data.ConnectBase GetConnection()
        {
            return _daS.Connection;
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose a second time once disposal has already
            // happened.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The null check lets disposal succeed even when no session was ever created.
            _daS?.Dispose();
        }

        ~DataAccessSessionHelper()
        {
            Dispose(false);
        }
    }
}
