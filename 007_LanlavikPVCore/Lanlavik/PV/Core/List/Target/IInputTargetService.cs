/*
 * Declares adding, deleting by id, loading and updating of targets, each reporting through an out
 * BusinessResult. Target is written as Common.List.Target.Target because the enclosing namespace
 * is also named Target.
 */
namespace Lanlavik.PV.Core.List.Target
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputTargetService.</summary>
    public interface IInputTargetService
    {
        void AddTarget(Common.List.Target.Target target, out BusinessResult businessResult);

        void DeleteTargets(List<Guid> targetIds, out BusinessResult businessResult);

        /// <summary>
        /// Loading takes no filter other than the boolean flag.
        /// </summary>
        TargetCollection LoadTargets(bool displayOnlyVisibleInList, out BusinessResult businessResult);

        void UpdateTarget(Common.List.Target.Target target, out BusinessResult businessResult);
    }
}
