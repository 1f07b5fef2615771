/*
 * Deletes spreading units through the generic entity delete manager. The constructor sets the
 * message resource path and the entity key used by the base class.
 */
using System;
using System.Collections.ObjectModel;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Third;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class SpreadingUnitDeleteManager : EntityDeleteManager<SpreadingUnit, SpreadingUnitView, Guid>
    {
        public SpreadingUnitDeleteManager(ReadOnlyCollection<SpreadingUnitView> itemsToDelete)
            : base(itemsToDelete)
        {
            DeleteMessagesPath = "Core.Map.Spreading";
            Entity = "SpreadingUnit";
        }

        /// <summary>
        /// Returns the unit's name as is, with no localized fallback for an empty name as the
        /// exclusion cause manager has.
        /// </summary>
        protected override string GetName(SpreadingUnitView view)
        {
            return view.Name;
        }
    }
}
