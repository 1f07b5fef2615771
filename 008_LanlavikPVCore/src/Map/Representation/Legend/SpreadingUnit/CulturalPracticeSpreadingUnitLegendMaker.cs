/*
 * Assigns each spreading unit a legend aspect and label from its cultural practice, looked up in
 * CulturalPractices by the optional integer CulturalPracticeId. The practice's aspect id and name
 * are used; with no id or an unknown id, the default aspect and a localized no-cultural-practice
 * text are used.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit
{
    internal class CulturalPracticeSpreadingUnitLegendMaker : SpreadingUnitLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the cultural practices.
        /// </summary>
        /// <value>The cultural practices.</value>
        public Dictionary<int, LookupCulturalPractice> CulturalPractices { get; set; }

        #endregion

        protected override Guid GetAspectId(SpreadingUnitView inputItem)
        {
            LookupCulturalPractice sp = null;

            if (inputItem.CulturalPracticeId.HasValue)
            {
                CulturalPractices.TryGetValue(inputItem.CulturalPracticeId.Value, out sp);
            }

            // A practice whose Aspect is null is drawn with the default aspect while GetLabel
            // still shows its name.
            if (sp != null && sp.Aspect != null)
                return sp.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(SpreadingUnitView inputItem)
        {
            LookupCulturalPractice sp = null;

            if (inputItem.CulturalPracticeId.HasValue)
            {
                CulturalPractices.TryGetValue(inputItem.CulturalPracticeId.Value, out sp);
            }

            if (sp == null)
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.WithoutCulturalPractice");

            return sp.Name;
        }
    }
}
