/*
 * Declares unit checks on a whole collection, on the name and symbol uniqueness of one unit, and
 * on the use of ids about to be deleted. The first three receive a BusinessResult from the caller,
 * while CheckUnitsUsed produces its own through an out parameter.
 */
namespace Lanlavik.PV.Core.List.Unit
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service UnitRuleService.</summary>
    public interface IUnitRuleService
    {
        void CheckUnits(UnitCollection units, BusinessResult businessResult);

        void CheckUnitNameUnicity(Unit unit, BusinessResult businessResult);

        void CheckUnitSymbolUnicity(Unit unit, BusinessResult businessResult);

        void CheckUnitsUsed(List<Guid> deletedIds, out BusinessResult businessResult);
    }
}
