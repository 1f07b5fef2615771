/*
 * Declares the loading and updating of rights and role rights, each reporting its status through
 * an out BusinessResult rather than a return value.
 */
namespace Lanlavik.PV.Core.Right
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.ServiceModel;
    using Right = Lanlavik.PV.Common.Right.Right;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Contract of the service InputRightService.</summary>
    public interface IInputRightService
    {
        List<Right> LoadHierarchicalRights(RightFilter rightFilter, out BusinessResult businessResult);

        List<Right> LoadFlatRights(RightFilter rightFilter, out BusinessResult businessResult);

        /// <summary>
        /// This loader and the next two take a caller-supplied connection, so they can run on a
        /// connection the caller already holds.
        /// </summary>
        List<RoleRight> LoadRoleRights(int rightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult);

        List<RoleRight> LoadChildRoleRights(int parentRightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult);

        List<RoleRight> LoadParentRoleRights(int childRightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult);

        /// <summary>
        /// Returns Right objects, not RoleRight, for the variables of one right id.
        /// </summary>
        List<Right> LoadRightVariables(int rightId, RightFilter rightFilter, out BusinessResult businessResult);

        void UpdateRoleRight(List<RoleRight> roleRights, RightKinds rightKinds, RightFilter rightFilter, out BusinessResult businessResult);

        /// <summary>
        /// This update and the next take no input besides the out result, so what they write is
        /// derived outside the call.
        /// </summary>
        void UpdateDomainRights(out BusinessResult businessResult);

        void UpdateAuthorizedCommercialModules(out BusinessResult businessResult);
    }
}
