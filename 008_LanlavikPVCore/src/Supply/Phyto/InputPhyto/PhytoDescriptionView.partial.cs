/*
 * Maps LastDateForUse to a status icon name and a matching localized tooltip, both null when no
 * date is set.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Resources;

namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    public partial class PhytoDescriptionView
    {
        [DependOn("LastDateForUse")]
        public string UseImageId
        {
            // The comparison is strict, so a last date equal to today still gives the danger icon,
            // not the error one.
            get
            {
                //Produit dont date utilisation < date du jour => Fond rouge, sinon fond orange
                return (null != LastDateForUse)
                    ? (LastDateForUse < DateTime.Today)
                    ? "IconeFioleErreur"
                    : "IconeFioleDanger"
                    : null;
            }
        }

        [DependOn("LastDateForUse")]
        public string UseImageToolTip
        {
            get
            {
                if (null != LastDateForUse)
                {
                    // The date is formatted with the current culture's short date pattern and
                    // passed as the message's only format argument.
                    object[] args = { LastDateForUse.Value.ToShortDateString() };
                    return (LastDateForUse < DateTime.Today)
                        ? ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseForbiddenMessage", args)
                        : ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseWarningMessage", args);
                }
                return null;
            }
        }
    }
}
