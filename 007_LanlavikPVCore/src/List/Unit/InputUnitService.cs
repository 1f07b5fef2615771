/*
 * Exposes unit operations as a service. Each method creates a fresh BusinessResult, returns it
 * through its out parameter, builds the rule and data-access helpers it needs and calls them in
 * order. Adding and updating run the rule checks first and reach UnitDalService only when no
 * violation has been recorded, so a failed check means nothing is written. Loading and deleting go
 * straight to UnitDalService. Duplicating visibility is handed to UnitVisibilityDalService without
 * a connection.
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
    public class InputUnitService : ServiceBase, IInputUnitService
    {
        public void AddUnit(Lanlavik.PV.Common.List.Unit.Unit unit, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(unit, "unit");

            businessResult = new BusinessResult();

            UnitRuleService unitRuleService = new UnitRuleService();

            if (unit != null)
                unitRuleService.CheckUnits(new UnitCollection { unit }, businessResult);

            UnitDalService unitDalService = new UnitDalService();

            // Any violation from CheckUnits stops the insert; the caller gets the violations and
            // nothing is written.
            if (!businessResult.HasViolations())
                unitDalService.AddUnits(new UnitCollection { unit }, new UnitFilter(), businessResult);
        }

        public void DeleteUnits(List<Guid> unitIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            var unitDalService = new UnitDalService();
            unitDalService.DeleteUnits(unitIds, new UnitFilter(), businessResult);
        }

        public UnitCollection LoadUnits(UnitsInfoLevels level, DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            UnitDalService unitDalService = new UnitDalService();

            // Only the info level and the default filter settings are set; the rest of the filter
            // keeps its defaults.
            var unitFilter = new UnitFilter
            {
                UnitInfoLevel = level,
                DefaultFilterSettings = defaultFilterSettings
            };

            UnitCollection result = unitDalService.LoadUnits(unitFilter, businessResult);

            return result;
        }

        public void UpdateUnit(Lanlavik.PV.Common.List.Unit.Unit unit, InputUnitInfoLevels inputUnitInfoLevels,
                               out BusinessResult businessResult)
        {

            businessResult = new BusinessResult();

            UnitRuleService unitRuleService = new UnitRuleService();

            // The usage check runs only when some info level is requested; with None, only the
            // unit rules are checked.
            if (inputUnitInfoLevels != InputUnitInfoLevels.None)
                unitRuleService.CheckUnitsUsed(new List<Guid> { unit.Id }, out businessResult);

            if (!businessResult.HasViolations() && unit != null)
                unitRuleService.CheckUnits(new UnitCollection { unit }, businessResult);

            if (!businessResult.HasViolations())
                new UnitDalService { BR = businessResult }.UpdateUnits(new UnitCollection { unit }, new UnitFilter().FilterInfoLevels);
        }

        public void DuplicateUnitVisibility(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            UnitVisibilityDalService unitVisibilityDalService = new UnitVisibilityDalService();
            // Passing null as the connection leaves DalHelper to supply the connection and choose
            // the transaction option.
            unitVisibilityDalService.DuplicateUnitVisibility(null, businessResult);
        }
    }
}
