/*
 * Sends plot data by plot id and returns one ProphylResult list. inputComplete defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Prophyl;

namespace Lanlavik.PV.Core.Prophyl
{
    /// <summary>
    /// Contrat du service ProphylManagerService
    /// </summary>
    public interface IProphylManagerService
    {
        BusinessResult<List<ProphylResult>> SendData(List<Guid> plotIds, bool inputComplete = false);

        /// <summary>
        /// Declared directly on the interface rather than inherited from IDisposable, so a using
        /// statement on this interface type will not call it.
        /// </summary>
        void Dispose();
    }
}
