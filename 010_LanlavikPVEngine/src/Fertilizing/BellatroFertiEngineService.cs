/*
 * Resolves the fertilization calculation method for a crop, department and soil kind, and
 * evaluates named ferti variables against input values held in a shared criteria dictionary. The
 * method lookup checks the FertiMethods cache first. Otherwise it queries the database, per
 * department when the domain language is fr and per country for any other language, then loads the
 * main formula code and caches a clone. GetVariableValue is the entry point for variables: it
 * resolves the method when none is set, sends known codes to dedicated calculations and every
 * other code to a reference table or group lookup, and returns its local connection to DalHelper
 * in a finally block. The organic fertilizer index, dose conversion and coefficient helpers turn
 * previous fertilizer records into numeric contributions and readable detail lines.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.Fertilizing
{
    public partial class BellatroFertiEngineService
    {
        private Guid _plotId;
        /// <summary>
        /// Current calculation method. MethodId, MethodCode and MainFormulaCode read through it
        /// with no null check, and GetFertiMainFormulaCode takes its MethodId for the formula
        /// lookup, so GetFertiMethod assigns it as soon as a matching row is read.
        /// </summary>
        private FertiMethod _fertiMethod;
        /// <summary>
        /// Input values keyed by criteria code, for example PreviousFertilizerDatas. This is shared
        /// state: calculations read from it, and GetFertilizerEquivCoeff overwrites the
        /// PreviousOrganicSupply entry, so the last value written stays visible to later lookups.
        /// </summary>
        private Dictionary<string, FertiEngineDataValue> _dictionaryCriteria;
        /// <summary>
        /// Crop and soil kind of the current context. Together with _dpt and _fertiElement they
        /// form the FertiMainFormulaParameters that GetVariableValue builds when the method still
        /// has to be resolved.
        /// </summary>
        private Guid _fertiCropId;
        private Guid _soilKindId;
        /// <summary>
        /// Five supply kinds grouped under the mineral name. readonly fixes only the reference; the
        /// contents of the List can still change.
        /// </summary>
        private readonly List<SupplyKinds> _mineralSupplyKinds = new List<SupplyKinds>
                                                         {
                                                             SupplyKinds.Nitrogenous,
                                                             SupplyKinds.Potash,
                                                             SupplyKinds.Magnesian,
                                                             SupplyKinds.Calcic,
                                                             SupplyKinds.Sodic
                                                         };
        private string _dpt;
        private FertiElements _fertiElement;
        /// <summary>
        /// Maps a (nullable Guid, string) pair to an int. KeyValuePair compares both members, so a
        /// null Guid and a set Guid with the same string are distinct keys.
        /// </summary>
        private Dictionary<KeyValuePair<Guid?, string>, int> _fertiVariableDescriptionIds;
        protected static readonly string outputDebugStringCategory = "Engine.Fertilizing.FertilizingEngine";

        #region internal reference datas

        private List<DefaultDatasByDprtAndSoilKind> _dptAndSoilKindReferenceDatas;
        private List<DefaultDatasByCrop> _mainCropReferenceDatas;
        private List<DefaultDatasByUndersownCrop> _undersownCropReferenceDatas;
        /// <summary>
        /// These lookup dictionaries are created in the parameterless constructor and cannot be
        /// reassigned afterwards. The chaining constructor runs that constructor first, so they
        /// exist before Init is called.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _fertiCropIdByCropId;
        private readonly Dictionary<Guid, string> _dprtCodeByCityId;
        private readonly Dictionary<int, CriteriaCollection> _criteriaCodesByFertiVariableDescriptionId;
        private readonly Dictionary<string, string> _queryByCriteriaCode;

        #endregion

        #region default criterias

        #region MineralIntakeDose

        /// <summary>
        /// Fixed list of 26 column names kept with the mineral intake dose criteria. Because it is
        /// static, every instance shares the same array.
        /// </summary>
        private static readonly string[] _calcIntakeDoseColumnNames = { "N1", "N2", "N3", "N4", "N5", "N6", "N7", "N8",
                                                                "Nublanc", "Soufre", "Magnesium", "Calcium", "MgRapide",
                                                                "NRapide", "Sodium", "Bore", "Chlore", "Cuivre",
                                                                "Fer", "Manganese", "LijBitter", "Molybdene", "Zinc",
                                                                "SeleniumH2", "SeleniumHO", "CalcicHydroLimestonePuree"
                                                              };

        #endregion

        #region OrganicIntakeDose

        /// <summary>
        /// Codes are stored as strings, so any comparison against these lists must use the string
        /// form, "18" and not 18.
        /// </summary>
        private static readonly List<string> _cornCodes = new List<string> { "18", "41", "51", "345" };
        private static readonly List<string> _stolenCodes = new List<string> { "24", "53", "74", "88", "111", "128", "150", "199", "225", "246", "262", "320", "324" };

        /// <summary>
        /// Maps each requested fertilizer id to its FertilizerTypeId in PV.Fertilizer, limited to
        /// the current domain. Ids with no row are absent from the result, and a null type column
        /// gives a null value. Dictionary.Add throws if the query returns the same FertilizerId
        /// twice.
        /// </summary>
        private static Dictionary<Guid, short?> GetFertilizerTypes(Connect connect, IEnumerable<Guid> fertilizerIds)
        {
            Dictionary<Guid, short?> result = new Dictionary<Guid, short?>();
            const string query = @"
SELECT FertilizerId, FertilizerTypeId
FROM PV.Fertilizer
WHERE DomainId = @DomainId AND FertilizerId IN (SELECT Id FROM @FertilizerIds);";

            using (SqlCommand cmd = connect.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // All ids go in one table-valued parameter, so the whole set is read in a single
                // round trip whatever its size.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerIds));
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid fertilizerId = SqlQueryService.GetGuidFromDataReader(reader, "FertilizerId");
                            short? fid = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "FertilizerTypeId");
                            result.Add(fertilizerId, fid);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sums over the records in the PreviousFertilizerDatas criterion. Each record adds its
        /// organic supply counts for the last three periods, weighted by the coefficient of its
        /// fertilizer type. Example: type 4 (coefficient 0.5) with counts 2, 1 and 0 adds
        /// (2+1+0)*0.5 = 1.5 to the index. detailsCalc stays null when there are no records;
        /// otherwise it gets five lines per record.
        /// </summary>
        private decimal CalcOrganicFertilizerIndex(Connect connect, out List<string> detailsCalc)
        {
            detailsCalc = null;

            decimal ze_OrganicFertilizerIndex = 0;

            // A missing key, a null entry or a null value all give an index of 0 and no details.
            if (!_dictionaryCriteria.ContainsKey("PreviousFertilizerDatas")
                || _dictionaryCriteria["PreviousFertilizerDatas"] == null
                || _dictionaryCriteria["PreviousFertilizerDatas"].Value == null)
                return ze_OrganicFertilizerIndex;

            PreviousFertilizerDataCollection fertilizerDatas = _dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection;
            if (!fertilizerDatas.Any())
                return ze_OrganicFertilizerIndex;

            // Capacity matches the five detail lines written for each record.
            detailsCalc = new List<string>(fertilizerDatas.Count * 5);

            // Types for all records are fetched in one query before the loop, not one query per
            // record.
            var fertilizerTypeIdDictionary = GetFertilizerTypes(connect, fertilizerDatas.Select(item => item.FertilizerId));
            int count = 1;

            foreach (var fertilizerData in fertilizerDatas)
            {
                decimal fertilizerTotalApport = 0;

                int nbApportsApproOrganiqP = 0;
                int nbApportsApproOrganiqAP = 0;
                int nbApportsApproOrganiqAAP = 0;
                short? fertilizerTypeId;
                // A fertilizer with no row, or with a null type, contributes 0 but still gets its
                // five detail lines. When the id is missing, TryGetValue leaves fertilizerTypeId
                // null, so the type line prints empty.
                if (fertilizerTypeIdDictionary.TryGetValue(fertilizerData.FertilizerId, out fertilizerTypeId) && fertilizerTypeId.HasValue)
                {
                    decimal fertiTypeCoeff = ComputeFertilizerTypeToCoefficient(fertilizerTypeId);
                    // Each missing count counts as 0, so only the counts that are present add to
                    // the sum.
                    if (fertilizerData.PreviousOrganicSupplyNumber.HasValue)
                        nbApportsApproOrganiqP = fertilizerData.PreviousOrganicSupplyNumber.Value;
                    if (fertilizerData.PenultimateOrganicSupplyNumber.HasValue)
                        nbApportsApproOrganiqAP = fertilizerData.PenultimateOrganicSupplyNumber.Value;
                    if (fertilizerData.AntePenultimateOrganicSupplyNumber.HasValue)
                        nbApportsApproOrganiqAAP = fertilizerData.AntePenultimateOrganicSupplyNumber.Value;

                    fertilizerTotalApport = (nbApportsApproOrganiqP + nbApportsApproOrganiqAP + nbApportsApproOrganiqAAP) * fertiTypeCoeff;
                }
                // Detail lines are numbered from 1, in record order.
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, "Apport n°" + count + " = " + fertilizerTotalApport));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - TypeReglementaireFertilisant = " + fertilizerTypeId));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - NbApportsApproOrganiq_Prec = " + nbApportsApproOrganiqP));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - NbApportsApproOrganiq_AntePrec = " + nbApportsApproOrganiqAP));
                detailsCalc.Add(string.Format(CultureInfo.InvariantCulture, " - NbApportsApproOrganiq_AntePenult = " + nbApportsApproOrganiqAAP));

                // Contributions add up across records with no cap; for example, records worth 1.5
                // and 2 give an index of 3.5.
                ze_OrganicFertilizerIndex += fertilizerTotalApport;
                count++;
            }

            return ze_OrganicFertilizerIndex;
        }

        /// <summary>
        /// Weight of a fertilizer type in the organic index: null gives 0, type 4 gives 0.5, type 5
        /// gives 0, and any other value gives 1.
        /// </summary>
        private static decimal ComputeFertilizerTypeToCoefficient(short? type)
        {
            if (!type.HasValue)
                return 0.0m;

            switch (type)
            {
                case 4:
                    return 0.5m;

                case 5:
                    return 0.0m;

                default:
                    return 1.0m;
            }
        }

        /// <summary>
        /// Divides the chosen dose by 100 for the Soil supply kind and by 1000 for any other kind.
        /// For example, a previous dose of 2500 gives 25 for Soil and 2.5 otherwise. Previous is
        /// tested first, so when both flags are set the previous dose wins; with neither flag set
        /// the result is 0. The chosen dose is read with .Value, so it must not be null.
        /// </summary>
        private static decimal GetConvertedDose(PreviousFertilizerData previousFertilizerData, ConvertedDoseInfoLevels convertedDoseInfoLevel)
        {
            decimal convertedDose = 0;
            if (previousFertilizerData.SupplyKindId == (int)Common.SupplyKinds.Soil)
            {
                if ((convertedDoseInfoLevel & ConvertedDoseInfoLevels.Previous) == ConvertedDoseInfoLevels.Previous)
                {
                    convertedDose = previousFertilizerData.PreviousDose.Value / 100;
                }
                else if ((convertedDoseInfoLevel & ConvertedDoseInfoLevels.Penultimate) == ConvertedDoseInfoLevels.Penultimate)
                {
                    convertedDose = previousFertilizerData.PenultimateDose.Value / 100;
                }
            }
            else
            {
                if ((convertedDoseInfoLevel & ConvertedDoseInfoLevels.Previous) == ConvertedDoseInfoLevels.Previous)
                {
                    convertedDose = previousFertilizerData.PreviousDose.Value / 1000;
                }
                else if ((convertedDoseInfoLevel & ConvertedDoseInfoLevels.Penultimate) == ConvertedDoseInfoLevels.Penultimate)
                {
                    convertedDose = previousFertilizerData.PenultimateDose.Value / 1000;
                }
            }
            return convertedDose;
        }

        /// <summary>
        /// Evaluates a variable for one previous fertilizer. It stores the fertilizer's
        /// FertiFertilizerId as the PreviousOrganicSupply criterion, then evaluates with that
        /// criterion alone. The dictionary entry stays after the call. A null result gives 0; any
        /// other value is converted with the invariant culture, so a value that is not numeric
        /// makes Convert.ToDecimal throw.
        /// </summary>
        private decimal GetFertilizerEquivCoeff(PreviousFertilizerData previousFertilizerData, string fertiVariableCode)
        {
            // Indexer assignment adds or replaces the entry, so after repeated calls only the
            // latest fertilizer is kept.
            _dictionaryCriteria["PreviousOrganicSupply"] = new FertiEngineDataValue
            {
                Id = previousFertilizerData.FertiFertilizerId,
                Value = previousFertilizerData.FertiFertilizerId
            };
            CriteriaCollection test = new CriteriaCollection
                                      {
                                          new Criteria
                                          {
                                              CriteriaCode = "PreviousOrganicSupply",
                                              CriteriaLocalCode = "ApproOrganiq_Prec"
                                          }
                                      };
            decimal var = 0;
            // Goes through the public overload, which passes no connection, so GetVariableValue
            // gets its own connection from DalHelper.
            object valeur = GetVariableValue(fertiVariableCode, test);
            if (valeur != null)
            {
                var = Convert.ToDecimal(valeur, CultureInfo.InvariantCulture);
            }
            return var;
        }


        /// <summary>
        /// Same as GetNullableContentFertilizer, except that a missing content becomes 0, so
        /// callers can add results without null checks.
        /// </summary>
        private static decimal GetContentFertilizer(Connect connectLocal, FertiElements fertiElement,
                                                  PreviousFertilizerData previousFertilizerData, Guid harvestYearId)
        {
            decimal? contentFertilizer = GetNullableContentFertilizer(connectLocal, fertiElement, previousFertilizerData, harvestYearId);
            return contentFertilizer ?? 0;
        }

        #endregion

        #endregion

        /// <summary>
        /// These properties read through _fertiMethod with no null check, so a method object must
        /// be assigned before they are used.
        /// </summary>
        public Guid? MethodId
        {
            get { return _fertiMethod.MethodId; }
        }

        public string MethodCode
        {
            get { return _fertiMethod.MethodCode; }
        }

        public string MainFormulaCode
        {
            get { return _fertiMethod.MainFormulaCode; }
        }

        /// <summary>
        /// Cache of resolved methods, holding one clone per parameter set found in the database.
        /// SearchFertiMethod creates it on first use.
        /// </summary>
        public FertiMethodCollection FertiMethods { get; private set; }

        #region Constructor

        /// <summary>
        /// Chains to the parameterless constructor first, so the dictionaries exist before Init
        /// runs.
        /// </summary>
        public BellatroFertiEngineService(FertiEngineDataIn fertiEngineDataIn, FertiElements fertiElement)
            : this()
        {
            _fertiMethod = null;
            Init(fertiEngineDataIn, fertiElement);
        }

        public BellatroFertiEngineService()
        {
            _dictionaryCriteria = new Dictionary<string, FertiEngineDataValue>();
            _fertiCropIdByCropId = new Dictionary<Guid, Guid>();
            _dprtCodeByCityId = new Dictionary<Guid, string>();
            _criteriaCodesByFertiVariableDescriptionId = new Dictionary<int, CriteriaCollection>();
            _queryByCriteriaCode = new Dictionary<string, string>();
        }

        #endregion

        /// <summary>
        /// Resolves the method for the given element from the crop, department and soil kind stored
        /// on this instance, passing no connection.
        /// </summary>
        public FertiMethod GetFertiMethod(FertiElements fertiElement)
        {
            FertiMainFormulaParameters fertiMainFormulaParameters = new FertiMainFormulaParameters
            {
                FertiElement = fertiElement,
                FertiCropId = _fertiCropId,
                Department = _dpt,
                SoilKindId = _soilKindId,
            };

            return GetFertiMethod(fertiMainFormulaParameters, null);
        }

        /// <summary>
        /// Returns the cached method for these parameters when one exists. Otherwise it queries the
        /// database and keeps the last matching row. When several rows match, it narrows to the
        /// method specific to the soil kind, then loads the main formula code and caches a clone.
        /// When nothing matches, the returned method has no MethodId, is not cached, and
        /// _fertiMethod is left unchanged.
        /// </summary>
        public FertiMethod GetFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters, Connect connect)
        {

            FertiMethod result = SearchFertiMethod(fertiMainFormulaParameters);
            if (result != null)
                return result;

            // The new method keeps the request parameters, so later SearchFertiMethod calls can
            // match its cached clone.
            result = new FertiMethod { FertiMethodParameters = fertiMainFormulaParameters };
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Takes the part of the domain culture name after the first hyphen, e.g. fr-FR
                // gives FR. The same value is sent as @CountryCode. A culture name with no hyphen
                // makes the index throw.
                string language = PVContextService.GetLanlavikDomainLanguage().Value.Name.Split('-')[1];
                string query;

                // For fr, the department code is matched through the two region levels up to the
                // country; for any other language, only the country is matched.
                if (language.Equals("fr", StringComparison.InvariantCultureIgnoreCase))
                {
                    query = @"SELECT FM.Id AS FertiMethodId, FM.Code as FertiMethodCode
FROM PV.FertiMethod FM
	INNER JOIN PV.FertiMethod_Crop_Loc_SoilKind FMCLSK ON (FM.Id = FMCLSK.FertiMethodId AND FMCLSK.DomainId = FM.DomainId)
    INNER JOIN PV.RegionLevel2 RL2 ON (RL2.LocationId = FMCLSK.LocationId AND RL2.DomainId = FM.DomainId)
	INNER JOIN PV_System.RegionLevel1 RL1 ON (RL1.LocationId = RL2.RegionLevel1LocationId AND RL1.DomainId = RL2.DomainId)
	INNER JOIN PV_System.Country CountryRL2 ON (CountryRL2.LocationId = RL1.CountryLocationId AND CountryRL2.DomainId = RL1.DomainId)
WHERE FM.FertiElementId = @FertiElementId
    AND FMCLSK.FertiCropId = @FertiCropId
    AND RL2.Code = @DptCode AND CountryRL2.Code = @CountryCode
    AND FMCLSK.SoilKindId IN (@SoilKindId1, @SoilKindId2)
    AND FM.DomainId = @LanlavikDomainId";
                }
                else
                {
                    query = @"
SELECT FM.Id AS FertiMethodId, FM.Code as FertiMethodCode
FROM PV.FertiMethod FM
	INNER JOIN PV.FertiMethod_Crop_Loc_SoilKind FMCLSK ON (FM.Id = FMCLSK.FertiMethodId AND FMCLSK.DomainId = FM.DomainId)
	INNER JOIN PV_System.Country CountryC ON (CountryC.LocationId = FMCLSK.LocationId AND CountryC.DomainId = FMCLSK.DomainId)
WHERE FM.FertiElementId = @FertiElementId
    AND FMCLSK.FertiCropId = @FertiCropId
    AND CountryC.Code = @CountryCode
    AND FMCLSK.SoilKindId IN (@SoilKindId1, @SoilKindId2)
    AND FM.DomainId = @LanlavikDomainId";
                }
                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    // The element enum is turned into its stored data value and parsed as an int
                    // with the invariant culture; a value that is not numeric throws
                    // FormatException.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", int.Parse(EnumHelper.GetDataValue(fertiMainFormulaParameters.FertiElement), CultureInfo.InvariantCulture)));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiCropId", fertiMainFormulaParameters.FertiCropId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@DptCode", fertiMainFormulaParameters.Department, false));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", language, false));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The first pass accepts rows for the given soil kind or for Guid.Empty. With
                    // a null soil kind, both parameters are Guid.Empty.
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId1", fertiMainFormulaParameters.SoilKindId ?? Guid.Empty));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId2", Guid.Empty));

                    List<Guid> methods = new List<Guid>(1);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Each row overwrites result, so after the loop it holds the last row
                        // read. _fertiMethod is set here because GetFertiMainFormulaCode below
                        // reads MethodId from it.
                        while (reader.Read())
                        {
                            methods.Add(SqlQueryService.GetGuidFromDataReader(reader, "FertiMethodId"));
                            result.MethodId = SqlQueryService.GetGuidFromDataReader(reader, "FertiMethodId");
                            result.MethodCode = SqlQueryService.GetStringFromDataReader(reader, "FertiMethodCode");
                            _fertiMethod = result;
                        }
                    }

                    if (methods.Count > 1) // If several methods match, we keep the one specific to the soil kind
                    {
                        // The second pass sets both parameters to the requested soil kind, so
                        // Guid.Empty rows drop out. If this pass returns nothing, result keeps the
                        // last row of the first pass.
                        cmd.Parameters.Remove(cmd.Parameters["@SoilKindId1"]);
                        cmd.Parameters.Remove(cmd.Parameters["@SoilKindId2"]);
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId1", fertiMainFormulaParameters.SoilKindId ?? Guid.Empty));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId2", fertiMainFormulaParameters.SoilKindId ?? Guid.Empty));
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result.MethodId = SqlQueryService.GetGuidFromDataReader(reader, "FertiMethodId");
                                result.MethodCode = SqlQueryService.GetStringFromDataReader(reader, "FertiMethodCode");
                                _fertiMethod = result;
                            }
                        }
                    }

                    // Only a method that was found gets its formula code and enters the cache. A
                    // clone, not result itself, is what gets stored.
                    if (methods.Count > 0)
                    {
                        result.MainFormulaCode = GetFertiMainFormulaCode(fertiMainFormulaParameters, connectLocal).MainFormulaCode;
                        FertiMethod clone = result.Clone();
                        FertiMethods.Add(clone);
                    }
                }
            }
            finally
            {
                // Runs even when a query throws, so the local connection is handed back to
                // DalHelper in every case.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return result;
        }

        /// <summary>
        /// Finds a cached method whose element, department, crop and soil kind all equal the
        /// request; object.Equals treats two nulls as equal. This method also creates the cache on
        /// first use, which GetFertiMainFormulaCode needs because it reads FertiMethods without a
        /// null check.
        /// </summary>
        private FertiMethod SearchFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters)
        {
            if (FertiMethods == null)
                FertiMethods = new FertiMethodCollection();

            return FertiMethods.FirstOrDefault(item =>
                    item.FertiMethodParameters.FertiElement == fertiMainFormulaParameters.FertiElement &&
                    Equals(item.FertiMethodParameters.Department, fertiMainFormulaParameters.Department) &&
                    Equals(item.FertiMethodParameters.FertiCropId, fertiMainFormulaParameters.FertiCropId) &&
                    Equals(item.FertiMethodParameters.SoilKindId, fertiMainFormulaParameters.SoilKindId));
        }

        /// <summary>
        /// Returns the cached method for these parameters when it already has a main formula code.
        /// Otherwise it reads, for the engine's current MethodId, the code of the variable flagged
        /// IsMainFertiVar. That code and MethodId are stored on the cached entry, or on a new
        /// method built from the parameters. A null soil kind is first replaced by Guid.Empty on
        /// the caller's own object. A newly built method is not added to the cache here.
        /// </summary>
        public FertiMethod GetFertiMainFormulaCode(FertiMainFormulaParameters fertiMainFormulaParameters, Connect connect)
        {
            if (fertiMainFormulaParameters.SoilKindId == null)
                fertiMainFormulaParameters.SoilKindId = Guid.Empty;

            // Throws unless a method has already been resolved for this engine.
            if (MethodId.IsNullOrEmpty())
                throw new NotSupportedException("FertiEngine must be initialized before use");

            FertiMethod finalResult = FertiMethods.FirstOrDefault(item =>
                    item.FertiMethodParameters.FertiElement == fertiMainFormulaParameters.FertiElement &&
                    Equals(item.FertiMethodParameters.Department, fertiMainFormulaParameters.Department) &&
                    Equals(item.FertiMethodParameters.FertiCropId, fertiMainFormulaParameters.FertiCropId) &&
                    Equals(item.FertiMethodParameters.SoilKindId, fertiMainFormulaParameters.SoilKindId));

            // A cached entry with no formula code is reused below and completed in place.
            if (finalResult != null && !string.IsNullOrEmpty(finalResult.MainFormulaCode))
                return finalResult;

            if (!MethodId.IsNullOrEmpty())
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    const string query = @"SELECT FVD.Code
FROM PV_System.FertiVariableDescription FVD 
	INNER JOIN PV.FertiVarDescChosen FVDC ON FVD.Id = FVDC.FertiVariableDescriptionId AND FVDC.DomainId = FVD.DomainId
	INNER JOIN PV_System.FertiVariable FV ON FVD.FertiVariableId = FV.Id AND FV.DomainId = FVD.DomainId
WHERE FVD.DomainId = @LanlavikDomainId
	AND FVDC.FertiMethodId = @FertiMethodId
	AND FV.IsMainFertiVar = 1;";


                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiMethodId", MethodId.Value));
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // ExecuteScalar returns the first column of the first row, so only one
                        // code is kept when several match, and null comes back when none does.
                        string mainFormulaCode = (string)cmd.ExecuteScalar();

                        if (finalResult == null)
                        {
                            finalResult = new FertiMethod { FertiMethodParameters = fertiMainFormulaParameters };
                        }

                        finalResult.MainFormulaCode = mainFormulaCode;
                        // The id comes from the engine's current method, not from the parameters
                        // used for matching.
                        finalResult.MethodId = MethodId.Value;
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return finalResult;
        }

        /// <summary>
        /// The public overloads pass no connection. This one returns the criteria results and
        /// calculation details; the two-argument one discards them.
        /// </summary>
        public object GetVariableValue(string fertiVariableCode, CriteriaCollection criteriaCodes, out Dictionary<string, string> criteriaResults, out List<string> detailsCalc)
        {
            return GetVariableValue(fertiVariableCode, criteriaCodes, null, out criteriaResults, out detailsCalc);
        }

        public object GetVariableValue(string fertiVariableCode, CriteriaCollection criteriaCodes)
        {
            Dictionary<string, string> criteriaResults;
            List<string> detailsCalc;
            return GetVariableValue(fertiVariableCode, criteriaCodes, null, out criteriaResults, out detailsCalc);
        }

        /// <summary>
        /// Resolves the method first when none is set, using the instance state, then dispatches on
        /// the variable code. Dedicated calculations handle the listed codes, and every other code
        /// goes to the reference table or group lookup. Only that lookup sets criteriaResults, and
        /// detailsCalc stays null for calculations that do not produce it.
        /// </summary>
        private object GetVariableValue(string fertiVariableCode, CriteriaCollection criteriaCodes, Connect connect, out Dictionary<string, string> criteriaResults, out List<string> detailsCalc)
        {
            criteriaResults = null;
            detailsCalc = null;

            object result = null;
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Resolving here keeps the method lookup on the same local connection as the
                // calculation that follows.
                if (MethodId.IsNullOrEmpty())
                {
                    FertiMainFormulaParameters fertiMainFormulaParameters = new FertiMainFormulaParameters
                    {
                        FertiElement = _fertiElement,
                        FertiCropId = _fertiCropId,
                        Department = _dpt,
                        SoilKindId = _soilKindId,
                    };

                    _fertiMethod = GetFertiMethod(fertiMainFormulaParameters, connectLocal);
                }

                switch (fertiVariableCode)
                {
                    case "OrganicIntakeDose":
                        result = CalcOrganicIntakeDose(out detailsCalc);
                        break;
                    case "MineralIntakeDose":
                        result = CalcMineralIntakeDose(out detailsCalc);
                        break;
                    case "PreviousOrganicIntakeDose":
                        result = CalcPreviousOrganicIntakeDose(connectLocal, out detailsCalc);
                        break;
                    case "OrganicsContributionRemainsAfterWinter":
                        result = CalcOrganicsContributionRemainsAfterWinter(connectLocal);
                        break;
                    case "PrevOrgMatterIntakeEffect":
                        result = CalcPrevOrgMatterIntakeEffect(connectLocal, out detailsCalc);
                        break;
                    case "P2O5PreviousEffectiveIntake":
                        result = CalcP2O5PreviousEffectiveIntake(connectLocal, out detailsCalc);
                        break;
                    case "P2O5PenultimateEffectiveIntake":
                        result = CalcP2O5PenultimateEffectiveIntake(connectLocal, out detailsCalc);
                        break;
                    case "K2OPreviousEffectiveIntake":
                        result = CalcK2OPreviousEffectiveIntake(connectLocal, out detailsCalc);
                        break;
                    case "K2OPenultimateEffectiveIntake":
                        result = CalcK2OPenultimateEffectiveIntake(connectLocal, out detailsCalc);
                        break;
                    case "AutumnOrganicIntakeDose":
                        result = CalcAutumnOrganicIntakeDose(connectLocal);
                        break;
                    case "RecentOrgMatterIntake":
                        result = CalcRecentOrgMatterIntake(connectLocal);
                        break;
                    case "MgPreviousEffectiveIntake":
                        result = CalcMgPreviousEffectiveIntakee(connectLocal, out detailsCalc);
                        break;
                    case "MgPenultimateEffectiveIntake":
                        result = CalcMgPenultimateEffectiveIntake(connectLocal, out detailsCalc);
                        break;
                    case "AntePenultimateEffectiveIntake":
                        // The period is passed as a number: 3 for the ante-penultimate code, 4 for
                        // the pre-ante-penultimate code.
                        result = CalcIntakeCIPSecondaryandMainPlot(3, connectLocal, out detailsCalc);
                        break;
                    case "PreAntePenultimateEffectiveIntake":
                        result = CalcIntakeCIPSecondaryandMainPlot(4, connectLocal, out detailsCalc);
                        break;
                    case "NEffIntakeSinceTwoYears":
                        result = CalcNEffectiveIntakeSinceTwoYears(connectLocal, out detailsCalc);
                        break;
                    case "NoteOrgMatterIntake":
                        result = CalcNoteOrgMatterIntake(connectLocal, out detailsCalc);
                        break;
                    case "NeutralizingValueReport":
                        result = CalcNeutralizingValueReport(1, connectLocal, out detailsCalc);
                        break;
                    case "BasicAmendmentSinceAnalysis":
                        // One calculation serves both amendment codes; true selects the
                        // since-analysis code and false the previous-and-penultimate code.
                        result = CalcAnalysisBasicAmendment(true, out detailsCalc);
                        break;
                    case "BasicAmendmentPrevAndPenult":
                        result = CalcAnalysisBasicAmendment(false, out detailsCalc);
                        break;
                    case "HasSecondaryInStolenFromCorn":
                        // One calculation serves both corn codes, told apart by the boolean: true
                        // for the current code, false for the Prev code.
                        result = CalcHasSecondaryInStolenFromCorn(true, connectLocal, out detailsCalc);
                        break;
                    case "HasPrevSecondaryInStolenFromCorn":
                        result = CalcHasSecondaryInStolenFromCorn(false, connectLocal, out detailsCalc);
                        break;
                    case "OrganicFertilizerIndex":
                        result = CalcOrganicFertilizerIndex(connectLocal, out detailsCalc);
                        break;
                    case "HasSecondaryInStolenWithKFert":
                        // One calculation serves both codes, told apart by the element: Potash for
                        // the K code, Phosphate for the P code.
                        result = CalcHasSecondaryInStolenWithElementFerti(FertiElements.Potash, connectLocal, out detailsCalc);
                        break;
                    case "HasSecondaryInStolenWithPFert":
                        result = CalcHasSecondaryInStolenWithElementFerti(FertiElements.Phosphate, connectLocal, out detailsCalc);
                        break;

                    default:
                        // Any code not listed above reaches this branch, including a misspelled
                        // one, so an unknown code is looked up as a reference variable rather than
                        // rejected.
                        result = GetValueOfReferenceTableOrGroup(fertiVariableCode, criteriaCodes, connectLocal, out criteriaResults);
                        break;
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return result;
        }
    }
}
