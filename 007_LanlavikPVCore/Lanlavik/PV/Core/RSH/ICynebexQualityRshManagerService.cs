using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>
    /// Contrat du service CynebexQualityRshManagerService
    /// </summary>
    public interface ICynebexQualityRshManagerService
    {
        void Dispose();
    }
}
