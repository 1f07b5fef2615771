/*
 * Offers static helpers that pick a random entry from a named lookup for a plot property (islet,
 * soil kind, soil analysis, crop, variety, unit, harvest year, growth stage) and return that
 * entry's id. Each one passes a lookup key and the entry type to the inherited
 * GetRandomLookupItem, together with the caller's property descriptor, its source object and the
 * object provider. When no entry comes back, the nullable helpers return null, while the unit and
 * harvest-year helpers return Guid.Empty.
 */
using System;


using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

using Lanlavik.Windows.Data;
using Lanlavik.ComponentModel;

using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.UnitTest.Parcels.Plot.Field
{
    public class PlotTestHelper : UILoadTestHelper
    {

        #region Object For Input : PlotView

        /// <summary>
        /// The key strings differ in form between helpers ("LookupIslet" here, "SoilKindLookupKind"
        /// below), and each is passed unchanged with its entry type.
        /// </summary>
        public static Guid? GetRandomIsletId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupIslet>("LookupIslet", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        public static Guid? GetRandomSoilKindId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupSoilKind>("SoilKindLookupKind", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        public static Guid? GetRandomSoilAnalysisId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            // The soil analysis entry type is written with its full namespace because that
            // namespace has no using directive in this file.
            var lookupItem = GetRandomLookupItem<Lanlavik.PV.Common.Analysis.SoilAnalysis.LookupSoilAnalysis>("LookupSoilAnalysis", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        public static Guid? GetRandomCropId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupCrop>("CropLookupKind", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        public static Guid? GetRandomVarietyId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupVariety>("VarietyLookupKind", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        /// <summary>
        /// Returns a non-nullable Guid, so a missing unit comes back as Guid.Empty rather than null
        /// and callers must test for that value.
        /// </summary>
        public static Guid GetRandomUnitId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupUnit>("LookupUnit", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return Guid.Empty;

            return lookupItem.Id;
        }

        /// <summary>
        /// Like the unit helper, this returns Guid.Empty when no harvest year entry is found.
        /// </summary>
        public static Guid GetRandomHarvestYearId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupHarvestYear>("LookupHarvestYear", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return Guid.Empty;

            return lookupItem.Id;
        }

        public static Guid? GetRandomGrowthStageId(Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            var lookupItem = GetRandomLookupItem<LookupGrowthStage>("GrowthStageLookupKind", selectionProperty, selectionPropertySource, provider);
            if (lookupItem == null)
                return null;

            return lookupItem.Id;
        }

        #endregion
    }
}
