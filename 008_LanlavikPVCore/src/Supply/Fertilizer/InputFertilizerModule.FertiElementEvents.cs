/*
 * Reacts to edits of an input fertilizer's supply, fertilizer and component properties inside the
 * module. A change of referential supply looks the referential up through LookupSupplyDataProvider
 * and copies its component data, asking the user first when existing data could be overwritten.
 * With write right on function "303" it also fills the Cuaderno identifiers and code, and it
 * commits a pending edit on the view. A change of the national fertilizer id is either confirmed
 * and recorded in FertilizerIdsWithFertiChange or cancelled before it is applied. Every element
 * handler passes its new value, null included, to SetReportComponentFertiElementValue under an
 * AllFertiElements key.
 */
using System;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Input fertilizer module
    /// </summary>
    public partial class InputFertilizerModule : PVModule<Common.Supply.Fertilizer.Fertilizer, FertilizerView>
    {
        /// <summary>
        /// Runs after the referential supply id of a SupplyDescription has changed. Clearing the
        /// UnitId violations first lets that property be checked again against the new referential.
        /// </summary>
        private void ReferentialSupplyIdProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, Guid?> e)
        {
            // Fix P1 16/07/2021, 119118: Si le fournisseur référent est modifié alors que l'unité est déjà remplie
            // dans les caractéristiques de l'engrais, alors la propriété UnitId n'a pas pris le changement en compte
            // lors de l'exécution du mapper, on vient donc forcer ici la vérification de la propriété UnitId
            SupplyDescriptionView.UnitIdProperty.ClearViolations(e.EntityView);

            // Both a null id and an empty Guid count as "no referential". Either one only clears
            // the Siex code of the fertilizer material on the parent fertilizer view and stops
            // there, so no component data is copied.
            if (e.CurrentValue == null || GuidHelper.IsNullOrEmpty(e.CurrentValue))
            {
                (e.EntityView.ParentView as FertilizerView).CuadernoInfo.FertilizerMaterialSiexCode = null;
                return;
            }

            // The id is read from the view's ReferentialSupplyId rather than from e.CurrentValue.
            // By the time this handler runs the two should agree.
            var newFertilizer = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description)
                .GetEntity(e.EntityView.ReferentialSupplyId.Value);
            var view = e.EntityView.ParentView as FertilizerView;

            // An unknown referential id, or a parent view that is not a FertilizerView, ends the
            // handler quietly and leaves the user's data untouched.
            if (newFertilizer == null || view == null)
            {
                return;
            }

            // The old value is passed so the copy step can tell a first assignment from a
            // replacement of an earlier referential.
            ManageCopyReferentialDataToUserData(view, newFertilizer, e.OldValue);

            // Evol #9017: Alimentation de l'id d'un engrais national avec l'id de l'engrais référent.
            // si le ModeCuaderno est mono-sélection et que le fournisseur référent proposé a un index National n'est pas null
            // alors on récupère l'Id de l'engrais et on l'assigne à la propriété "EngraisCuadernoId".
            if (FunctionManager.Instance.GetFunction("303")
                                          .RightType == RightType.Write)
            {
                // #137320: En V3.5, lors du changement du fournisseur référent appariemment cela ne remplie pas FertilizerMaterialId comme avant.
                if (newFertilizer.CuadernoFertilizerMaterialId.HasValue)
                {
                    // The Cuaderno material id and the supply code are copied only when the
                    // referential has a value for them, so a blank on the referential never erases
                    // a value the user entered. The Siex code below is always copied, even when it
                    // is null.
                    view.CuadernoInfo.FertilizerMaterialId = newFertilizer.CuadernoFertilizerMaterialId;
                }

                if (newFertilizer.Code != null)
                {
                    view.SupplyDescription.Code = newFertilizer.Code;
                }

                view.CuadernoInfo.FertilizerMaterialSiexCode = newFertilizer.FertilizerMaterialSiexCode;
            }

            // update editing view to manage conversion
            if (view.IsEditing)
            {
                // The flag is raised only while EndEdit and Refresh run, so other handlers of this
                // module can tell that the commit comes from a referential change. It is lowered
                // again right after the refresh.
                this.IsReferentialSupplyIdChanging = true;
                view.EndEdit();
                view.Refresh();
                this.IsReferentialSupplyIdChanging = false;
            }

            // #118817: Intrants: recupération pour Cuaderno 58 - CIM - Fournisseur Référent
            // reload of QuantityHomogeneousSiexCode data.
            if (FunctionManager.Instance.GetFunction("303")
                               .RightType == RightType.Write)
            {
                // A fixed string is assigned to SiexCode and then the original value is put back.
                // SiexCode ends as it was, but its change notifications fire, which reloads the
                // QuantityHomogeneousSiexCode data described above.
                view.CuadernoInfo.BeginEdit();
                var originalSiexCode = view.CuadernoInfo.SiexCode;
                view.CuadernoInfo.SiexCode = "TutuLAsticot";
                view.CuadernoInfo.SiexCode = originalSiexCode;
            }
        }

        /// <summary>
        /// Chooses how the referential's component data is copied onto the user's fertilizer. The
        /// third argument to CopyReferentialDataToUserData is false when nothing needs protecting
        /// or the user accepts replacement, and true when the user declines.
        /// </summary>
        private void ManageCopyReferentialDataToUserData(FertilizerView fertilizerView,
            LookupSupply referentialFertilizer,
            Guid? oldValue)
        {
            // #129750. - Lors du changement de fournisseur, s'il y avait déjà des composants déclarés, ils ne doivent pas être remplacés
            if (GuidHelper.IsNullOrEmpty(oldValue) &&
                !FertilizerRule.HasFertilizerComponentValues(fertilizerView.Entity))
            {
                // Cas création : on copie simplement les caractéristiques des composants de l'engrais référent
                this.CopyReferentialDataToUserData(fertilizerView, referentialFertilizer, false);
            }
            else
            {
                // Cas update : il faut demander à l'utilisateur s'il souhaite modifier les composants de l'engrais
                if (DialogBoxService.Confirm(
                        ApplicationResources.Instance.GetString(
                            "Core.Supply.Fertilizer.Message.ConfirmFertilizerComponentDataSetReplacement")) ==
                    System.Windows.MessageBoxResult.OK)
                {
                    // A confirmation answered with OK takes the same path as a first assignment.
                    CopyReferentialDataToUserData(fertilizerView, referentialFertilizer, false);
                }
                else
                {
                    // Any answer other than OK, including closing the dialog, takes this branch.
                    CopyReferentialDataToUserData(fertilizerView, referentialFertilizer, true);
                }
            }
        }

        /// <summary>
        /// Runs before the national fertilizer id changes, and can cancel the change by setting
        /// e.CancelValue. New items, whether added or being added, and setups where
        /// FertilizingManager.CanManageUpdateFertiData() is false skip the check entirely and
        /// always accept the change.
        /// </summary>
        private void FertiFertilizerIdProperty_Changing(object sender,
            UpdatablePropertyChangingEventArgs<FertilizerDescription, FertilizerDescriptionView, Guid?> e)
        {
            // The result is created empty and never filled here. The finally block still hands it
            // to CheckBusinessResult.
            var result = new BusinessResult();
            try
            {
                if (!CurrentItems.CurrentItem.IsAdded && !CurrentItems.CurrentItem.IsAdding &&
                    FertilizingManager.CanManageUpdateFertiData())
                {
                    // When _fertiFertilizerIdChangedAutomatically is set, the change is accepted
                    // without showing the Yes/No warning. For a manual change, any answer other
                    // than Yes cancels the new value.
                    if (_fertiFertilizerIdChangedAutomatically ||
                        DialogBoxService.Warning(
                            ApplicationResources.Instance.GetString(
                                "Core.Supply.Fertilizer.Message.ConfirmNationalFertilizerChanging",
                                ApplicationResources.Instance.GetString(
                                    "Core.Supply.Fertilizer.InputFertilizerForm.FertilizerListTitle")),
                            System.Windows.MessageBoxButton.YesNo) ==
                        System.Windows.MessageBoxResult.Yes)
                    {
                        // An item whose id is null or empty is accepted without being recorded.
                        // That leaves FertilizerIdsWithFertiChange holding only real ids.
                        if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Id))
                        {
                            this.FertilizerIdsWithFertiChange.Add(CurrentItems.CurrentItem.Id);
                        }
                    }
                    else
                    {
                        e.CancelValue = true;
                    }
                }
            }
            finally
            {
                // The automatic flag is reset in finally, so it covers exactly one Changing event,
                // even when the dialog or the check throws. Code that sets it must do so right
                // before each automatic assignment.
                _fertiFertilizerIdChangedAutomatically = false;
                this.CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// The nitrogen fertilizer kind and the fertilizer type only trigger a recomputation
        /// through ManageUpdateFertiData. Neither is forwarded for reporting.
        /// </summary>
        private void NitrogenFertilizerKindIdProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerDescription, FertilizerDescriptionView, int?> e)
        {
            ManageUpdateFertiData();
        }

        private void FertilizerTypeIdProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerDescription, FertilizerDescriptionView, short?> e)
        {
            ManageUpdateFertiData();
        }

        /// <summary>
        /// ManageUpdateFertiData runs first. Then the C/N and BM ratios may be pulled from the
        /// referential, and the N value is reported on every call.
        /// </summary>
        private void NProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            this.ManageUpdateFertiData();

            // While a component report is in progress, the ratio dialog is skipped. This keeps a
            // change coming from that report from prompting the user again.
            if (this._reportComponentInProgress == false)
            {
                // Si on est dans un produit azoté et que l'on a une correspondance dans la BFC, il faut demander à l'utilisateur s'il souhaite 
                // récupérer les valeurs de C/N et BM dans ce cas.
                // Condition : Code de catégorie = Azoté ou Boue ou Compost

                if (this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != null)
                {
                    // SupplyKindId is turned into an invariant-culture string and parsed back into
                    // the SupplyKinds flags. For example, a stored id of 12 becomes "12" whatever
                    // the user's locale is.
                    var supplyKind =
                        EnumHelper.GetValueOfEnum<SupplyKinds>(
                            this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.Value
                                .ToString(CultureInfo.InvariantCulture));

                    // Each test masks a single flag. An id that combines several kinds passes as
                    // soon as it contains Azote, Boue or Compost.
                    if ((supplyKind & SupplyKinds.Azote) == SupplyKinds.Azote ||
                        (supplyKind & SupplyKinds.Boue) == SupplyKinds.Boue ||
                        (supplyKind & SupplyKinds.Compost) == SupplyKinds.Compost)
                    {
                        // Fertilizer binding with a referential
                        if (this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId != null)
                        {
                            // The referential is looked up again here, not taken from the
                            // referential change handler. This keeps the N handler independent of
                            // which event ran earlier.
                            var referentialFertilizer =
                                InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description)
                                    .GetEntity(this.CurrentItems.CurrentItem
                                        .SupplyDescription.ReferentialSupplyId.Value);


                            // A referential whose N is 0 offers no ratio to compute from, so the
                            // user is not asked.
                            if (referentialFertilizer != null &&
                                referentialFertilizer.FertilizerComponentDataSet.Description.N != 0)
                            {
                                // Clearing N (a null CurrentValue) never opens the dialog. Only an
                                // N that has a value and is confirmed with OK recomputes the
                                // ratios from the referential's component description.
                                if (e.CurrentValue.HasValue &&
                                    DialogBoxService.Confirm(
                                        ApplicationResources.Instance.GetString(
                                            "Core.Supply.Fertilizer.InputFertilizerForm.ComponentDataRatioConfirmation")) ==
                                    System.Windows.MessageBoxResult.OK)
                                {
                                    e.EntityView.ComputeComponentDataRatio(referentialFertilizer
                                        .FertilizerComponentDataSet.Description);
                                }
                            }
                        }
                    }
                }
            }

            // A cleared N is passed on as null.
            this.SetReportComponentFertiElementValue(AllFertiElements.N, e.CurrentValue);
        }

        /// <summary>
        /// Like the other component handlers below, this one recomputes first and reports second,
        /// so the report receives the value after ManageUpdateFertiData has run.
        /// </summary>
        private void NH4Property_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            this.ManageUpdateFertiData();
            // Like every handler below, this one passes the new content on for reporting, null
            // included.
            this.SetReportComponentFertiElementValue(AllFertiElements.NH4, e.CurrentValue);
        }

        private void P2O5Property_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            // P2O5 follows the same two steps as NH4, under its own AllFertiElements key.
            this.ManageUpdateFertiData();
            this.SetReportComponentFertiElementValue(AllFertiElements.P2O5, e.CurrentValue);
        }

        private void K2OProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            this.ManageUpdateFertiData();
            this.SetReportComponentFertiElementValue(AllFertiElements.K2O, e.CurrentValue);
        }

        private void MgOProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            // MgO and SO3 differ from the handlers above only in the key passed to the report.
            this.ManageUpdateFertiData();
            this.SetReportComponentFertiElementValue(AllFertiElements.MgO, e.CurrentValue);
        }

        private void SO3Property_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            this.ManageUpdateFertiData();
            this.SetReportComponentFertiElementValue(AllFertiElements.SO3, e.CurrentValue);
        }

        private void DryMatterProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription,
                FertilizerComponentDataSetDescriptionView, decimal?> e)
        {
            // The dry matter value goes under the MO key, unlike the other handlers, where the key
            // matches the property name.
            this.ManageUpdateFertiData();
            // DryMatter is reported under MO, the report's name of the dry matter element.
            this.SetReportComponentFertiElementValue(AllFertiElements.MO, e.CurrentValue);
        }

        /// <summary>
        /// The handlers on CuadernoContentSetDescription only report their value. Unlike the
        /// component data set handlers, they never call ManageUpdateFertiData.
        /// </summary>
        private void SolubleP2O5Property_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.PSoluble, e.CurrentValue);
        }

        private void COTProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.COT, e.CurrentValue);
        }

        /// <summary>
        /// Urea N, nitric N and organic N each go under their own key. A change to any of them
        /// leaves N itself untouched.
        /// </summary>
        private void UreaNProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.NUree, e.CurrentValue);
        }

        private void NitricNProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.NNitrique, e.CurrentValue);
        }

        private void OrganicNProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.NOrganique, e.CurrentValue);
        }

        /// <summary>
        /// Cr, Hg, Ni, Pb and Cd use keys named after their chemical symbols, and a null value is
        /// passed on unchanged.
        /// </summary>
        private void CrProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.Cr, e.CurrentValue);
        }

        private void HgProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.Hg, e.CurrentValue);
        }

        private void NiProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.Ni, e.CurrentValue);
        }

        private void PbProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.Pb, e.CurrentValue);
        }

        /// <summary>
        /// Cd is the last element forwarded. Any new Cuaderno content property needs its own
        /// handler of this shape, and its own AllFertiElements key, to be reported.
        /// </summary>
        private void CdProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<CuadernoContentSetDescription, CuadernoContentSetDescriptionView, decimal?>
                e)
        {
            this.SetReportComponentFertiElementValue(AllFertiElements.Cd, e.CurrentValue);
        }
    }
}
