/*
 * Declares the external third operations on top of the generic ILoader and IMerger, both typed on
 * ExternalThird and ExternalThirdFilter, so one implementation also answers those generic
 * contracts. Every operation takes an ExternalThirdFilter beside the entity or the ids, and
 * reports through an out BusinessResult. Adding carries a checkUnicity flag. Loading and updating
 * take ExternalThirdInfoLevels.
 */
namespace Lanlavik.PV.Core.Third.ExternalThird
{
    using ExternalThird = Lanlavik.PV.Common.Third.ExternalThird.ExternalThird;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Contract of the service InputExternalThirdService.</summary>
    public interface IInputExternalThirdService : ILoader<ExternalThird, ExternalThirdFilter>, IMerger<ExternalThird, ExternalThirdFilter>
    {
        void AddExternalThird(ExternalThird externalThird, ExternalThirdFilter externalThirdFilter, bool checkUnicity, out BusinessResult businessResult);

        ExternalThirdCollection LoadExternalThirds(ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, out BusinessResult businessResult);

        void UpdateExternalThird(ExternalThird externalThird, ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, out BusinessResult businessResult);

        void DeleteExternalThirds(List<Guid> externalThirdIds, ExternalThirdFilter externalThirdFilter, out BusinessResult businessResult);
    }
}
