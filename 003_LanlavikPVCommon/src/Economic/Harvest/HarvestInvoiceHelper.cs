/*
 * Maps a harvest invoice kind to the item kind it is billed as, through a switch in an extension
 * method; Salesman, for instance, becomes WoodyHarvest.
 */
using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    public static class HarvestInvoiceHelper
    {
        public static ItemKind ToItemKind(this HarvestInvoiceKind kind)
        {
            switch (kind)
            {
                case HarvestInvoiceKind.Salesman:
                    return ItemKind.WoodyHarvest;
                case HarvestInvoiceKind.Harvester:
                    return ItemKind.Harvest;
                case HarvestInvoiceKind.Commercial:
                    return ItemKind.Commercial;
                case HarvestInvoiceKind.CommercialVariety:
                    return ItemKind.CommercialVariety;
                // None and any value not listed above throw NotImplementedException, so each new
                // invoice kind needs its own case here.
                case HarvestInvoiceKind.None:
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
