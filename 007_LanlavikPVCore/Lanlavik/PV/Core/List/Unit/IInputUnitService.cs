/*
 * Declares adding, deleting by id, loading and updating of units, plus duplication of unit
 * visibility, all reporting through an out BusinessResult. The entity is written as
 * Lanlavik.PV.Common.List.Unit.Unit because a bare Unit here would name the enclosing namespace.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Contrat du service InputUnitService
    /// </summary>
    public interface IInputUnitService
    {
        void AddUnit(Lanlavik.PV.Common.List.Unit.Unit unit, out BusinessResult businessResult);

        void DeleteUnits(List<Guid> unitIds, out BusinessResult businessResult);

        UnitCollection LoadUnits(UnitsInfoLevels level, DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult);

        /// <summary>
        /// Update takes an InputUnitInfoLevels, a different type from the UnitsInfoLevels used by
        /// LoadUnits.
        /// </summary>
        void UpdateUnit(Lanlavik.PV.Common.List.Unit.Unit unit, InputUnitInfoLevels inputUnitInfoLevels, out BusinessResult businessResult);

        void DuplicateUnitVisibility(out BusinessResult businessResult);
    }
}
