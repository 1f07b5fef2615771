/*
 * Builds the harvest movement input control with its module as data context. If the user holds any
 * right on function "268", it adds grid columns for the characteristics defined for the botanical
 * species of the current item's harvest.
 */
namespace Lanlavik.PV.Core.Action.HarvestMovement
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Core.Characteristic;
    using Lanlavik.PV.Core.Harvest;
    using Lanlavik.Rights;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Rights;
    using Lanlavik.Windows.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;

    public partial class InputHarvestMovementControl : UIControl
    {
        public InputHarvestMovementControl(InputHarvestMovementModule module)
        {
            this.InitializeComponent();
            // Set before the columns are generated, so the grid is bound to the module when the
            // columns are added.
            this.DataContext = module;
            this.GenerateCharacteristicColumn(module);
        }

        private void GenerateCharacteristicColumn(InputHarvestMovementModule module)
        {
            // A right of None on this function means no characteristic columns are generated.
            if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("268").RightType == RightType.None)
            {
                return;
            }

            var lookupHarvestFilter = new LookupHarvestFilter();
            // Only the current item's harvest is requested, loaded with its characteristics. The
            // species is read from the first returned entity, so the lookup must return at least
            // one.
            lookupHarvestFilter.IdsToLoad = new HashSet<Guid> { module.CurrentItems.CurrentItem.HarvestId };
            lookupHarvestFilter.LoadingLevel = LoadingLevel.WithCharacteristics;
            var harvestBusinessResult = module.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(lookupHarvestFilter);

            var characteristics = module.InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description).Load(harvestBusinessResult.Value.First().BotanicalSpeciesId, Concept.HarvestMovement);
            // Characteristics loaded for that species and the HarvestMovement concept become
            // columns on xInputHarvestMovement, with an empty id list passed.
            CharacteristicColumnHelper.GenerateCharacteristicColumns(Concept.HarvestMovement, this.xInputHarvestMovement, characteristics.Value, new List<Guid>());
        }
    }
}
