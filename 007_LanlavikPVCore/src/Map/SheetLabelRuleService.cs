/*
 * Flags sheet labels that share an Id. Despite the message name, the violation is attached to the
 * Name property. Each duplicated Id is reported once, on its first occurrence. For example, labels
 * with ids X, Y, X produce a single violation on the first X. Count scans the whole collection for
 * every label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map
{
    public class SheetLabelRuleService : Lanlavik.ServiceModel.ServiceBase
    {

        /// <summary>
        /// check errors of unicity for the sheetLabels
        /// </summary>
        /// <param name="sheetLabels">sheetLabels</param>
        /// <param name="businessResult">businessResult</param>
        public void CheckSheetLabelUnicity(SheetLabelCollection sheetLabels, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            #region check SheetLabel unicity
            var sheetLabelListOfAlreadyVerifiedId = new List<Guid>();

            foreach (var sheetLabel in sheetLabels)
            {
                if (sheetLabels.Count(item => item.Id == sheetLabel.Id) > 1 && !sheetLabelListOfAlreadyVerifiedId.Contains(sheetLabel.Id))
                {
                    sheetLabelListOfAlreadyVerifiedId.Add(sheetLabel.Id);
                    businessResult.EntitiesRef[sheetLabel].PropertiesRef["Name"].Violations.Add(
                        BusinessErrorKindsPV.FieldRef.Unicity,
                        BusinessViolationLevel.BlockingAndModal,
                        "Core.Map.Config.SheetLabel.Message.SheetLabelUnicity");
                }
            }

            #endregion
        }
    }
}
