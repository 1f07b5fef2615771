/*
 * Checks Wanaka orders before they are saved and decides whether an order may switch offers. Each
 * public method builds its own BusinessResult, adds errors tied to order properties and returns
 * it, so callers read failures from the result rather than from exceptions. Validating checks the
 * required ids, then the device fields, then hands the plots to ValidatingOrderPlot on the same
 * result.
 */
using System;
using System.Linq;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Wanaka
{
    public static class WanakaOrderRule
    {
        #region Validating

        /// <summary>
        ///   Validation d'une commande.
        /// </summary>
        /// <returns>Errors possibles : cf. code</returns>
        public static BusinessResult Validating(WanakaOrder order, WanakaOffer offer)
        {
            BusinessResult br = new BusinessResult();

            if (GuidHelper.IsNullOrEmpty(order.OfferId))
            {
                br.AddError<Guid>(() => order.OfferId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.OfferIdRequired");
            }

            if (GuidHelper.IsNullOrEmpty(order.FarmId))
            {
                br.AddError<Guid>(() => order.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.FarmIdRequired");
            }

            // The brand, device and file format are required only when the order uses a device,
            // and each missing one adds its own error, so up to three errors can come from this
            // block.
            if (order.UsingDevice)
            {
                // Si il y a PNT
                if (!order.DeviceBrandId.HasValue)
                {
                    br.AddError<int?>(() => order.DeviceBrandId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.DeviceBrandIdRequired");
                }
                if (!order.DeviceId.HasValue)
                {
                    br.AddError<int?>(() => order.DeviceId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.DeviceIdRequired");
                }
                if (!order.FormatFileId.HasValue)
                {
                    br.AddError<int?>(() => order.FormatFileId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.FormatFileIdRequired");
                }
            }

            // Runs even when earlier checks failed, so one call reports every missing field at
            // once.
            ValidatingOrderPlot(order, br);

            return br;
        }

        private static void ValidatingOrderPlot(WanakaOrder order, BusinessResult br)
        {
            // An order with no plot list adds no plot errors.
            if (order.OrderPlots != null)
            {
                foreach (WanakaOrderPlot orderPlot in order.OrderPlots)
                {
                    // Each plot without a PlotId adds a separate error; two such plots give two
                    // errors.
                    if (GuidHelper.IsNullOrEmpty(orderPlot.PlotId))
                    {
                        br.AddError<Guid>(() => orderPlot.PlotId, BusinessErrorKindsPV.FieldRef.Required, "Core.Wanaka.InputWanakaOrderForm.PlotIdRequired");
                    }
                }
            }
        }

        #endregion

        #region CanChangeOffer

        /// <summary>
        /// Vérifie si on autorise le changement d'offre d'une commande.
        /// </summary>
        /// <param name="order">La commande à changer.</param>
        /// <param name="oldOffer">L'ancienne offre.</param>
        /// <param name="newOffer">La nouvelle offre.</param>
        /// <returns>Le résultat de vérification.</returns>
        public static BusinessResult CanChangeOffer(WanakaOrder order, WanakaOffer oldOffer, WanakaOffer newOffer)
        {
            BusinessResult br = new BusinessResult();

            // The change is refused only when at least one plot has a PlotId and the species id
            // lists differ; SequenceEqual compares in order, so [A, B] against [B, A] also
            // refuses.
            if (order.OrderPlots.Exists(x => !GuidHelper.IsNullOrEmpty(x.PlotId)) && !oldOffer.BotanicalSpeciesIds.SequenceEqual(newOffer.BotanicalSpeciesIds))
            {
                br.AddError<Guid>(() => order.OfferId, BusinessErrorKinds.Lookup.LookupBase, "Core.Wanaka.InputWanakaOrderForm.CantChangeOffer");
            }

            return br;
        }

        #endregion

    }
}
