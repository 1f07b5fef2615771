/*
 * Runs the diagnosis checks a mobile client asks for and returns only the checks that found
 * errors. Run authenticates the token, opens one data session and loads the domain diagnosis
 * settings into _diagDomainSettings. It then strips disabled codes from param.Codes in place and
 * calls the supply, phyto action, phyto plot, Mileos and specification steps in a fixed order.
 * Each step picks out its own codes, appends DiagnosisResult entries to one shared list, and
 * returns early when it has nothing to do. Empty results are removed at the end, and the session
 * is completed only when no step threw.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.OAD;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Diagnosis.Specification;
using Lanlavik.PV.Engine.Diagnosis.Supply;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Rights;

#endregion

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    ///     Executes the diagnosis.
    /// </summary>
    public class ExecuteDiagnosis : MobileServiceBase<DiagnosisParams, List<DiagnosisResult>>
    {
        /// <summary>
        /// Set by LoadSettings at the start of each Run; IsEnabled and RunSpecificationDiagnosis
        /// read it, so both must run after LoadSettings.
        /// </summary>
        private DiagnosisDomainSettings _diagDomainSettings;

        /// <summary>
        ///     Runs the diagnosis.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>The result of the diagnosis.</returns>
        public override List<DiagnosisResult> Run(DiagnosisParams param)
        {
            AfterTokenAuthentication();

            // One session and connection serve every diagnosis step; if any step throws, the using
            // block disposes the session without reaching Complete.
            using (var dal = new DataAccessSession<SqlDataExceptionHandler<object>>(new BusinessResult()))
            {
                var results = new List<DiagnosisResult>();
                LoadSettings(dal.Connection);
                // Filtering param.Codes in place means every later step sees only the enabled
                // codes.
                RemoveDisabledDiagnosis(param.Codes);
                // Each step filters the shared code list itself, so a request holding only "AP1"
                // runs the supply check and the other steps return without adding anything.
                RunSupplyDiagnosis(param.Codes, param.Ids, results, dal.Connection);
                RunPhytoDiagnosis("PhytoAction", param.Codes, param.Ids, results, dal.Connection);
                RunPhytoDiagnosis("PhytoPlot", param.Codes, param.Ids, results, dal.Connection);
                RunMileos(param.Codes, param.Ids, results, dal.Connection);
                RunSpecificationDiagnosis(param.Codes, param.Ids, results, dal.Connection);

                //on ne renvoi pas les codes sans erreurs
                results.RemoveAll(item => item.IsEmpty());
                // Reached only after all five steps succeed; an exception in any step skips this
                // call and discards the results gathered so far.
                dal.Complete();
                return results;
            }
        }

        private void LoadSettings(ConnectBase conn)
        {
            var projSettingsService = new Core.Settings.DiagnosisDomainSettingsDalService();
            BusinessResult br;
            //Chargement des parametres du service
            _diagDomainSettings =
                (DiagnosisDomainSettings)projSettingsService.LoadSettings(PVContextLevel.Domain, conn as Progiciel.Data.Connect, out br);
            MobileServiceExt.CheckBr(br);
        }

        /// <summary>
        /// Integer flags count as enabled only when equal to 1, so 0 or 2 both disable the kind.
        /// Boolean flags are used as they are. Any kind not listed, including Supply,
        /// MileoLowVolume and None, returns true and is kept.
        /// </summary>
        private bool IsEnabled(DiagnosisKind kind)
        {
            switch (kind)
            {
                case DiagnosisKind.PhytoSupplyAuthorization:
                    return _diagDomainSettings.IsSupplyAuthorizationCheck == 1;
                case DiagnosisKind.PhytoApprovalDose:
                    return _diagDomainSettings.IsApprovalDoseCheck == 1;
                case DiagnosisKind.PhytoTankMixture:
                    return _diagDomainSettings.IsMixtureCheck == 1;
                case DiagnosisKind.PhytoActionApplicationMaxNumber:
                    return _diagDomainSettings.IsApplicationMaxNumberCheck == 1;
                case DiagnosisKind.PhytoActionZnt:
                    return _diagDomainSettings.IsZNTCheck == 1;
                case DiagnosisKind.PhytoActionAdvisedApplicationPeriod:
                    return _diagDomainSettings.IsDARCheck == 1;
                case DiagnosisKind.PhytoReentryDelay:
                    return _diagDomainSettings.IsReentryDelayCheck == 1;
                case DiagnosisKind.PhytoActiveSubstance:
                    return _diagDomainSettings.IsActiveSubstanceCheck == 1;
                case DiagnosisKind.SpecificationPlot:
                    return _diagDomainSettings.IsSpecificationDiagnosticsChecked;
                case DiagnosisKind.MileoMinimalDose:
                    return _diagDomainSettings.IsMinimalDose;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Prefixes are tested in this order with case-sensitive matching. "Phyto" codes are
        /// resolved by PhytoDiagnosisManagerService, any code starting "MILEO" maps to
        /// MileoLowVolume, and "AP" codes map to Supply. Anything else maps to None, which
        /// IsEnabled keeps.
        /// </summary>
        private static DiagnosisKind GetKind(string code)
        {
            if (code.StartsWith("Phyto", StringComparison.InvariantCulture))
                return PhytoDiagnosisManagerService.GetDiagnosisKind(code);
            if (code.StartsWith("SpecificationPlot", StringComparison.InvariantCulture))
                return DiagnosisKind.SpecificationPlot;
            if (code.StartsWith("MILEO", StringComparison.InvariantCulture))
                return DiagnosisKind.MileoLowVolume;
            if (code.StartsWith("AP", StringComparison.InvariantCulture))
                return DiagnosisKind.Supply;

            return DiagnosisKind.None;
        }

        private void RemoveDisabledDiagnosis(List<string> codes)
        {
            // Example: with IsZNTCheck set to 0, a code that resolves to PhytoActionZnt is
            // removed, while "AP1" resolves to Supply and stays.
            codes.RemoveAll(item => !IsEnabled(GetKind(item)));
        }

        private void RunSpecificationDiagnosis(IEnumerable<string> codes, List<Guid> plotIds,
            List<DiagnosisResult> results, ConnectBase conn)
        {
            // Only the exact code "SpecificationPlot" counts; the list serves only as a presence
            // check.
            var specCodes = codes.Where(item => item == "SpecificationPlot").ToList();

            if (specCodes.Count == 0)
            {
                return;
            }

            var functionIniSpecValues = Functions.GetFunction(DiagnosisFunctionsCode.SpecificationDiagnosisValuesINI);
            // A missing function does not block the check; only a defined function whose right is
            // not ReadWrite skips it.
            if (functionIniSpecValues != null && functionIniSpecValues.RightType != RightType.ReadWrite)
            {
                return;
            }

            var specDiagLoader = new SpecificationDiagnosisLoader
            {
                Conn = conn
            };
            var specSettings =
                specDiagLoader.LoadSpecificationDiagnosisSettings(_diagDomainSettings
                    .IsDomainSpecificationDiagActiv);
            MobileServiceExt.CheckBr(specSettings);
            // A null settings value means there are no specifications to run, so the step ends
            // without adding a result.
            if (specSettings.Value == null)
            {
                return;
            }

            var specDiagManager = new SpecificationDiagnosisManager(specDiagLoader, specSettings.Value);
            var br = new BusinessResult();
            // Plot ids are passed as a hash set, so duplicate ids in the request collapse to one.
            var specDiagData = specDiagManager.GetData(plotIds.ToHashSet(),
                SpecificationDiagnosisOriginKinds.Execution, br);
            MobileServiceExt.CheckBr(br, SmartphoneErrorCode.SpecificationDiagnosisFailed);
            if (specDiagData.Plots.Count == 0)
            {
                return;
            }

            var result = specDiagManager.Execute(specDiagData);
            // Only a result with code 201 is accepted. A null result or any other code throws
            // SpecificationDiagnosisFailed, which ends the whole Run.
            if (result == null || result.Code != 201)
            //on 201 cannot be executed or no specification could be executed
            {
                throw new BusinessResultException(SmartphoneErrorCode.SpecificationDiagnosisFailed);
            }

            // One result collects the errors for every plot and specification.
            var diagResult = new DiagnosisResult("SpecificationPlot");
            foreach (var plot in result.Data)
            {
                foreach (var spec in plot.Specifications)
                //spec is on error if no result id or some result exist but SPECIFICATION_CODE_NOT_EXIST is on error too
                {
                    // Specifications that have a ResultsId produce no errors. Among those without
                    // one, a specification carrying a SPECIFICATION_CODE_NOT_EXIST control is
                    // skipped entirely.
                    if (string.IsNullOrEmpty(spec.ResultsId)) //specification cannot be used
                    {
                        if (spec.Controls.FirstOrDefault(item => item.Code == "SPECIFICATION_CODE_NOT_EXIST") != null)
                        {
                            continue;
                        }

                        // Each control becomes its own error item for the plot. For example, a
                        // failed specification with two controls yields two items that carry the
                        // same plot id.
                        foreach (var control in spec.Controls) //error message(s)
                        {
                            var errItem = new DiagnosisErrorItem(new[]
                            {
                                plot.PlotId
                            });
                            // These keys match the list GetExtraDatasPropNames returns for
                            // "SpecificationPlot". The details entry is added only when present.
                            errItem.Extra = new Dictionary<string, object>();
                            errItem.Extra.Add("SpecCode", spec.Code);
                            errItem.Extra.Add("SpecControlCode", control.Code);
                            errItem.Extra.Add("SpecControlMess", control.Message);
                            if (control.Details != null) //can be null
                            {
                                errItem.Extra.Add("SpecControlDetails", control.Details);
                            }

                            diagResult.ErrorItems.Add(errItem);
                        }
                    }
                }
            }

            if (diagResult.ErrorItems.Count != 0)
            {
                results.Add(diagResult);
            }
        }


        /// <summary>
        /// Every requested code with the prefix is combined into one kind by bitwise OR, so two
        /// PhytoAction codes are checked in a single call. Codes with the other prefix do not
        /// match.
        /// </summary>
        private static void RunPhytoDiagnosis(string codePrefix, IEnumerable<string> codes,
            List<Guid> ids, List<DiagnosisResult> results, ConnectBase conn)
        {
            //Construction du DiagnosisKind en fonction des codes demandés            
            var kind = codes.Where(item => item.StartsWith(codePrefix, StringComparison.InvariantCulture))
                .Select(item => PhytoDiagnosisManagerService.GetDiagnosisKind(item))
                .Aggregate(DiagnosisKind.None, (a, b) => a | b);

            if (kind == DiagnosisKind.None)
            {
                return;
            }

            var br = new BusinessResult();

            //Chargement des paramètres
            var unitSettingsService = new Core.Settings.UnitSettingsDalService
            {
                Connect = conn as Progiciel.Data.Connect,
                Br = br
            };
            var unitSettings = unitSettingsService.Load(Guid.Empty);
            MobileServiceExt.CheckBr(br);

            //Diagnostics
            List<Tuple<Diagnosis, List<DiagnosisErrorTarget>>> diagnosisResult = null;
            // Run passes only these two prefixes; any other value throws ArgumentException.
            if (codePrefix == "PhytoAction")
            {
                diagnosisResult = new PhytoDiagnosisManagerService().GetActionErrors(kind, ids, unitSettings, conn, br);
            }
            else if (codePrefix == "PhytoPlot")
            {
                diagnosisResult = new PhytoDiagnosisManagerService().GetPlotErrors(kind, ids, unitSettings, conn, br);
            }
            else
            {
                throw new ArgumentException("codePrefix");
            }

            MobileServiceExt.CheckBr(br);

            //Hash table pour recherche rapide de chaque diagnostic retourné, s'il fait partie de la liste des diag.
            //que le client à envoyé 
            var diagCodeHash = codes.ToHashSet();

            //Transformation du résultat du diagnostic en résultat de l'API
            foreach (var diagRes in diagnosisResult)
            {
                // Returned diagnoses whose code was not requested, or was removed as disabled, are
                // dropped.
                if (diagCodeHash.Contains(diagRes.Item1.Code))
                {
                    var res = new DiagnosisResult(diagRes.Item1.Code);

                    //Transformation des données fournis par le diagnostic en données pour le mobile
                    var dataProps = GetExtraDatasPropNames(
                        res.Code); //Recupération du nom des propriétés pour sérialisation, une propriété en tableau sera directement transformer en ToString
                    foreach (var err in diagRes.Item2)
                    {
                        // Extra is filled only for codes with named properties. Each value is
                        // copied from ExtraDatas under the same key.
                        var errItem = new DiagnosisErrorItem(err.Ids);
                        if (dataProps.Length != 0)
                        {
                            errItem.Extra = new Dictionary<string, object>();
                            foreach (var prop in dataProps)
                            {
                                errItem.Extra.Add(prop, err.ExtraDatas[prop]);
                            }
                        }

                        res.ErrorItems.Add(errItem);
                    }

                    // These post-processing steps run in this order before the result is added.
                    // FlatExtraList receives the SupplyNames key that the ZNT codes carry.
                    res.Simplify();
                    res.FlatExtraList("SupplyNames", "SupplyName");
                    res.RemoveDuplicate();
                    results.Add(res);
                }
            }
        }

        /// <summary>
        /// The names returned here are the ExtraDatas keys copied to the mobile result. Unknown
        /// codes get an empty array, which leaves Extra unset.
        /// </summary>
        private static string[] GetExtraDatasPropNames(string code)
        {
            //On extrait le nom des propriétés qui contiennent des données supplémentaires sérialisés, important pour les diagnostics qui ont plusieurs valeur (Exemple: Liste des supports)
            switch (code)
            {
                case "PhytoActionApplicationMaxNumber":
                    return new[] {"IsSplitPhyto", "PlotName", "ApplicationMax"};
                case "PhytoActionActiveSubstanceApplicationMaxNumber":
                    return new[] {"SubstanceName", "PlotName", "ApplicationMax"};
                case "PhytoActionActiveSubstanceAccumulated":
                    return new[] {"SubstanceName", "PlotName", "SubstanceMax", "UnitName"};
                case "PhytoActionZntMap":
                case "PhytoActionZntNonMap":
                    return new[] {"SupplyNames"};
                case "SpecificationPlot":
                    return new[] {"SpecCode", "SpecControlCode", "SpecControlMess", "SpecControlDetails"};
                default:
                    return Array.Empty<string>();
            }
        }

        private static void RunSupplyDiagnosis(IEnumerable<string> codes, List<Guid> actionIds,
            List<DiagnosisResult> results, ConnectBase conn)
        {
            // Only AP codes of exactly three characters reach the switch.
            var supCodes = GetSupplyDiagnosisCodes(codes);
            if (supCodes.Count == 0)
            {
                return;
            }

            var actionSupplies = MobileServiceExt.CheckBr(SupplyDiagnosisDal.LoadActionSuppliesInfos(actionIds, conn));

            // A code such as "AP3" passes the filter but reaches the default case and throws
            // NotImplementedException.
            foreach (var code in supCodes)
            {
                switch (code)
                {
                    case "AP1":
                    {
                        var errors = SupplyDiagnosisManagerService.CheckActionWithoutSupply(actionSupplies);
                        results.Add(new DiagnosisResult(code, errors));
                        break;
                    }
                    case "AP2":
                    {
                        var errors = SupplyDiagnosisManagerService.CheckActionWithSupplyDoseZero(actionSupplies);
                        // Each tuple from the dose check becomes an error item that holds both of
                        // its ids.
                        results.Add(new DiagnosisResult(code, errors.Select(item =>
                            new DiagnosisErrorItem(new[] {item.Item1, item.Item2}))));
                        break;
                    }
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        private static void RunMileos(IEnumerable<string> codes, List<Guid> plotIds,
            List<DiagnosisResult> results, ConnectBase conn)
        {
            // The filter keeps MILEO codes of six or seven characters, so "MILEO1" and "MILEO12"
            // run but "MILEO" alone does not.
            var mileosCodes = GetMileosDiagnosisCodes(codes);
            if (mileosCodes.Count == 0)
            {
                return;
            }

            //Construction des diagnostics des intervention, ne construit que ceux des codes demandés par le smartphone
            var mileosDiag = MobileServiceExt.CheckBr(
                DiagnosisManagerServiceBase.GetDiagnoses(DiagnosisKind.MileoLowVolume, conn));
            // Specific Mileos diagnoses are merged with the generic list before filtering, so both
            // kinds are reduced to the requested codes.
            mileosDiag.AddRange(MileosDiagnosisManagerService.GetSpecificDiagnosis());
            mileosDiag.RemoveAll(item => !mileosCodes.Contains(item.Code));

            //Filtre pour mileos seulement sur les parcelles avec flag MILEO=R
            var br = new BusinessResult();
            var filter = new DiagnosisFilter();
            filter.PlotIds = MileosDiagnosisManagerService.GetMileosEnabledPlots(plotIds, conn, br);
            MobileServiceExt.CheckBr(br);
            // The diagnoses run only on plots returned by GetMileosEnabledPlots; when none
            // qualify, no result is added.
            if (filter.PlotIds.Count == 0)
            {
                return;
            }

            //Exécute les diagnostics
            var diagnosis = new MileosDiagnosisManagerService().GetErrors(mileosDiag, filter, conn, br);

            //Résultats
            MobileServiceExt.CheckBr(br);
            foreach (var diag in diagnosis)
            {
                // A result is added for every diagnosis even when it has no errors; Run later
                // removes the empty ones.
                results.Add(new DiagnosisResult(diag.Item1.Code,
                    diag.Item2.Select(item => new DiagnosisErrorItem(item.Ids))));
            }
        }

        private static List<string> GetSupplyDiagnosisCodes(IEnumerable<string> codes)
        {
            // The prefix test is case-sensitive: "AP1" matches, while "ap1" and "AP10" do not.
            return codes.Where(item =>
                item.StartsWith("AP", false, CultureInfo.InvariantCulture) && item.Length == 3).ToList();
        }

        private static HashSet<string> GetMileosDiagnosisCodes(IEnumerable<string> codes)
        {
            return new HashSet<string>(codes.Where(item =>
                item.StartsWith("MILEO", false, CultureInfo.InvariantCulture) && item.Length >= 6 && item.Length <= 7));
        }
    }
}
