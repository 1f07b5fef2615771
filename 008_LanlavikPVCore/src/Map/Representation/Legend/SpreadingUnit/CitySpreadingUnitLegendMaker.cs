/*
 * Assigns each spreading unit a legend aspect and label from its city: the unit's string CityId is
 * parsed to a Guid and looked up in Cities, giving the city's aspect id and name, or the default
 * aspect and a localized no-city text when absent.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit
{
    internal class CitySpreadingUnitLegendMaker : SpreadingUnitLegendMaker
    {
        #region Properties
        /// <summary>
        ///     Gets or sets the cities.
        /// </summary>
        /// <value>The cities.</value>
        public Dictionary<Guid, CityPV> Cities { get; set; }
        #endregion

        protected override Guid GetAspectId(SpreadingUnitView inputItem)
        {
            CityPV c = null;

            if (!string.IsNullOrEmpty(inputItem.CityId))
            {
                // A non-empty CityId that is not a valid Guid makes this constructor throw
                // FormatException.
                Cities.TryGetValue(new Guid(inputItem.CityId), out c);
            }

            if (c != null && c.Aspect != null)
                return c.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(SpreadingUnitView inputItem)
        {
            CityPV c = null;

            if (!string.IsNullOrEmpty(inputItem.CityId))
            {
                Cities.TryGetValue(new Guid(inputItem.CityId), out c);
            }

            if (c == null)
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.WithoutCity");

            return c.Name;
        }
    }
}
