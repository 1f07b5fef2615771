using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.List.Unit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>
    /// Every export builds its messages, sample payloads, crop mapping and trace from the members
    /// below; the harvest year sent and traced is always DefaultYearId.
    /// </summary>
    public static class ProphylHelper
    {
        /// <summary>
        /// Maps ProphylCheck codes to resource names; a code absent from this table yields an empty
        /// message, not an exception.
        /// </summary>
        private static readonly Dictionary<int, string> CheckErrorResourceMapping = new Dictionary<int, string>
        {
            { ProphylCheck.SameFarmError, "ExportProphylFarmCountError" },
            { ProphylCheck.PlotCountError, "ExportProphylPlotCountError" },
            { ProphylCheck.HarvestYearError, "ExportProphylHarvestYearError" },
            { ProphylCheck.SiretPacageError, "ExportProphylSiretPacageError" },
            { ProphylCheck.CropError, "ExportProphylCropError" },
            { ProphylCheck.PlotKindError, "ExportProphylOnlyMainPlotError" },
            { ProphylCheck.UnexistingPlotError, "ExportProphylUnexistingPlotError" },
            { ProphylCheck.FeedCornError, "ExportProphylFeedCornError" },
            { ProphylCheck.GrainCornError, "ExportProphylGrainCornError" },
            { ProphylCheck.WheatEthanolError, "ExportProphylWheatEthanolError" },
        };

        /// <summary>
        /// Used as the YearId of the samples and as the harvest year in every trace event, so
        /// changing it moves both together.
        /// </summary>
        public static readonly int DefaultYearId = 2026;
        public static readonly string DefaultSoftwareCode = "GFO";

        public static readonly int SoftWheatGroupId = 3;
        public static readonly string ZLFCode = "ZLF";
        public static readonly string ZLDCode = "ZLD";
        public static readonly string ZLICode = "ZLI";
        public static readonly string Bio = "BIO";
        public static readonly string NoBio = "NONBIO";
        /// <summary>
        /// The percent signs look like a SQL LIKE pattern matching any crop code that contains I35.
        /// </summary>
        public static readonly string GreenHouseCropLikeCode = "%I35%";
        public static readonly string GreenHouse = "SERRE";
        public static readonly string Outdoor = "PLEINAIR";

        /// <summary>
        /// Identifiant de l'assolement maïs fourrage
        /// </summary>
        public static Guid FeedCornId => new Guid("F0A1DD38-6ADC-4581-92E9-933782041119");

        /// <summary>
        /// Construction d'un message de contrôle Prophyl en fonction d'un code d'erreur et de ses paramètres
        /// </summary>
        /// <param name="errorCode">Code de l'erreur</param>
        /// <param name="args">Paramètres obligatoires différents pour chaque erreur</param>
        /// <returns>Le message de contrôle Prophyl</returns>
        public static string BuildCheckMessage(int errorCode, params object[] args)
        {
            // Unknown check codes return an empty string, so callers can test the result for
            // emptiness instead of catching.
            if (!CheckErrorResourceMapping.TryGetValue(errorCode, out var resource))
            {
                return string.Empty;
            }

            // The resource name is appended to a fixed form prefix, so every mapped name must
            // exist under that prefix; args fill its format placeholders.
            var resourceId = "Core.Parcels.Plot.InputPlotForm." + resource;
            return ApplicationResources.Instance.GetString(resourceId, args);
        }

        /// <summary>
        /// Construction d'un message Prophyl en fonction d'un code d'erreur
        /// </summary>
        /// <param name="errorCode">Code de l'erreur</param>
        /// <param name="formatError">Indique s'il s'agit d'une erreur de format du résultat reçu par l'API</param>
        /// <returns>Le message pour l'utilisateur</returns>
        public static string BuildApiMessage(int? errorCode, bool formatError = false)
        {
            // A null code means the send succeeded, which is distinct from a non-null code that
            // matches no branch below.
            if (!errorCode.HasValue)
            {
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ExportProphylSendDataSuccess");
            }

            int answerError = errorCode.Value;
            string message;
            // Login errors and send errors share the HTTP status suffix but use different
            // resources, so the same "400" reads differently for each stage.
            if (answerError == ProphylAPI.LoginApiBadRequestError)
                message = ComputeMessage("ExportProphylGetTokenError", "400");
            else if (answerError == ProphylAPI.LoginApiUnauthorizedError)
                message = ComputeMessage("ExportProphylGetTokenError", "401");
            else if (answerError == ProphylAPI.LoginApiNotFoundError)
                message = ComputeMessage("ExportProphylGetTokenError", "404");
            else if (answerError == ProphylAPI.LoginApiInternalError)
                message = ComputeMessage("ExportProphylGetTokenError", "500");
            else if (answerError == ProphylAPI.LoginApiOtherError)
                message = ComputeMessage("ExportProphylGetTokenError", "inconnu");
            else if (answerError == ProphylAPI.SendDataApiBadRequestError)
                message = ComputeMessage("ExportProphylSendDataError", "400");
            else if (answerError == ProphylAPI.SendDataApiUnauthorizedError)
                message = ComputeMessage("ExportProphylSendDataError", "401");
            else if (answerError == ProphylAPI.SendDataApiBusinessError)
                message = ComputeMessage("ExportProphylSendDataError", "422" + (formatError ? " - format" : ""));
            else if (answerError == ProphylAPI.SendDataApiInternalError)
                message = ComputeMessage("ExportProphylSendDataError", "500");
            else if (answerError == ProphylAPI.SendDataApiOtherError)
                message = ComputeMessage("ExportProphylSendDataError", "inconnu");
            else // Pas d'erreur d'API et pas d'erreur de connexion
                message = string.Empty;
            return message;
        }

        private static string ComputeMessage(string resourceId, string code)
        {
            // Le code entre parenthèses est rajouté à la fin s'il existe
            var errorCode = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm." + resourceId);
            // With code "401" and a resource reading "Erreur", the result is "Erreur (401)."; an
            // empty code gives "Erreur." with no parentheses.
            var errorDetails = code.IsNullOrEmpty() ? string.Empty : " (" + code + ")";
            return errorCode + errorDetails + ".";
        }

        /// <summary>
        /// Création d'un objet avec valeurs par défaut
        /// </summary>
        /// <returns>L'objet de sortie Prophyl</returns>
        public static ProphylOutputTreatmentData CreateDefault()
        {
            // All outgoing objects start here so the software code is never left unset.
            return new ProphylOutputTreatmentData
            {
                SoftwareCode = DefaultSoftwareCode
            };
        }

        /// <summary>
        /// Création d'un objet de sortie Prophyl tout rempli pour test d'envoi (avec 1 traitement de semences)
        /// </summary>
        /// <returns>L'objet de sortie Prophyl</returns>
        public static ProphylOutputTreatmentData CreateCompleteSample()
        {
            ProphylOutputTreatmentData result = CreateDefault();

            // Exploitation
            result.Siret = "00000000000018";
            // Fixed identifiers make the sample payload reproducible apart from the dates and the
            // freshly generated Guids.
            result.Pacage = "123456789";

            // Parcelle
            result.CityCode = "76420";
            result.CropCode = "ZBEZESZFB";
            result.CropMode = "PLEINAIR";
            result.DrivingCode = "BIO";
            // Dates and Guids change on every call, so two samples are never equal.
            result.HarvestDate = DateTime.Now;
            result.PlotId = Guid.NewGuid();
            result.Surface = 4.5M;
            // The invariant culture keeps the year free of culture-specific formatting.
            result.YearId = DefaultYearId.ToString(CultureInfo.InvariantCulture);

            // Traitement
            result.Treatments = new List<ProphylTreatment>
            {
                new ProphylTreatment
                {
                    ActionDate = DateTime.Now,
                    ActionId = Guid.NewGuid(),
                    Dose = 2.2M,
                    DoseUnitSymbol = "L/HA",
                    DrenchVolume = 1.1M,
                    IntermediaryCropName = "Moutarde blanche",
                    SupplyCode = "2090041",
                    SupplyName = "Abak",
                    TargetCode = 1,
                    TreatmentId = Guid.NewGuid(),
                    TreatmentKindCode = "T1",
                    RatioSurface = 100
                }
            };

            return result;
        }

        /// <summary>
        /// Création d'un objet de sortie Prophyl tout rempli pour test d'envoi (avec 1 traitement de semences)
        /// </summary>
        /// <returns>L'objet de sortie Prophyl</returns>
        public static ProphylOutputTreatmentData CreateTestSample()
        {
            ProphylOutputTreatmentData result = CreateDefault();

            result.YearId = DefaultYearId.ToString(CultureInfo.InvariantCulture);
            result.CityCode = "76420";
            result.TotalSurface = 10;
            result.HarvestDate = DateTime.Now;
            // The crop code is padded with six spaces to nine characters, matching the fixed-width
            // codes built in BuildCropCodesByCropId.
            result.CropCode = "ZAR      ";
            result.PlotId = Guid.NewGuid();
            result.DrivingCode = "BIO";
            result.CropMode = "PLEINAIR";
            result.InputComplete = true;
            result.Siret = "31444260900025";
            result.Surface = 4.5M;
            result.Treatments = new List<ProphylTreatment>
            {
                new ProphylTreatment
                {
                    TargetCode = 1,
                    TreatmentKindCode = "T1",
                    ActionDate = DateTime.Now,
                    Dose = 2.2M,
                    ActionId = Guid.NewGuid(),
                    TreatmentId = Guid.NewGuid(),
                    SupplyName = "Abak",
                    SupplyCode = "2090041",
                    RatioSurface = 75,
                    DoseUnitSymbol = "L/HA",
                    DrenchVolume = 1.1M,
                    IntermediaryCropName = "Moutarde blanche",
                }
            };

            return result;
        }

        /// <summary>
        /// Construction de la correspondance entre les identifiants d'assolement et leur groupe et code culture Prophyl
        /// </summary>
        public static Dictionary<Guid, (int GroupId, string CropCode)> BuildCropCodesByCropId()
        {
            // Every crop code is nine characters: a three-letter prefix followed by two
            // three-character blocks, padded with spaces where a block is empty.
            Dictionary<Guid, (int groupId, string cropCode)> result = new Dictionary<Guid, (int groupId, string cropCode)>();

            string endOfZACode = "   ";
            // Each Guid is added once; Dictionary.Add throws on a duplicate key, so a repeated
            // Guid fails the whole build.
            result.Add(new Guid("CB512564-554A-4B6E-B38A-CD00B3A71560") /* Maïs Grain */, (1, $"ZAPZAN{endOfZACode}"));
            result.Add(new Guid("37F6E413-8B6D-4C5E-BCE0-F0B4717D321C") /* Maïs Grain */, (1, $"ZAPZAN{endOfZACode}"));

            result.Add(new Guid("9205016E-016A-414E-85DD-C421EF66E8A7") /* Soja */, (2, $"ZAQ{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("1940A8AE-C234-4666-870D-4C1EF6486A47") /* Soja */, (2, $"ZAQ{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("9F026A9B-76B1-455E-9510-364CB83DB61D") /* Soja */, (2, $"ZAQ{endOfZACode}{endOfZACode}"));

            // Soft wheat and brewing barley share SoftWheatGroupId, so a group test alone cannot
            // tell them apart; compare the crop code for that.
            result.Add(new Guid("55A382E9-0561-4BA1-A63D-45D9AE71B465") /* Blé Tendre */, (SoftWheatGroupId, $"ZAR{endOfZACode}{endOfZACode}")); // Orge identique
            result.Add(new Guid("8A7E3877-B7FA-4982-B522-02254AE2228D") /* Blé Tendre */, (SoftWheatGroupId, $"ZAR{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("02A41720-9C9B-4CB4-98E2-372E1346FD97") /* Blé Tendre */, (SoftWheatGroupId, $"ZAR{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("BFCFE598-79C5-49BB-AF85-D1CFD5AAE6D3") /* Blé Tendre */, (SoftWheatGroupId, $"ZAR{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("7A9DE4C8-4B86-49ED-9CD0-C2CB84DF677A") /* Blé Tendre */, (SoftWheatGroupId, $"ZAR{endOfZACode}{endOfZACode}"));

            result.Add(new Guid("AE7B68A4-E79B-4D5F-802D-1D9633C44585") /* Blé Tendre en Meunerie */, (4, $"ZBE{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("E6598F46-03AB-4236-8228-D91AF05C22A9") /* Blé Tendre en Meunerie */, (4, $"ZBE{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("0FCC9464-0C7E-49DC-AF50-397EF7F50BA4") /* Blé Tendre en Meunerie */, (4, $"ZBE{endOfZACode}{endOfZACode}"));

            result.Add(new Guid("F37ECE79-CBDA-4738-8D49-6D37841362FD") /* Orge en Brasserie */, (SoftWheatGroupId, $"ZBM{endOfZACode}{endOfZACode}")); // Même groupe que le Blé Tendre

            // Feed corn and sweet silage corn share the ZCS prefix and differ only in the last
            // block, ZLF versus ZLD.
            result.Add(FeedCornId /* Maïs Fourrage */, (5, $"ZCS{endOfZACode}{ZLFCode}"));

            result.Add(new Guid("771040E2-67BC-4BA4-BCE0-FC9B2F14525A") /* Maïs d'Ensilage doux */, (6, $"ZCS{endOfZACode}{ZLDCode}"));
            result.Add(new Guid("13A4F028-5DE8-4537-B41A-D4105999D673") /* Maïs d'Ensilage doux */, (6, $"ZCS{endOfZACode}{ZLDCode}"));

            result.Add(new Guid("7AA6B87D-453B-46FC-ABB8-7BF4E8136D03") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("A9C765A4-398D-405F-8890-6468545A2EAF") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("CECA2ACF-1C3D-481C-9E3D-4B919C170F21") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("A305CE19-9184-47D3-A494-3AFDD9349EFD") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("146D69A1-38FE-435A-9B83-FBC5F47CFAE1") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("8B37660A-F029-454C-90F0-31C1F9DC0BDF") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("4FCFCC9C-A5B5-48BA-8FC1-3D2BEF386871") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("B929BD0C-06E9-48A0-B371-83F581E312FE") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("1EBA83D3-4702-48D6-80FC-39568A1D6BC7") /* Colza */, (7, $"ZDH{endOfZACode}{endOfZACode}"));

            result.Add(new Guid("5695576C-A830-4573-816D-8FA9C8B82EB2") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("FCC37C10-A7D9-4726-9756-9276BCCDBBDB") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("734C598E-AC19-4071-9533-01FABF49693D") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("632EE1D5-7EEC-4A1F-876A-0E40E8990EC7") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("ABD98441-9BC8-4287-A881-622080DCDD31") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("4C6EDEA0-9039-49DB-9AB7-E4FA2AD780E4") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("A08369A3-D628-4BDC-A33F-9A8E7786D5F9") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("E2152EB6-467B-4D71-9E14-423741C6E9EF") /* Tournesol */, (8, $"ZDS{endOfZACode}{endOfZACode}"));

            result.Add(new Guid("BFDA3520-B8A9-4DBD-B003-A32972E6AB5B") /* Maïs en semences */, (9, $"ZMB{endOfZACode}{endOfZACode}"));
            result.Add(new Guid("B4947804-6D6F-4CDF-8ABF-C0D3E4A24309") /* Maïs en semences */, (9, $"ZMB{endOfZACode}{endOfZACode}"));

            return result;
        }

        /// <summary>
        /// Calcul du code attendu par Prophyl pour les traitements en fonction de son origine
        /// </summary>
        /// <param name="isForSeedTreatment">Indique si le traitement est sur semence</param>
        /// <param name="supplyKindId">La nature du produit</param>
        /// <returns>Le code attendu par Prophyl</returns>
        public static string ComputeTreatmentKindCode(bool isForSeedTreatment, int supplyKindId)
        {
            // Dans Prophyl, la nature et le produit sont 2 concepts distincts, un fongicide peut par exemple être un dérobé ou de la parcelle
            // Par contre, les enduitages, désherbants et régulateurs sont forcément indiqués sur la parcelle
            if (isForSeedTreatment)
                return "T1";
            else if (supplyKindId == (int)SupplyKinds.Fungicide)
                return "T21";
            else if (supplyKindId == (int)SupplyKinds.Generic || supplyKindId == (int)SupplyKinds.GenericWithNP)
                // Insecticide
                return "T22";
            else if (supplyKindId == (int)SupplyKinds.Corrector)
                return "T23";
            else
                // Tous les autres types de produit cas herbicide, anti-limace, etc.
                return "T24";
        }

        /// <summary>
        /// Calcul du code pour la dose en fonction de son unité
        /// </summary>
        /// <param name="supplyUnitKind">L'unité de dose</param>
        /// <returns>Le code attendu par Prophyl</returns>
        public static string ComputeDoseUnitSymbol(UnitKinds supplyUnitKind)
        {
            // None and Package both mean the product carries no dose, hence SANSDOSE; any other
            // unit falls through to AUTRE.
            if (supplyUnitKind == UnitKinds.Weight)
                return "KG/HA";
            else if (supplyUnitKind == UnitKinds.Volume)
                return "L/HA";
            else if (supplyUnitKind == UnitKinds.I)
                return "UNITE/HA";
            else if (supplyUnitKind == UnitKinds.None || supplyUnitKind == UnitKinds.Package)
                return "SANSDOSE"; // Produits sans dose
            else
                return "AUTRE"; // Produits utilisés avec une unité qui n'est pas une dose : G/HL, L/K, etc.
        }

        /// <summary>
        /// Ecriture dans le fichier trace d'une requête sur le service Prophyl
        /// </summary>
        /// <param name="userId">Identifiant de l'utilisateur</param>
        /// <param name="selectedPlotsCount">Nombre de parcelles sélectionnées</param>
        /// <param name="otherError">Erreur hors API (connexion, authentification serveur ou filtre - entre autres - qui empêche l'envoi d'arriver jusqu'au service)</param>
        /// <param name="result">Résultats reçus par l'API</param>
        public static void TraceProphyl(string userId, int selectedPlotsCount, string otherError, List<ProphylResult> result = null)
        {
            // One trace event per export; every property is written as a string.
            TraceEventParameters parameters = new TraceEventParameters();
            parameters.SetProperty("ProphylHarvestYear", $"{DefaultYearId}");
            parameters.SetProperty("ProphylUser", userId ?? "");

            parameters.SetProperty("ProphylSelectedPlotsCount", $"{selectedPlotsCount}");
            // Without API results nothing reached the service, so success is zero and the error is
            // the non-API one passed in.
            if (result == null)
            {
                parameters.SetProperty("ProphylSuccessPlotsCount", "0");
                parameters.SetProperty("ProphylErrors", otherError);
            }
            else
            {
                // A plot counts as successful when its result has no error code; with 3 results of
                // which 1 has an error, 2 is logged.
                var successfulPlotCount = result.Count(pr => !pr.Error.HasValue);
                parameters.SetProperty("ProphylSuccessPlotsCount", $"{successfulPlotCount}");

                var failedPlots = result.Where(pr => pr.Error.HasValue);
                // Only failed results are serialized, and an empty string is logged rather than
                // "[]" when none failed.
                parameters.SetProperty("ProphylErrors", failedPlots.Any() ? Lanlavik.PV.Common.JSONHelper.SerializeToString(failedPlots) : string.Empty);
            }

            Trace.TrackEvent("EXPORT_PROPHYL", parameters);
        }
    }
}
