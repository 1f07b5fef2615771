/*
 * Assigns each spreading unit a legend aspect and label from its land lender, looked up in Thirds
 * by the optional LandLenderId. The lender's aspect id and name are used; no lender id or an
 * unknown one gives the default aspect and a localized no-land-lender text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit
{
    internal class ThirdSpreadingUnitLegendMaker : SpreadingUnitLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the land lenders.
        /// </summary>
        /// <value>The land lenders.</value>
        public Dictionary<Guid, LookupThird> Thirds { get; set; }
        #endregion

        protected override Guid GetAspectId(SpreadingUnitView inputItem)
        {
            LookupThird t = null;

            if (inputItem.LandLenderId.HasValue)
            {
                Thirds.TryGetValue(inputItem.LandLenderId.Value, out t);
            }

            // A known lender with a null Aspect still gets the default aspect but keeps its name
            // as label.
            if (t != null && t.Aspect != null)
                return t.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(SpreadingUnitView inputItem)
        {
            LookupThird t = null;

            if (inputItem.LandLenderId.HasValue)
            {
                Thirds.TryGetValue(inputItem.LandLenderId.Value, out t);
            }

            if (t == null)
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.WithoutLandLender");

            return t.Name;
        }
    }
}
