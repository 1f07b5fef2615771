using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using System;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    /// <summary>
    /// Provider of <see cref="Lanlavik.PV.Common.Fertilizing.Fodder.Fodder"/> and <see cref="Lanlavik.PV.Common.Fertilizing.Fodder.LookupFodderCode"/> rules
    /// </summary>
    public static class FodderRules
    {
        /// <summary>
        /// Initialize the default values while persisting a <see cref="Lanlavik.PV.Common.Fertilizing.Fodder.Fodder"/>
        /// </summary>
        /// <param name="newFodder">New fodder.</param>
        public static void InitializeDefaultValues(Lanlavik.PV.Common.Fertilizing.Fodder.Fodder newFodder)
        {
            // A null fodder throws here, before any field is reset.
            ParameterHelper.CheckNullParameter(newFodder, "newFodder");

            newFodder.Id = Guid.NewGuid();
            // DryMatter and Quantity start at zero, while Surface, N, P and StandardYield start as
            // null to mark them as not entered yet. Any value the caller had set on these fields
            // is overwritten.
            newFodder.DryMatter = 0;
            newFodder.Quantity = 0;
            newFodder.Surface = null;
            newFodder.N = null;
            newFodder.P = null;
            newFodder.StandardYield = null;
        }

        /// <summary>
        /// Check if the fodder is valid
        /// </summary>
        /// <param name="fodder">fodder to check</param>
        /// <returns>Results</returns>
        public static BusinessResult CheckFodder(Lanlavik.PV.Common.Fertilizing.Fodder.Fodder fodder)
        {
            var br = new BusinessResult();
            // FodderCode.Default stands for no code selected and is reported as a missing field.
            if (fodder.FodderCodeId == FodderCode.Default)
            {
                br.AddError(() => fodder.FodderCodeId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Fodder.Message.FodderCodeRequired");
            }
            // DryMatter is a percentage, so anything above 100 is inconsistent. Exactly 100
            // passes, and negative values are not checked here.
            if (fodder.DryMatter > 100)
            {
                br.AddError(() => fodder.DryMatter, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Fertilizing.Fodder.Message.DryMatterMaxInputError");
            }
            return br;
        }
    }
}
