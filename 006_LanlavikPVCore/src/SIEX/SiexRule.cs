using System.Collections.Generic;
using Lanlavik.PV.Common.Third;
using System.Linq;
using System;

using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLabor;

namespace Lanlavik.PV.Core.SIEX
{
    /// <summary>
    /// Rule class for SIEX module
    /// </summary>
    public sealed class SiexRule : ISiexRule
    {
        /// <summary>
        /// Get identificationId of the first farm finding all farm from Assembly
        /// Duplicate identification ids are ignored
        /// </summary>
        /// <param name="farmers">farmers from which get the list or ids</param>
        /// <returns>first id</returns>
        public string GetFarmersIdentification(IEnumerable<FarmLabor> farmers)
        {
            // Returns an empty string when no farmer has an identification.
            string firstId = string.Empty;
            Dictionary<string, string> ids = new Dictionary<string, string>();

            // Get dictionary of identification Ids for every name possible
            foreach (FarmLabor farmer in farmers)
            {
                string name = farmer.ThirdDescription.Name;
                string identificationId = farmer.Description.Identification;
                // The first farmer seen with a given identification wins, and later duplicates are
                // ignored.
                if (!String.IsNullOrEmpty(identificationId) && !ids.ContainsKey(identificationId))
                {
                    ids.Add(identificationId, name);
                }
            }

            // get the first Id from sorted items
            if (ids.IsNotNullOrEmpty())
            {
                // The pick is by farmer name, not by input order. It returns the identification of
                // the alphabetically first name, compared with the default string comparer.
                firstId = (from item in ids
                           orderby item.Value
                           select item.Key).First();
            }

            return firstId;
        }
    }
}
