/*
 * Routes diagnosis requests to category-specific services and collects their findings in
 * BusinessResult objects. The four dispatch methods derive the categories present in the requested
 * DiagnosisKind flags and narrow the flags to each category. They then hand those flags to the
 * matching service, which writes into the shared result or is merged into it; a category without a
 * case in a given method is skipped. The geometry and specification methods run their work inside
 * a DataAccessSession bound to the result, with Complete reached only after a success check.
 */
namespace Lanlavik.PV.Engine.Diagnosis
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Diagnosis;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Engine.Diagnosis.Fertilizing;
    using Lanlavik.PV.Engine.Diagnosis.OAD;
    using Lanlavik.PV.Engine.Diagnosis.PAC;
    using Lanlavik.PV.Engine.Diagnosis.PAC.Map;
    using Lanlavik.PV.Engine.Diagnosis.Phyto;
    using Lanlavik.PV.Engine.Diagnosis.Specification;
    using Lanlavik.PV.Engine.Diagnosis.Supply;
    using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Action = Lanlavik.PV.Common.Action.Action;

    public class DiagnosisManagerService : ServiceBase, IDiagnosisManagerService
    {
        public void ActionDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, List<Action> actions, UnitSettings unitSettings, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            DiagnosisCategory[] diagnosisCategories = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnoses);

            foreach (DiagnosisCategory diagnosisCategory in diagnosisCategories)
            {
                // The AND masks diagnoses with the kinds EnumHelperPV reports for this category,
                // so a requested kind outside that mask never reaches the category's service.
                DiagnosisKind diagnosisKindsOfCategory = diagnoses & (DiagnosisKind)EnumHelperPV.LongEnumValuesOfMaster<DiagnosisCategory, DiagnosisKind>(diagnosisCategory);

                switch (diagnosisCategory)
                {
                    case DiagnosisCategory.Phyto:
                        new PhytoDiagnosisManagerService().ActionDiagnosis(
                            context,
                            diagnosisKindsOfCategory,
                            actions.Select(item => item.Id).ToList(),
                            unitSettings,
                            businessResult);
                        break;

                    case DiagnosisCategory.Fertilizing:
                        FertiDiagnosisManagerService.ActionDiagnosis(
                            diagnosisKindsOfCategory,
                            actions.Select(item => item.Id).ToList(),
                            businessResult);
                        break;

                    case DiagnosisCategory.SupplyApproval:
                        SupplyDiagnosisManagerService.ActionDiagnosis(diagnosisKindsOfCategory, actions.Where(item => item.ActionDescription.ActionStatusId == (int)ActionStatuses.ToDo).ToList(), businessResult);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike ActionDiagnosis, this returns the result instead of using an out parameter, and
        /// it handles Phyto, Fertilizing, PAC and OAD; other categories present in diagnoses
        /// produce nothing. diagnosisFilter is dereferenced here only in the Phyto case, for
        /// PlotIds, and is passed whole to the others.
        /// </summary>
        public BusinessResult PlotDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, UnitSettings unitSettings)
        {
            BusinessResult businessResult = new BusinessResult();
            DiagnosisCategory[] diagnosisCategories = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnoses);

            foreach (DiagnosisCategory diagnosisCategory in diagnosisCategories)
            {
                DiagnosisKind diagnosisKindsOfCategory = diagnoses & (DiagnosisKind)EnumHelperPV.LongEnumValuesOfMaster<DiagnosisCategory, DiagnosisKind>(diagnosisCategory);

                switch (diagnosisCategory)
                {
                    case DiagnosisCategory.Phyto:
                        new PhytoDiagnosisManagerService().PlotDiagnosis(
                            context,
                            diagnosisKindsOfCategory,
                            diagnosisFilter.PlotIds,
                            unitSettings,
                            businessResult);
                        break;

                    case DiagnosisCategory.Fertilizing:
                        FertiDiagnosisManagerService.PlotDiagnosis(diagnosisKindsOfCategory, diagnosisFilter, businessResult);
                        break;

                    case DiagnosisCategory.PAC:
                        new PACDiagnosisManagerService().PlotDiagnosis(diagnosisKindsOfCategory, diagnosisFilter, businessResult);
                        break;

                    case DiagnosisCategory.OAD:
                        // The OAD service returns its own result, so its messages are merged into
                        // the shared one instead of being written in place.
                        businessResult.Merge(OADPhytoDiagnosisManagerService.PlotDiagnosis(diagnosisKindsOfCategory, diagnosisFilter));
                        break;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Only the PAC category has a case, so requested kinds of any other category are ignored
        /// and add nothing to the out result.
        /// </summary>
        public void IsletDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            DiagnosisCategory[] diagnosisCategories = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnoses);

            foreach (DiagnosisCategory diagnosisCategory in diagnosisCategories)
            {
                DiagnosisKind diagnosisKindsOfCategory = diagnoses & (DiagnosisKind)EnumHelperPV.LongEnumValuesOfMaster<DiagnosisCategory, DiagnosisKind>(diagnosisCategory);

                switch (diagnosisCategory)
                {
                    case DiagnosisCategory.PAC:
                        new PACDiagnosisManagerService().IsletDiagnosis(diagnosisKindsOfCategory, diagnosisFilter, businessResult);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same single-category dispatch as IsletDiagnosis, but the PAC farm check is a
        /// static call that writes into businessResult.
        /// </summary>
        public void FarmDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            DiagnosisCategory[] diagnosisCategories = EnumHelperPV.MasterLongEnumValuesOf<DiagnosisCategory, DiagnosisKind>(diagnoses);

            foreach (DiagnosisCategory diagnosisCategory in diagnosisCategories)
            {
                DiagnosisKind diagnosisKindsOfCategory = diagnoses & (DiagnosisKind)EnumHelperPV.LongEnumValuesOfMaster<DiagnosisCategory, DiagnosisKind>(diagnosisCategory);

                switch (diagnosisCategory)
                {
                    case DiagnosisCategory.PAC:
                        PACDiagnosisManagerService.Farms(diagnosisKindsOfCategory, diagnosisFilter, businessResult);
                        break;
                }
            }
        }
        #region Fonctions avec fichier géographique

        /// <summary>
        /// The Diagnostician gets the session's connection and the result object before Plots runs,
        /// so it reports into result directly. Value is set only on success, and Cast throws
        /// InvalidCastException if any collected violation is not a PlotViolation.
        /// </summary>
        public BusinessResult<List<PlotViolation>> PACPlotsGeometry(IList<Guid> plotIds, IList<string> diagnosis)
        {
            Diagnostician diag = new Diagnostician();
            var result = new BusinessResult<List<PlotViolation>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                diag.Connect = session.Connection as Progiciel.Data.Connect;
                diag.Br = result;
                diag.Plots(diagnosis, plotIds);
                if (result.IsSuccess)
                {
                    session.Complete();
                    result.Value = diag.Violations.Cast<PlotViolation>().ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Lance le diagnostic PAC sur les îlots passés en paramètre
        /// </summary>
        /// <param name="isletIds">Liste des ids des îlot à diagnostiquer</param>
        /// <param name="diagnosis">Liste des diagnostics qui seront réalisés</param>
        /// <returns>Résultat métier (liste des violations dans Value)</returns>
        public static BusinessResult<List<IsletViolation>> PACIsletsGeometry(IList<Guid> isletIds, IList<string> diagnosis)
        {
            Diagnostician diag = new Diagnostician();//classe pour lancer les différents diag du PAC
            var result = new BusinessResult<List<IsletViolation>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                diag.Connect = session.Connection as Progiciel.Data.Connect;
                diag.Br = result;
                // Follows the same sequence as PACPlotsGeometry, but on islets, casting each
                // collected violation to IsletViolation.
                diag.Islets(diagnosis, isletIds);
                if (result.IsSuccess)
                {
                    session.Complete();
                    result.Value = diag.Violations.Cast<IsletViolation>().ToList();
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Calcul des diagnostics de fertilisation organique.
        /// </summary>
        /// <param name="diagnosisKind">Les valeurs du diagnostic</param>
        /// <param name="diagnosisFilter">Le filtre du diagnostic</param>
        /// <returns>Les violations calculées.</returns>
        public BusinessResult FertiPlotsDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter)
        {
            // The first service creates the result and the static call appends to it, so this
            // order must stay; swapped, the static call would have no result to fill.
            BusinessResult businessResult = new FarmstarDiagnosisManagerService().FertiPlotsDiagnosis(diagnosisKind, diagnosisFilter);
            FertiDiagnosisManagerService.FertiPlotsDiagnosis(diagnosisKind, diagnosisFilter, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Loads settings first, using the domain flag from diagSettings, and merges that outcome
        /// into businessResult. On failure it returns from inside the using block without calling
        /// Complete.
        /// </summary>
        public BusinessResult<SpecificationDiagnosisManagerResult> Specification(IList<Guid> plotIds,SpecificationDiagnosisOriginKinds originKind, DiagnosisDomainSettings diagSettings)
        {
            var businessResult = new BusinessResult<SpecificationDiagnosisManagerResult>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                SpecificationDiagnosisLoader specificationDiagxLoader = new SpecificationDiagnosisLoader();
                specificationDiagxLoader.Conn = session.Connection;

                BusinessResult<SpecificationDiagnosisSettings> businessResultSpecificationDiagnosisSettings = specificationDiagxLoader.LoadSpecificationDiagnosisSettings(diagSettings.IsDomainSpecificationDiagActiv);
                businessResult.Merge(businessResultSpecificationDiagnosisSettings);

                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // The manager receives the loader, which still holds the session connection,
                // together with the loaded settings value.
                SpecificationDiagnosisManager diagnosisManager =
                    new SpecificationDiagnosisManager(specificationDiagxLoader, businessResultSpecificationDiagnosisSettings.Value);

                // From here the returned object is the one produced by Execute, so messages merged
                // from the settings load are not carried into it.
                businessResult = diagnosisManager.Execute(plotIds.ToHashSet(), originKind);

                session.Complete();
                return businessResult;
            }
        }
    }
}
