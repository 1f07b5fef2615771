using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de parcelle côté client
    /// </summary>
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        /// <summary>
        /// Transforme les objets géographiques des ilôts et des parcelles du plan d'exploitation
        /// </summary>
        /// <param name="plotIds">Liste des parcelles dont les objets géographiques doivent être transformés</param>
        /// <param name="m">Matrice de transformation</param>
        public Lanlavik.Data.BusinessResult TransformGeometries(IList<Guid> plotIds, Matrix2Dd m)
        {
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            var systemFarmSheetId = SheetDalService.GetSystemSheetId(Common.Map.SheetBusinessKindKind.Farm, null, br);
            var systemIsletSheetId = SheetDalService.GetSystemSheetId(Common.Map.SheetBusinessKindKind.Islet, null, br);

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                //Récupération des objectsId des parcelles
                List<PlotIdMapObjectId> PlotMapObjectIds = PlotDalService.GetMapObjectsIds(plotIds, dataAccessSession.Connection, br);

                //Transformation des mapobjects des parcelles
                var mapObjectDalService = new MapObjectDalService();
                // Field map objects are transformed in the farm system sheet. Planted grape
                // objects below use the islet system sheet, so each set must keep its own sheet
                // id.
                mapObjectDalService.Transform(PlotMapObjectIds.Select(item => item.MapObjectId).ToList(), systemFarmSheetId, m, dataAccessSession.Connection, br, MapObjectTables.Any);

                var plantedGrapeDalService = new PlantedGrapeDalService
                {
                    Connect = dataAccessSession.Connection as Connect,
                    Br = br
                };
                PlantedGrapeFilter filter = new PlantedGrapeFilter { RespectThreshold = false, PlotIds = new HashSet<Guid>(plotIds) };
                List<Guid> plantedGrapeMapObjetIds = plantedGrapeDalService.GetMapObjectsIds(filter);

                mapObjectDalService.Transform(plantedGrapeMapObjetIds, systemIsletSheetId, m, dataAccessSession.Connection, br, MapObjectTables.Any);

                //Suppression des zones exclues des parcelles
                var excludedAreaDalService = new ExcludedAreaDalService
                {
                    Connect = dataAccessSession.Connection,
                    Br = br
                };
                ExcludedAreaFilter excludedAreaFilter = new ExcludedAreaFilter { RespectThreshold = false, PlotIds = new HashSet<Guid>(plotIds) };
                // Excluded areas, ZNT excluded areas and the computed ZNT and environmental
                // surfaces are cleared rather than transformed. They are no longer valid once the
                // field shapes have moved.
                excludedAreaDalService.Delete(excludedAreaFilter);

                //Suppression des zones exclues ZNT des parcelles
                var excludedZntAreaDalService = new ExcludedZntAreaDalService
                {
                    Connect = dataAccessSession.Connection,
                    Br = br
                };
                ExcludedZntAreaFilter excludedZntAreaFilter = new ExcludedZntAreaFilter { RespectThreshold = false, PlotIds = plotIds.ToList() };
                excludedZntAreaDalService.Delete(excludedZntAreaFilter);

                //Suppression des surfaces calculées ZNT des parcelles
                PlotDalService.SetZntSurfaceIsCalculated(plotIds, false, false, dataAccessSession.Connection, br);

                //Suppression du mode de calcul des Surfaces parcellaires environnementales  des parcelles
                PlotDalService.SetSpeSurfaceCalculationOrigin(plotIds, SpeCalculationOrigin.None, dataAccessSession.Connection, br);

                // Complete is called only when every step succeeded. Otherwise the whole
                // transformation, including the deletions, is rolled back.
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        public Lanlavik.Data.BusinessResult<List<Guid>> AssociatePreviousPlot(PlotFilter filter)
        {
            Lanlavik.Data.BusinessResult<List<Guid>> br = new Lanlavik.Data.BusinessResult<List<Guid>>();
            br.Value = new List<Guid>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var action = new AssociatePreviousPlot();
                action.Connect = dataAccessSession.Connection as Connect;
                action.Br = br;
                br.Value = action.Execute(filter);

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return br;
        }
        public Lanlavik.Data.BusinessResult SetCropCycleEnd(List<Tuple<Guid, DateTime>> plotIdsEndDates)
        {
            Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                //Récupération des cycles de culture des parcelles dépendantes
                var gelOrigins = CropCycleStartDateComputer.ExecuteOnDependant(plotIdsEndDates.Select(item => item.Item1), dataAccessSession.Connection, br);

                //Assigne la nouvelle date de fin de cycle aux parcelles
                var updatedPlotIds = PlotDalService.SetCropCycleEnd(plotIdsEndDates, dataAccessSession.Connection, br);

                var updatedPlots = new PlotChanges();
                //Met à jour les cycles de culture des parcelles dépendantes
                CropCycleStartDateComputer.Execute(gelOrigins, updatedPlots, dataAccessSession.Connection, br);

                //Met à jour la date de dernière modification des parcelles
                PlotDalService.UpdateLastModificationUTCDate(updatedPlotIds.Concat(updatedPlots.Select(item => item.Id)), dataAccessSession.Connection, br);

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }
        public Lanlavik.Data.BusinessResult<int> AddSpecifications(PlotFilter filter, List<PlotSpecification> specifications)
        {
            Lanlavik.Data.BusinessResult<int> br = new Lanlavik.Data.BusinessResult<int>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                br.Value = new AddSpecifications(dataAccessSession.Connection, br).Execute(filter, specifications);
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }
        public Lanlavik.Data.BusinessResult<PlotCollection> CalculatePlotPACNumber(Guid farmId, Guid harvestYearId)
        {
            var br = new Lanlavik.Data.BusinessResult<PlotCollection>();
            var filter = new PlotFilter();
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmIds = new List<Guid> { farmId };
            filter.DefaultFilterSettings.HarvestYearId = harvestYearId;
            var brPlotLoad = Load(filter, PlotInfoLevels.BasicInformations | PlotInfoLevels.CroppingSummary);
            // brPlotLoad.Value is used below even when the load failed.
            br.Merge(brPlotLoad);

            // Only fields with a PlantTreatmentId take part, both for assigning numbers and for
            // the returned collection.
            List<Common.Parcels.Plot.Plot> plots = brPlotLoad.Value.Where(x => x.PlantTreatmentId != null).ToList();

            for (int i = 0; i < plots.Count; i++)
            {
                var plot = plots.ElementAt(i);

                if (plot.PlotPAC != null)
                {
                    if (Nullable.Equals(plot.PlotPAC.PACNumber, null))
                    {
                        // The new number is computed from the numbers of every field in the same
                        // islet, including ones assigned earlier in this loop. Numbers already set
                        // in this pass are therefore taken into account.
                        List<int?> PACNumberIsletPlots = plots.Where(p => GuidHelper.IsEqual(p.PlotDescription.IsletId, plot.PlotDescription.IsletId)).Select(p => p.PlotPAC?.PACNumber).ToList();
                        plot.PlotPAC.PACNumber = PACNumberCalculator.PACNumberCalculate(PACNumberIsletPlots);
                        // Each number is written at once with no connection or transaction. A
                        // failure partway leaves the earlier numbers saved.
                        PlotDalService.UpdatePlotPACNumber(null, plot.Id, plot.PlotPAC.PACNumber.Value);
                    }
                }
            }
            if (br.IsSuccess)
            {
                br.Value = new Common.Parcels.Plot.PlotCollection(plots);
            }

            return br;
        }

        /// <summary>
        /// Calcul du prochain n° PAC dispponible
        /// </summary>
        /// <param name="isletId">Id de l'îlot modifié ou créé</param>
        /// <param name="farmId">Id de l'exploitation de l'îlot</param>
        /// <param name="modifyingPlotId">Id de la parcelle modifiée</param>
        /// <param name="otherPlotsToUpdatePACNumbers">Numéros PAC de parcelles n'ayant pas encore été mis à jour</param>
        public Lanlavik.Data.BusinessResult<int> GetNextPACNumber(Guid isletId, Guid farmId, Guid? modifyingPlotId, List<int?> otherPlotsToUpdatePACNumbers)
        {

            var br = new Lanlavik.Data.BusinessResult<int>();
            br.Value = PlotRuleService.GetNextPACNumber(isletId, farmId, modifyingPlotId, otherPlotsToUpdatePACNumbers, null, br);
            return br;
        }

        /// <summary>
        /// Vérifie le numéro PAC de la parcelle
        /// </summary>
        /// <param name="plot">Parcelle à vérifier</param>
        public Lanlavik.Data.BusinessResult CheckPacNumberPlot(Common.Parcels.Plot.Plot plot)
        {
          Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
          PlotRuleService.CheckPacNumberPlot(plot, null, br);

          return br;
        }

        /// <summary>
        /// Retourne la présence ou non d'une action contenant une facturation lié au plot.
        /// </summary>
        /// <param name="filter">Filtre pour le calcul</param>
        /// <param name="businessResult">Rendu de la méthode</param>
        public bool HasActionsWithPieceWorkOperation(ActionsByPlotPrintingFilter filter,out Data.BusinessResult businessResult)
        {
          businessResult = new Data.BusinessResult();
          return ActionDalService.HasActionsWithPieceWorkOperationOnPlots(filter,null,businessResult);
        }

        /// <summary>
        /// Retourne la liste des identifiants de parcelles d'une exploitation dont les surfaces travaillables sont modifiées
        /// </summary>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="endDate">Date de fin</param>
        public Lanlavik.Data.BusinessResult<List<Guid>> SoilAdvancesPlotIds(Guid farmId, DateTime endDate)
        {
          Lanlavik.Data.BusinessResult<List<Guid>> businessResult = new Data.BusinessResult<List<Guid>>();

          using (var connect = new Connect())
          {
            connect.Open();

            businessResult.Value = PlotDalService.SoilAdvancesPlotIds(farmId, endDate, connect, businessResult);
          }

          return businessResult;
        }
        /// <summary>
        /// Récupère le code de la formule principalle et le code de la méthodes de fertilisation
        /// </summary>
        /// <param name="fertiElement">Element de fertilsation</param>
        /// <param name="fertiCropId">Identifiant de l'assolement</param>
        /// <param name="soilKindId">Identifiant du type de sol</param>
        /// <param name="cityId">Identifiant de la commune</param>
        public KeyValuePair<string,string> GetFertiMainFormulaCodeMethodCode(FertiElements fertiElement, Guid? fertiCropId, Guid? soilKindId, string cityId)
        {
          FertiMethod fertiMethod =new PlotFertiEngineHelperService().GetFertiMethod(fertiElement, fertiCropId, soilKindId, cityId);

            if (fertiMethod == null)
            {
                // A missing method yields a pair of empty strings, never null.
                return new KeyValuePair<string, string>(string.Empty, string.Empty);
            }
          else
          {
            return new KeyValuePair<string, string>(fertiMethod.MainFormulaCode, fertiMethod.MethodCode);
          }
        }

      /// <summary>
      /// Méthode permettant de calculer les méthodes de fertilisation et de sauvegarder les parcelles
      /// </summary>
      public Lanlavik.Data.BusinessResult CalcAndSavePlot(PlotCollection plots)
      {
        var computedPlots = new PlotFertiEngineHelperService().ComputePlotsFertiMethod(plots);
        // Fields are saved at map-object level with no extra map objects.
        var updateRes = new InputPlotService().UpdatePlots(computedPlots, new List<Common.Map.PVMapObject>(), PlotInfoLevels.MapObject);

        Lanlavik.Data.BusinessResult resultat = new Lanlavik.Data.BusinessResult();
        resultat.Merge(updateRes);
        return resultat;
      }

      /// <summary>
      /// Méthode permettant de connaître la présence d'une saisie pour une ou plusieurs parcelles
      /// </summary>
      /// <param name="plotIds">Identifiants des parcelles à vérifier</param>
      /// <returns>Liste d'identifiants de parcelle et leur présence de la saisie</returns>
      public Lanlavik.Data.BusinessResult<Dictionary<Guid, bool>> HasActions(List<Guid> plotIds)
      {
        var result = new Lanlavik.Data.BusinessResult<Dictionary<Guid, bool>>();

        result.Value = PlotDalService.HasActions(plotIds, null, result);

        return result;
      }

      /// <summary>
      /// Supprime en masse les N° PAC de parcelles donnés.
      /// </summary>
      /// <param name="plotIds">Liste d'identifiants de parcelles</param>
      public Lanlavik.Data.BusinessResult DeletePlotPACs(IEnumerable<Guid> plotIds)
      {
        var result = new Lanlavik.Data.BusinessResult();

        // Duplicate ids are collapsed by the HashSet before the deletion.
        PlotDalService.DeletePlotPAC(new HashSet<Guid>(plotIds), null, result);

        return result;
      }

      /// <summary>
      /// Génère les actions en masse avec retaille des parcelles fournies.
      /// </summary>
      /// <param name="matchedPlots">Associations entre les clés des parcelles à copier.</param>
      /// <param name="hyDstId">Clé de la campagne de destination.</param>
      /// <param name="yearOffset">Décalage à appliquer entre les années des actions créées et leurs sources.</param>
      /// <param name="lastLoadedId">Dernière clé d'action sélectionnée.</param>
      /// <param name="cutThreshold">Nombre au dela duquel le faire de réaliser une retaille.</param>
      public Lanlavik.Data.BusinessResult<Tuple<int, Guid>> GenerateActions(Dictionary<PlotKey, PlotKey> matchedPlots, Guid hyDstId, int yearOffset, Guid lastLoadedId, int cutThreshold)
      {
        var result = new Lanlavik.Data.BusinessResult<Tuple<int, Guid>>();

        // A null or empty match set returns (0, Guid.Empty) without running the action.
        if (matchedPlots == null || matchedPlots.Count == 0)
        {
          result.Value = new Tuple<int, Guid>(0, Guid.Empty);
          return result;
        }

        var action = new PlotGenerationRetakeAction()
        {
          MatchedPlots = matchedPlots,
          DestinationHarvestYearId = hyDstId,
          YearOffset = yearOffset,
          CutThreshold = cutThreshold
        };
        action.Execute(lastLoadedId);
        result.Merge(action.Br);

        if (result.IsSuccess)
        {
          // The count and last action id are only set on success. The caller can pass LastActionId
          // back as lastLoadedId to continue in batches bounded by cutThreshold.
          result.Value = new Tuple<int, Guid>(action.LoadedActionCount, action.LastActionId);
        }

        return result;
      }

      /// <summary>
      /// Renvoi les ids des parcelles dont le cycle de culture doit être recalculé lors d'un calcul de cycle de culture masse.
      /// </summary>
      /// <param name="farmId">Identifiant de l'exploitation</param>
      /// <param name="harvestYearId">Identifiant harvestYear de l'exploitation</param>
      public Lanlavik.Data.BusinessResult<List<Guid>> LoadPlotIdsToCalc(Guid farmId, Guid harvestYearId)
      {
        return PlotDalService.LoadPlotIdsToCalc(farmId, harvestYearId);
      }

      /// <summary>
      /// Met à jour le reste au sol des parcelles données.
      /// </summary>
      /// <param name="correctedRemainsByPlotId">Reste au sol corrigé par identifiant de parcelle.</param>
      /// <param name="remainsAnalysisDate">Date rattachée au reste. Peut être null</param>
      public Lanlavik.Data.BusinessResult UpdateRSH(Dictionary<Guid, int> correctedRemainsByPlotId, DateTime? remainsAnalysisDate)
      {
        var result = new Lanlavik.Data.BusinessResult();
        var plots = new List<Common.Parcels.Plot.Plot>();

        // An empty or null dictionary returns success without opening a session.
        if (correctedRemainsByPlotId.IsNullOrEmpty())
        {
          return result;
        }

        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
          result.Merge(PlotDalService.UpdateRSH(correctedRemainsByPlotId, remainsAnalysisDate, session.Connection as Connect));

          // Returning here leaves the session without Complete, so the residual nitrogen update is
          // not committed.
          if (!result.IsSuccess)
          {
            return result;
          }

          // Chargement des parcelles pour le traitement parcellaire ci-après.
          PlotFilter filterLoad = new PlotFilter()
          {
            Ids = new HashSet<Guid>(correctedRemainsByPlotId.Keys),
            LoadingLevel = LoadingLevel.BusinessEntity,
            RespectThreshold = false,
            UnitConversionMode = UnitConversionMode.PresentationUnit
          };
          var service = new PlotDalService();
          service.Load(filterLoad, PlotInfoLevels.BasicInformations | PlotInfoLevels.Description
                                                                               | PlotInfoLevels.MapObject, plots, session.Connection as Connect, result);
          if (result.IsSuccess)
          {
            session.Complete();
          }
        }

        // Traitement parcellaire qui n'est pas dans la transaction précédente. *** NE DOIT PAS LEVER D'EXCEPTIONS EN CAS D'ERREUR *** (ou les attraper et mettre à jour le br en consequence)
        if (result.IsSuccess && plots.IsNotNullOrEmpty())
        {
          result.Merge(PlotFertiEngineHelperService.ComputeActionFromPlots(plots));
        }
        return result;
      }

      /// <summary>
      /// Calcul des besoins en azote en fonction du rendement de la parcelle et de la norme CétéLIS de la culture
      /// </summary>
      public Lanlavik.Data.BusinessResult<ValueTuple<decimal?, bool>> CalculateNNeeds(PlotPER plotPER, LookupNormCrop normCrop)
      {
        var result = new Lanlavik.Data.BusinessResult<ValueTuple<decimal?, bool>>();

        //Par défaut, on récupère les normes de la norme CétéLIS
        if (plotPER == null || normCrop == null) return result;
        // A non-common crop kind, a null or zero N, or a missing standard yield gives back the
        // field's own N with the flag false. A null plotPER or normCrop returns the default value
        // of (null, false).
        if (normCrop.Kind != NormCropKinds.CommonCropKind || normCrop.N == null || normCrop.N.Value == 0 || normCrop.StandardYield == null)
        {
          result.Value = new ValueTuple<decimal?, bool>(plotPER.N, false);
          return result;
        }
        //Sinon : avec le rendement

        //Si la parcelle n'a pas de rendement saisi, on prend la norme de la culture
        if (plotPER.CustomYield == null)
        {
          result.Value = new ValueTuple<decimal?, bool>(normCrop.N, false);
          return result;
        }

        //Si on a un coefficient de correction dans la norme de la culture, c'est lui qui est pris en compte (sans descendre sous zéro)
        if (normCrop.CorrectionCoeff != null
            && normCrop.CorrectionMaxYield != null)
        {
          // Worked example: N 200, standard yield 80, max yield 100, coeff 1.5, custom yield 120.
          // The yield is capped at 100, so the result is 200 + (100 − 80) × 1.5 = 230. With a
          // custom yield of 40 it is 200 + (40 − 80) × 1.5 = 140. The result is floored at 0, so a
          // very low yield never gives a negative need. The flag is true only on the computed
          // branches.
          result.Value = new ValueTuple<decimal?, bool>(Lanlavik.Math.Max(normCrop.N.Value + (Lanlavik.Math.Min(plotPER.CustomYield.Value, normCrop.CorrectionMaxYield.Value) - normCrop.StandardYield.Value) * normCrop.CorrectionCoeff.Value, 0m), true);
          return result;
        }

        //Sinon, si le rendement de la parcelle est inférieur à 0.8*rendement de base de la culture, calcul commun (interpolation linéaire entre 0 pour un rendement nul et N de la culture pour le rendement de base)
        if (normCrop.StandardYield.Value > 0
            && plotPER.CustomYield.Value <= normCrop.StandardYield.Value * (decimal)0.8)
        {
          // Worked example: N 200, standard yield 80, custom yield 60. Since 60 ≤ 64 (0.8 × 80),
          // the result is 200 × 60 / 80 = 150. A custom yield of 70 is above 64, so it falls
          // through to the plain norm of 200.
          result.Value = new ValueTuple<decimal?, bool>(normCrop.N.Value * plotPER.CustomYield.Value / normCrop.StandardYield.Value, true);
          return result;
        }

        //Sinon, pas de calcul possible, on prend la norme de la culture
        result.Value = new ValueTuple<decimal?, bool>(normCrop.N, false);
        return result;
      }

      /// <summary>
      /// Trie les parcelles par parcelle principale, puis par type de parcelle, puis par identifiant
      /// </summary>
      private sealed class PlotMainPlotIdComparer : IComparer<Common.Parcels.Plot.Plot>
      {
        public int Compare(Common.Parcels.Plot.Plot x, Common.Parcels.Plot.Plot y)
        {
          // Ordering is by main field first, then field kind, then Id. The Id step makes the order
          // total, so equal main field and kind never compare as equal for different fields.
          int comparison = x.PlotCrop.MainPlotId.CompareTo(y.PlotCrop.MainPlotId);
          if (comparison != 0)
          {
            return comparison;
          }

          // Subtraction is used as the comparison result. This assumes the kind ids are small
          // enough that the difference cannot overflow.
          comparison = x.PlotCrop.PVPlotKindId - y.PlotCrop.PVPlotKindId;
          if (comparison != 0)
          {
            return comparison;
          }

          return x.Id.CompareTo(y.Id);
        }
      }
    }
}
