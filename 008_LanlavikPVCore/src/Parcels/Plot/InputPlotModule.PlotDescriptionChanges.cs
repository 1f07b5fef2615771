#region Namespace Declarations

using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Rights;

using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.City;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.UIEntityForm;

using Lanlavik.Progiciel.Data.PostalAddress;
#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de saisie de parcelles
    /// </summary>
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        #region PlotDescription.CityId

        private void CityIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotDescription, PlotDescriptionView, string> e)
        {
            // Si le PostalAdress.CityId contient une valeur (la ville contient une valeur => la ville a été choisi dans la combobox ou par libellé de ville contenant les valeurs possibles)
            if (!string.IsNullOrEmpty(e.ProposedValue))
            {
                // ville avec un id présent dans le référentiel
                //Si droit pour la création des localités et pour l'ajout de localité depuis le référentiel
                //et si le droit d'activer les localités est différent de référentiel (référentiel => les communes ne sont pas importées dans la base => cas CN)
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                   FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
                {
                    // Local copies of reference towns are made only when the user may create towns
                    // or add them from the reference list, and only when the solution is not of
                    // the Referential customer kind.
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Referential)
                    {
                        // Si la commune est du referentiel,
                        // et on optimise la recherche en cherchant dans la liste local des communes saisies
                        if (LocationDataProvider.IsReferentialCity(e.ProposedValue) && LocationDataProvider.GetCityFromReferentialCityId(e.ProposedValue) == null)
                        {
                            // ajout d'une localité dans la liste des city : ajout car ville pas encore saisie ou rechargement de la ville en cas de modification
                            City city = LocationDataProvider.GetCity(new LocationFilter
                            {
                                CityId = e.ProposedValue,
                                CustomFilter = new LocationPVFilter { DataKinds = DataKinds.Referential }
                            }, out BusinessResult businessResult);
                            if (!businessResult.HasViolations())
                            {
                                // The local copy gets a new id and keeps the reference town's id
                                // in NationalCityId, which is how GetCityFromReferentialCityId
                                // finds it again later. The reference Code fills both Code and
                                // NationalCityCode.
                                CityPV city2 = new CityPV();
                                city2.Id = Guid.NewGuid();
                                city2.Code = city.Code;
                                city2.NationalCityCode = city.Code;
                                city2.IsReferential = 0;
                                city2.CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
                                city2.IsVisible = 1;
                                city2.Name = city.Name;
                                city2.NationalCityId = city.Id;
                                city2.PostalCode = city.PostalCode;
                                city2.RegionLevel2LocationCode = city.RegionLevel2Code;
                                city2.RegionLevel2LocationName = city.RegionLevel2Name;

                                LocationDataProvider.CreateUserDataCity(city2, out businessResult);

                                // If the local town cannot be created, its violations are passed
                                // back to the screen and the edit is refused.
                                if (businessResult.HasViolations())
                                {
                                    e.BusinessResult.Merge(businessResult);
                                    e.CancelValue = true;
                                }
                                else
                                {
                                    // On success, listeners of town data are told that one new
                                    // town was added, identified by the new local id.
                                    CityDataChangedNotifierEventArgs args = new CityDataChangedNotifierEventArgs();
                                    args.Action = Lanlavik.PV.Common.StateContextInfoLevel.New;
                                    args.Ids = new List<Guid>();
                                    args.Ids.Add(city2.Id);
                                    this.InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(args);
                                }
                            }
                        }
                    }
                }

                // recherche de la commune (par id)
                //dans le cas où la commune avec l'id indiqué n'est pas en base
                // le CodePostal est null
                City city1 = LocationDataProvider.GetCity(new LocationFilter
                {
                    CityId = e.ProposedValue,
                    CustomFilter = new LocationPVFilter { DataKinds = DataKinds.UserData }
                }, out BusinessResult businessResult1);
                // The proposed id must match a user-data town that has a postal code. Otherwise
                // the change is refused, even if a local copy was just created above.
                if (city1 == null || city1.PostalCode == null)
                {
                    e.CancelValue = true;
                }
            }
        }

        /// <summary>
        /// Runs after the town id has been accepted. It may replace a reference id with its local
        /// copy, then copies the value to the selected plots, checks the soil type, recomputes
        /// fertilisation methods and flags actions for refresh, in that order.
        /// </summary>
        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, string> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //Si droit pour la création des localités et pour l'ajout de localité depuis le référentiel
            //et si la solution n'est pas du Referentiel  
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                   FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Referential)
                {
                    // Si la commune est du referentiel, on change le cityId de l'application par le cityId saisie par l'utilisateur
                    // (cityId qui a été généré à la création de la commune)
                    if (LocationDataProvider.IsReferentialCity(e.CurrentValue))
                    {
                        // This replaces the reference id with the id of the local copy made in the
                        // Changing handler, so the plots keep the local id. If no copy exists,
                        // GetCityFromReferentialCityId returns null here.
                        this.CurrentItems.CurrentItem.PlotDescription.CityId = LocationDataProvider.GetCityFromReferentialCityId(e.CurrentValue).Id;
                    }
                }
            }

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, this.CurrentItems.CurrentItem.PlotDescription.CityId);

            //Si un type de sol a déjà été saisi, on regarde s'il est cohérent avec la sélection d'une ville,
            //s'il n'est plus compatible, on le vide
            Guid? soilKindId = e.EntityView.SoilKindId;
            if (soilKindId != null)
            {
                soilKindId = e.EntityView.SoilKindId;
                // Compatibility is checked against e.CurrentValue, which is the id as typed, not
                // the local id set just above.
                if (!CheckSoilKindCompatibility(soilKindId.Value, e.CurrentValue))
                {
                    // An incompatible soil type is cleared on the view and on the selected plots
                    // before fertilisation methods are recomputed, so those methods never use the
                    // old soil type.
                    e.EntityView.SoilKindId = null;
                    this.CopyPlotData(parentPlotView, "SoilKindId", null);
                }
            }

            //Calcul des méthodes de ferti. en fonction de la localité
            this.CalcFertiMethods(parentPlotView);

            //mise à jour de l'information si les actions doivent être rafraîchies
            UpdateIsActionsNeedRefresh(parentPlotView);
        }

        /// <summary>
        /// Indique que les actions de la parcelle doivent être rafraîchies
        /// </summary>
        public void UpdateIsActionsNeedRefresh(PlotView plotView)
        {
            // The flag is set only when the plot already has actions; plots without actions are
            // left untouched.
            if (EnumerableHelper.IsNotNullOrEmpty(plotView.Actions))
            {
                plotView.IsActionsNeedRefresh = true;
            }
        }

        /// <summary>
        /// Vérifie que le type de sol lié à la parcelle est compatible avec la ville sélectionnée
        /// </summary>
        private bool CheckSoilKindCompatibility(Guid soilKindId, string cityId)
        {
            // récupérer la ville
            BusinessResult<City> businessResult = this.LocationDataProvider.GetCity(new LocationFilter { CityId = cityId });

            // The check returns false when the town is not found, when its lookup fails, when no
            // soil types exist for its region, or when the soil type is not in that list. In every
            // one of these cases the soil type is cleared.
            if (this.CheckBusinessResult(businessResult) && businessResult.Value != null)
            {
                // récupérer les soilKinds compatible avec la ville sélectionnée
                LookupSoilKindFilter filter = new LookupSoilKindFilter
                {
                    RegionLevel2Code = businessResult.Value.RegionLevel2Code,
                    DataKinds = DataKinds.UserData | DataKinds.Referential,
                    LoadingLevel = Common.LoadingLevel.LookupReferential
                };

                // Both user-data and reference soil types are accepted, filtered by the town's
                // second-level region code.
                BusinessResult<IEnumerable<LookupSoilKind>> businessResultSoilKind = this.LookupSoilKindDataProvider.GetEntities(filter);

                if (this.CheckBusinessResult(businessResultSoilKind) && EnumerableHelper.IsNotNullOrEmpty(businessResultSoilKind.Value))
                {
                    // si le type de sol de la parcelle est parmi les types de sol compatibles
                    if (businessResultSoilKind.Value.Select(item => item.Id).Contains(soilKindId))
                    {
                        return true;
                    }
                }                
            }
            return false;
        }

        #endregion

        #region PlotDescription.Name

        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, string> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);
        }

        #endregion

        #region PlotDescription.EDICode

        private void EDICodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, string> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);
        }

        #endregion

        #region PlotDescription.SoilKindId

        private void SoilKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, Guid?> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);

            //Calcul des méthodes de ferti. en fonction du type de sol
            this.CalcFertiMethods(parentPlotView);

            //mise à jour de l'information si les actions doivent être rafraîchies
            UpdateIsActionsNeedRefresh(parentPlotView);
        }

        #endregion

        #region PlotDescription : AnalysisId

        private void SoilAnalysisIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, Guid?> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);

            //mise à jour de l'information si les actions doivent être rafraîchies
            UpdateIsActionsNeedRefresh(parentPlotView);
        }

        #endregion

        #region PlotPtAnalysis : LeafAnalysisId

        private void LeafAnalysisIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPtAnalysis, PlotPtAnalysisView, Guid?> e)
        {
            this.HandleAnalysisPropertyChanged(sender, e);
        }

        #endregion

        #region PlotPtAnalysis : IrrigationWaterAnalysisId

        private void IrrigationWaterAnalysisIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPtAnalysis, PlotPtAnalysisView, Guid?> e)
        {
            this.HandleAnalysisPropertyChanged(sender, e);
        }

        #endregion

        #region Gestion des analyses

        /// <summary>
        /// This handler is shared by the leaf analysis and irrigation water analysis properties. It
        /// copies the value to the selected plots and flags actions for refresh.
        /// </summary>
        private void HandleAnalysisPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<PlotPtAnalysis, PlotPtAnalysisView, Guid?> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);

            //mise à jour de l'information si les actions doivent être rafraîchies
            UpdateIsActionsNeedRefresh(parentPlotView);
        }

        #endregion

        #region PlotSurface : Unit

        private void SurfaceUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, Guid> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);
        }

        #endregion

        #region PlotSurface : Surface

        private void SurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, decimal?> e)
        {
            PlotView plotView = e.EntityView.ParentView as PlotView;

            // Surfaces are only pushed to the islet when the plot is an islet-kind plot with a
            // non-empty islet id; the islet receives the difference between the new and old
            // surface, not the new value. For example, going from 2.5 to 3.0 adds 0.5 to the islet
            // surface, converted between the plot unit and the islet unit.
            if (plotView != null && plotView.PlotCrop.PVPlotKind == PVPlotKinds.Islet && !GuidHelper.IsNullOrEmpty(plotView.PlotDescription.IsletId))
            {
                LookupIsletDataProvider lookupIsletDataProvider = this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description);
                if (plotView.PlotDescription.IsletId != null)
                    lookupIsletDataProvider.UpdateIsletSurface((Guid)plotView.PlotDescription.IsletId, e.CurrentValue.GetValueOrDefault() - e.OldValue.GetValueOrDefault(), this.PlotUnit, this.IsletUnit);
            }

            // On recalcule si besoin la surface la llongueur entre les points auxquels la surface est rattachée
            if (_isSurfacesToCalculate)
            {
                // Récupération de l'unité des surfaces
                PlotKindSurfaceUnit surfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Surface);

                // Calcule de la nouvelle surface
                SpeSpreadingSurface.SurfaceUserChanged((PlotView)e.EntityView.ParentView, e.CurrentValue.GetValueOrDefault(), e.OldValue.GetValueOrDefault(), surfaceUnit.DecimalNumber);
                // The same old and new values go to both spreading surface calculators, rounded to
                // the decimal count of the surface unit, before the value is copied to the other
                // selected plots.
                ZntSpreadingSurface.SurfaceUserChanged(e.EntityView, e.CurrentValue.GetValueOrDefault(), e.OldValue.GetValueOrDefault(), surfaceUnit.DecimalNumber);
                this.UpdateRealizedYieldSurfaces(e);

                //copie des valeurs dans les items
                this.CopyPlotData((PlotView)e.EntityView.ParentView, e.Property.Name, e.CurrentValue);
                if ((e.EntityView.ParentView as PlotView).PlotCrop.PVPlotKind == PVPlotKinds.Islet)
                {
                    if (this.TotalSurface != null)
                        this.TotalSurface = this.TotalSurface + e.CurrentValue.GetValueOrDefault() - e.OldValue.GetValueOrDefault();
                }
                // The selected total follows the same delta rule, new minus old, for every plot
                // kind, while TotalSurface above changes only for islets and only when it already
                // holds a value.
                this.TotalSurfaceSelected = this.TotalSurfaceSelected - e.OldValue + e.CurrentValue;
            }
            
            // While map object surfaces and lengths are being updated, the totals are not rebuilt
            // here, so they are not recomputed on every intermediate change.
            if (!this._updatingMapObjectSurfacesLengths)
            {
                InitializeTotalSurfaces();
            }
        }

        #endregion

        #region PlotSurface : ZntReductionResident

        private void ZntReductionResidentProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, ZNTReductionResident> e)
        {
            PlotView parentPlotView = (PlotView)e.EntityView.ParentView;

            //copie des valeurs dans les items
            CopyPlotData(parentPlotView, e.Property.Name, e.CurrentValue);
        }

        #endregion
    }
}
