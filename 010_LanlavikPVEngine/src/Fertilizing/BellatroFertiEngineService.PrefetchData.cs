/*
 * Loads and caches the data the fertilizing engine reads during a calculation. Init resets the
 * per-calculation state and resolves the crop's computation method. Only when a method is found
 * does it copy every non-null input value into _dictionaryCriteria, keyed by property name; values
 * added before Init are cleared. AddCriteria adds further values without overwriting existing
 * ones. PrefetchData reads reference values by department and soil kind, by crop and by undersown
 * crop, keeps each lookup in per-id instance lists so repeat calls skip the database, and merges
 * them into the same dictionary. GetQueries builds runnable SQL per criteria code and caches it,
 * and the Add...CriteriaParameter helpers bind dictionary values to a command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Fertilizing
{
  public partial class BellatroFertiEngineService
  {
    /// <summary>
    /// Returns a runnable query for each requested criteria code. Codes already in
    /// _queryByCriteriaCode are served from that cache, and all the others are fetched together in
    /// one database round trip.
    /// </summary>
    private Dictionary<string, string> GetQueries(
      CriteriaCollection criteriaCodes,
      Connect connect)
    {
      Dictionary<string, string> queriesBycriteriaCode = new Dictionary<string, string>();
      // A null or empty collection yields an empty dictionary without touching the database. A
      // code repeated in the input makes Dictionary.Add throw.
      if (criteriaCodes.IsNullOrEmpty())
        return queriesBycriteriaCode;
      // Collects the cache misses so the database is queried once for all of them rather than once
      // per code.
      List<string> unknownCriteriaCodes = new List<string>();
      foreach (string criteriaCode in criteriaCodes.Select(c => c.CriteriaCode))
      {
        if (_queryByCriteriaCode.ContainsKey(criteriaCode))
          queriesBycriteriaCode.Add(criteriaCode, _queryByCriteriaCode[criteriaCode]);
        else
          unknownCriteriaCodes.Add(criteriaCode);
      }
      // When every code was cached, no connection is opened.
      if (unknownCriteriaCodes.IsEmpty())
        return queriesBycriteriaCode;
      Connect connectLocal = null;
      try
      {
        // The finally block pairs with this call so the local connection is released even when the
        // command or reader throws.
        connectLocal = DalHelper.GetConnectLocal(connect);
        string cmdText = "SELECT FDCQ.Query,\r\n    FDC.Code,\r\n    FDC.QueryParameter1,\r\n    FDC.QueryParameter2,\r\n    FDC.QueryParameter3\r\nFROM PV_System.FertiDataCriteria FDC\r\n    INNER JOIN PV_System.FertiDataCriteriaQuery FDCQ ON (FDCQ.Code = FDC.FertiDataCriteriaQueryCode AND FDCQ.DomainId = FDC.DomainId)\r\nWHERE FDC.DomainId = @DomainId \r\n    AND FDC.Code IN (SELECT Code FROM @CriteriaCodes);";
        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(cmdText))
        {
          // Passes the missing codes as a table-valued parameter, which the IN (SELECT Code FROM
          // @CriteriaCodes) clause reads.
          sqlCommand.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CriteriaCodes", unknownCriteriaCodes));
          sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
          using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
          {
            while (sqlDataReader.Read())
            {
              string query = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Query");
              string stringFromDataReader = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
              // A criteria row with no query text is only traced. Its code is left out of both the
              // result and the cache, so it is looked up again on every call. Codes with no
              // matching row are also absent from the result.
              if (query.IsNullOrEmpty())
              {
                TraceEventParameters parameter = new TraceEventParameters();
                parameter.SetProperty("CriteriaCode", stringFromDataReader);
                parameter.SetProperty("CallStack", CommonRule.GetPVCallStack());
                Trace.TrackEvent("PV.BellatroFertiEngineService.GetQueries", parameter);
              }
              else
              {
                string dataReader1 = SqlQueryService.GetStringFromDataReader(sqlDataReader, "QueryParameter1");
                string dataReader2 = SqlQueryService.GetStringFromDataReader(sqlDataReader, "QueryParameter2");
                string dataReader3 = SqlQueryService.GetStringFromDataReader(sqlDataReader, "QueryParameter3");
                // Substitutes the three stored parameter values textually into the template,
                // before the column prefix is parsed.
                query = query.Replace("@QueryParameter1", dataReader1);
                query = query.Replace("@QueryParameter2", dataReader2);
                query = query.Replace("@QueryParameter3", dataReader3);
                // Reads the "[codeColumn;idColumn]" prefix. For "[X;Y]SELECT * FROM T",
                // IndexOf('[') is 0 and IndexOf(']') is 4, so Substring(1, 3) gives "X;Y" and the
                // split gives ["X", "Y"].
                string[] strArray = query.Substring(query.IndexOf('[') + 1, query.IndexOf(']') - 1).Split(';');
                // Every '*' becomes "X AS Code, Y AS Id". The prefix is then cut at the ']'
                // position taken from the text before replacement, so the example ends as "SELECT
                // X AS Code, Y AS Id FROM T".
                query = query.Replace("*", string.Format(CultureInfo.InvariantCulture, "{0} AS Code, {1} AS Id", strArray[0], strArray[1])).Substring(query.IndexOf(']') + 1);
                // Inlines the criteria code as a quoted literal wherever the template refers to
                // it.
                if (query.Contains("@FertiDataCriteriaCode"))
                  query = query.Replace("@FertiDataCriteriaCode", "'" + stringFromDataReader + "'");
                // Caches the final text so later calls for this code skip the database.
                _queryByCriteriaCode.Add(stringFromDataReader, query);
                queriesBycriteriaCode.Add(stringFromDataReader, query);
              }
            }
            // Returning from inside the using and try blocks still disposes the reader and command
            // and runs the finally block.
            return queriesBycriteriaCode;
          }
        }
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, connect);
      }
    }

    /// <summary>
    /// Adds a string parameter only when the target query declares parameterName. A missing key or
    /// a non-string Value binds null.
    /// </summary>
    private void AddStringCriteriaParameter(
      SqlCommand command,
      List<string> criteriaParameters,
      string parameterName,
      string keyName)
    {
      if (!criteriaParameters.Contains(parameterName))
        return;
      command.Parameters.Add(SqlQueryService.CreateStringParameter(parameterName, _dictionaryCriteria.ContainsKey(keyName) ? _dictionaryCriteria[keyName].Value as string : null, false));
    }

    /// <summary>
    /// Same gate as the string helper. A missing key, or a Value that is not a boxed decimal, binds
    /// a null decimal.
    /// </summary>
    private void AddNullableDecimalCriteriaParameter(
      SqlCommand command,
      List<string> criteriaParameters,
      string parameterName,
      string keyName)
    {
      if (!criteriaParameters.Contains(parameterName))
        return;
      SqlParameterCollection parameters = command.Parameters;
      decimal? customCriteriaValue = _dictionaryCriteria.ContainsKey(keyName) ? _dictionaryCriteria[keyName].Value as decimal? : null;
      SqlParameter nullableDecimalParameter = SqlQueryService.CreateNullableDecimalParameter(parameterName, customCriteriaValue);
      parameters.Add(nullableDecimalParameter);
    }

    /// <summary>
    /// Binds a Guid from either the entry's Value or its Id, only when the query declares
    /// parameterName.
    /// </summary>
    private void AddNullableGuidCriteriaParameter(
      SqlCommand command,
      List<string> criteriaParameters,
      string parameterName,
      string keyName)
    {
      if (!criteriaParameters.Contains(parameterName))
        return;
      Guid? customCriteriaValue = null;
      // A boxed Guid in Value wins. Otherwise, including a null Value, the entry's Id is used, so
      // reference entries can be bound by their identifier.
      if (_dictionaryCriteria.ContainsKey(keyName))
        customCriteriaValue = !(_dictionaryCriteria[keyName].Value is Guid?) ? _dictionaryCriteria[keyName].Id : _dictionaryCriteria[keyName].Value as Guid?;
      command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(parameterName, customCriteriaValue));
    }

    /// <summary>
    /// Binds Value as a nullable date. A missing key or a non-DateTime Value binds null.
    /// </summary>
    private void AddNullableDateCriteriaParameter(
      SqlCommand command,
      List<string> criteriaParameters,
      string parameterName,
      string keyName)
    {
      if (!criteriaParameters.Contains(parameterName))
        return;
      SqlParameterCollection parameters = command.Parameters;
      DateTime? customCriteriaValue = _dictionaryCriteria.ContainsKey(keyName) ? _dictionaryCriteria[keyName].Value as DateTime? : null;
      parameters.Add(SqlQueryService.CreateNullableDateParameter(parameterName, customCriteriaValue));
    }

    /// <summary>
    /// Binds Value as a nullable int, optionally shifted down by substractValue.
    /// </summary>
    private void AddNullableIntCriteriaParameter(
      SqlCommand command,
      List<string> criteriaParameters,
      string parameterName,
      string keyName,
      int substractValue = 0)
    {
      if (!criteriaParameters.Contains(parameterName))
        return;
      SqlParameterCollection parameters = command.Parameters;
      int? nullable1;
      int? nullable2;
      if (!_dictionaryCriteria.ContainsKey(keyName))
      {
        nullable1 = null;
        nullable2 = nullable1;
      }
      else
      {
        nullable1 = _dictionaryCriteria[keyName].Value as int?;
        // Example: a Value of 2024 with substractValue 1 binds 2023. A missing key or a non-int
        // Value binds null, and the subtraction is then skipped.
        nullable2 = nullable1.HasValue ? new int?(nullable1.GetValueOrDefault() - substractValue) : null;
      }
      parameters.Add(SqlQueryService.CreateNullableIntParameter(parameterName, nullable2));
    }

    /// <summary>
    /// Prepares the service for one plot and element. It must run before AddCriteria and
    /// PrefetchData, since it clears the criteria dictionary they fill.
    /// </summary>
    public void Init(
      FertiEngineDataIn fertiEngineDataIn,
      FertiElements fertiElement)
    {
      // Resets the method first so an early exit below leaves an empty method rather than the
      // previous plot's.
      _fertiMethod = new FertiMethod()
      {
        MethodId = Guid.Empty,
        MethodCode = string.Empty,
        MainFormulaCode = string.Empty,
        FertiMethodParameters = null
      };
      _dictionaryCriteria.Clear();
      // PlotDataValue.Id must have a value. Reading .Value on an empty Nullable throws
      // InvalidOperationException.
      _plotId = fertiEngineDataIn.PlotDataValue.Id.Value;
      _fertiElement = fertiElement;
      // A missing soil kind becomes Guid.Empty instead of null for the method lookup.
      _soilKindId = !fertiEngineDataIn.SoilKind.Id.HasValue ? Guid.Empty : fertiEngineDataIn.SoilKind.Id.Value;
      // FERTI : Robustesse -- Vérification de la culture et du département qui doivent avoir une valeur non nulle --
      if (fertiEngineDataIn.CropDataValue.Value != null && fertiEngineDataIn.CityDataValue.Value != null)
      {
        // On récupère le département en fonction de la commune sélectionnée dans la livraison
        GetFertiCropIdDpt((Guid)fertiEngineDataIn.CropDataValue.Value, (Guid)fertiEngineDataIn.CityDataValue.Value, null);
        // On récupère la méthode de calcul en cours
        FertiMainFormulaParameters mainFormulaParams = new FertiMainFormulaParameters
        {
          FertiElement = _fertiElement,
          FertiCropId = _fertiCropId,
          Department = _dpt,
          SoilKindId = _soilKindId
        };
        // _fertiCropId and _dpt are read here after GetFertiCropIdDpt. Without a crop id, the
        // method keeps no MethodId, and the check below then stops Init.
        if (!GuidHelper.IsNullOrEmpty(_fertiCropId))
          _fertiMethod = GetFertiMethod(mainFormulaParams, null);
        else
          _fertiMethod = new FertiMethod()
          {
            MainFormulaCode = string.Empty,
            FertiMethodParameters = null
          };
      }
      else
      {
        _fertiMethod = new FertiMethod()
        {
          MainFormulaCode = string.Empty,
          FertiMethodParameters = null
        };
      }
      // Without a resolved method the criteria dictionary stays empty, so no input values are
      // exposed to the engine.
      if (GuidHelper.IsNullOrEmpty(_fertiMethod.MethodId))
        return;
      // Copies each non-null property of the input, keyed by its property name. These are the
      // keyName values the parameter helpers look up.
      foreach (PropertyInfo property in typeof (FertiEngineDataIn).GetProperties())
      {
        object obj = property.GetValue(fertiEngineDataIn);
        // Every non-null property must be a FertiEngineDataValue, or this cast throws
        // InvalidCastException.
        if (obj != null)
          _dictionaryCriteria.Add(property.Name, (FertiEngineDataValue) obj);
      }
    }

    /// <summary>
    /// Adds a single criterion by code. The first value stored for a code wins.
    /// </summary>
    public void AddCriteria(string fertiVariableCode, object value)
    {
      FertiEngineDataValue engineDataValue;
      // An existing entry, from Init or an earlier call, is left untouched and the new value is
      // dropped.
      if (_dictionaryCriteria.TryGetValue(fertiVariableCode, out engineDataValue))
        return;
      engineDataValue = new FertiEngineDataValue()
      {
        Value = value
      };
      _dictionaryCriteria.Add(fertiVariableCode, engineDataValue);
    }

    /// <summary>
    /// Gathers reference values for the input's department and soil kind, crop and undersown crop.
    /// It returns only those values and also merges them into _dictionaryCriteria.
    /// </summary>
    public Dictionary<string, FertiEngineDataValue> PrefetchData(
      FertiEngineData fertiEngineData,
      Connect connect = null)
    {
      ParameterHelper.CheckNullParameter(fertiEngineData, nameof (fertiEngineData));
      Dictionary<string, FertiEngineDataValue> results = new Dictionary<string, FertiEngineDataValue>();
      // With no input data nothing is read, and the criteria dictionary is not touched.
      if (fertiEngineData.FertiEngineDataIn == null)
        return results;
      // The three reads share one scope, whose option is derived from whether a connection was
      // supplied.
      using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        PrefetchDataByDptAndSoilKind(fertiEngineData, connect, results);
        // This query is shared by the crop and undersown-crop reads. It matches rows keyed on
        // CriteriaValue1 alone, with no second criterion, and is limited to the codes passed in
        // @Codes.
        string query = "  SELECT FV.Code AS Code, FRD.ReferenceValue AS ReferenceValue\r\nFROM PV.FertiReferenceData FRD\r\n    INNER JOIN PV_System.FertiVariableDescription FVD ON (FVD.Id = FRD.FertiVariableDescriptionId AND FVD.DomainId = @LanlavikDomainId)\r\n    INNER JOIN PV_System.FertiVariable FV ON (FV.Id = FVD.FertiVariableId AND FV.DomainId = @LanlavikDomainId)\r\nWHERE FRD.DomainId = @LanlavikDomainId\r\n    AND FRD.CriteriaValue1 = @CriteriaValue1\r\n    AND FRD.CriteriaValue2 IS NULL\r\n    AND FV.Code IN (SELECT Code FROM @Codes);";
        PrefetchDataByCrop(query, fertiEngineData, connect, results);
        PrefetchDataByUndersownCrop(query, fertiEngineData, connect, results);
      }
      // Builds a new dictionary with existing entries first. Union removes only identical
      // key-value pairs, so a key present on both sides with a different value reaches
      // ToDictionary, which throws on the duplicate key.
      _dictionaryCriteria = _dictionaryCriteria.Union(results).ToDictionary<KeyValuePair<string, FertiEngineDataValue>, string, FertiEngineDataValue>(item => item.Key, item => item.Value);
      return results;
    }

    /// <summary>
    /// Adds reference values keyed by department (CriteriaValue1) and soil kind (CriteriaValue2),
    /// with the cache keyed by that pair of ids.
    /// </summary>
    private void PrefetchDataByDptAndSoilKind(
      FertiEngineData fertiEngineData,
      Connect connect,
      Dictionary<string, FertiEngineDataValue> results)
    {
      // Both ids are required. A null Department or SoilKind, or a null Id on either, skips this
      // source.
      if (fertiEngineData.FertiEngineDataIn.Department?.Id.HasValue != true || fertiEngineData.FertiEngineDataIn.SoilKind?.Id.HasValue != true)
        return;
      if (_dptAndSoilKindReferenceDatas == null)
        _dptAndSoilKindReferenceDatas = new List<DefaultDatasByDprtAndSoilKind>();
      Guid? id1 = fertiEngineData.FertiEngineDataIn.Department.Id;
      Guid? id2 = fertiEngineData.FertiEngineDataIn.SoilKind.Id;
      // A cache hit copies the stored entries into results without touching the database. The same
      // FertiEngineDataValue instances are shared across calls.
      DefaultDatasByDprtAndSoilKind defaultDatasByDprt = _dptAndSoilKindReferenceDatas.FirstOrDefault(d => d.DepartmentId == id1.Value && d.SoilKindId == id2.Value);
      if (defaultDatasByDprt != null)
      {
        // results.Add throws if a code is already present, so codes from the three sources must
        // not overlap within one call.
        foreach (ReferenceDataByCode data in defaultDatasByDprt.Datas)
          results.Add(data.Code, data.Value);
      }
      else
      {
        DefaultDatasByDprtAndSoilKind byDprtAndSoilKind1 = new DefaultDatasByDprtAndSoilKind();
        Guid? nullable = fertiEngineData.FertiEngineDataIn.Department.Id;
        byDprtAndSoilKind1.DepartmentId = nullable.Value;
        nullable = fertiEngineData.FertiEngineDataIn.SoilKind.Id;
        byDprtAndSoilKind1.SoilKindId = nullable.Value;
        DefaultDatasByDprtAndSoilKind byDprtAndSoilKind2 = byDprtAndSoilKind1;
        // The cache entry is registered only after all rows have been read, so a failed query is
        // run again on the next call.
        string cmdText = "  SELECT FV.Code AS Code, FRD.ReferenceValue AS ReferenceValue\r\nFROM PV.FertiReferenceData FRD\r\n    INNER JOIN PV_System.FertiVariableDescription FVD ON (FVD.Id = FRD.FertiVariableDescriptionId AND FVD.DomainId = @LanlavikDomainId)\r\n    INNER JOIN PV_System.FertiVariable FV ON (FV.Id = FVD.FertiVariableId AND FV.DomainId = @LanlavikDomainId)\r\nWHERE FRD.DomainId = @LanlavikDomainId\r\n    AND FRD.CriteriaValue1 = @RegionLevel2Id\r\n    AND FRD.CriteriaValue2 = @SoilKindId\r\n    AND FRD.CriteriaValue3 IS NULL;";
        Connect connectLocal = null;
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);
          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(cmdText))
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // Both ids are bound as their string forms, because the CriteriaValue columns are
            // compared as text.
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel2Id", fertiEngineData.FertiEngineDataIn.Department.Id.ToString(), false));
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@SoilKindId", fertiEngineData.FertiEngineDataIn.SoilKind.Id.ToString(), false));
            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
            {
              while (sqlDataReader.Read())
              {
                string stringFromDataReader = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                object dataReader = SqlQueryService.GetObjectFromDataReader(sqlDataReader, "ReferenceValue");
                decimal result;
                // Keeps a decimal when the text parses with invariant culture and no thousands
                // separators, and the text otherwise. For example, "1.5" becomes 1.5m, while
                // "1,500" fails to parse and stays the string "1,500".
                dataReader = !decimal.TryParse(dataReader.ToString(), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result) ? dataReader.ToString() : result;
                FertiEngineDataValue engineDataValue = new FertiEngineDataValue()
                {
                  Value = dataReader
                };
                byDprtAndSoilKind2.Datas.Add(new ReferenceDataByCode()
                {
                  Code = stringFromDataReader,
                  Value = engineDataValue
                });
                // Each value goes both into the cache entry and into this call's results, so cache
                // hits return the same set.
                results.Add(stringFromDataReader, engineDataValue);
              }
              _dptAndSoilKindReferenceDatas.Add(byDprtAndSoilKind2);
            }
          }
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    /// <summary>
    /// Adds crop-level reference values for the six listed codes, cached per crop id in
    /// _mainCropReferenceDatas.
    /// </summary>
    private void PrefetchDataByCrop(
      string query,
      FertiEngineData fertiEngineData,
      Connect connect,
      Dictionary<string, FertiEngineDataValue> results)
    {
      if (fertiEngineData.FertiEngineDataIn.Crop?.Id.HasValue != true)
        return;
      if (_mainCropReferenceDatas == null)
        _mainCropReferenceDatas = new List<DefaultDatasByCrop>();
      Guid? id = fertiEngineData.FertiEngineDataIn.Crop.Id;
      // Cache lookup by crop id. A hit replays the stored values, and a miss queries and then
      // stores them.
      DefaultDatasByCrop defaultDatasByCrop = _mainCropReferenceDatas.FirstOrDefault(d => d.CropId == id.Value);
      if (defaultDatasByCrop != null)
      {
        foreach (ReferenceDataByCode data in defaultDatasByCrop.Datas)
          results.Add(data.Code, data.Value);
      }
      else
      {
        defaultDatasByCrop = new DefaultDatasByCrop()
        {
          CropId = fertiEngineData.FertiEngineDataIn.Crop.Id.Value
        };
        Connect connectLocal = null;
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);
          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CriteriaValue1", fertiEngineData.FertiEngineDataIn.Crop.Id.Value.ToString(), false));
            // Only these six variable codes are read for the main crop. Codes not listed here are
            // never prefetched from this source.
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Codes", new List<string>()
            {
              "SpringMineralisation",
              "RaisingDelay",
              "PoitouCharentesAppCoeffUse",
              "MaxCropRootingDepth",
              "CropFixedNeeds",
              "RemainsAfterHarvestLinkFromCrop"
            }));
            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
            {
              while (sqlDataReader.Read())
              {
                string stringFromDataReader = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                object dataReader = SqlQueryService.GetObjectFromDataReader(sqlDataReader, "ReferenceValue");
                try
                {
                  // Text is parsed as an invariant decimal without thousands separators, and other
                  // values go through Convert.ToDecimal; for example, a boxed double 2.5 becomes
                  // 2.5m. Only FormatException falls back to the text, so other conversion
                  // exceptions propagate.
                  dataReader = dataReader is string text ? decimal.Parse(text, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture) : Convert.ToDecimal(dataReader, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                  dataReader = dataReader.ToString();
                }
                FertiEngineDataValue engineDataValue = new FertiEngineDataValue()
                {
                  Value = dataReader
                };
                defaultDatasByCrop.Datas.Add(new ReferenceDataByCode()
                {
                  Code = stringFromDataReader,
                  Value = engineDataValue
                });
                // Filled in step with the cache entry. That entry is registered only after the
                // reader has been read to the end.
                results.Add(stringFromDataReader, engineDataValue);
              }
              _mainCropReferenceDatas.Add(defaultDatasByCrop);
            }
          }
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    /// <summary>
    /// Same lookup as for the main crop, but keyed by the undersown crop's id, with its own cache
    /// list and its own code set.
    /// </summary>
    private void PrefetchDataByUndersownCrop(
      string query,
      FertiEngineData fertiEngineData,
      Connect connect,
      Dictionary<string, FertiEngineDataValue> results)
    {
      // Skipped when there is no undersown crop or it has no Id.
      if (fertiEngineData.FertiEngineDataIn.UndersownCrop?.Id.HasValue != true)
        return;
      if (_undersownCropReferenceDatas == null)
        _undersownCropReferenceDatas = new List<DefaultDatasByUndersownCrop>();
      Guid? id = fertiEngineData.FertiEngineDataIn.UndersownCrop.Id;
      DefaultDatasByUndersownCrop undersownCrop = _undersownCropReferenceDatas.FirstOrDefault(d => d.UndersownCropId == id.Value);
      if (undersownCrop != null)
      {
        foreach (ReferenceDataByCode data in undersownCrop.Datas)
          results.Add(data.Code, data.Value);
      }
      else
      {
        undersownCrop = new DefaultDatasByUndersownCrop()
        {
          UndersownCropId = fertiEngineData.FertiEngineDataIn.UndersownCrop.Id.Value
        };
        Connect connectLocal = null;
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);
          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CriteriaValue1", fertiEngineData.FertiEngineDataIn.UndersownCrop.Id.Value.ToString(), false));
            // These five coefficient codes do not overlap the six crop codes, so adding both sets
            // to results cannot collide.
            sqlCommand.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Codes", new List<string>()
            {
              "A3NMinCoeff",
              "A4NMinCoeff",
              "K4NMinCoeff",
              "A5NMinCoeff",
              "K5NMinCoeff"
            }));
            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
            {
              while (sqlDataReader.Read())
              {
                string stringFromDataReader = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                object dataReader = SqlQueryService.GetObjectFromDataReader(sqlDataReader, "ReferenceValue");
                try
                {
                  // Same conversion as for the main crop: decimal when convertible, the text on
                  // FormatException, and other exceptions propagate.
                  dataReader = dataReader is string text ? decimal.Parse(text, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture) : Convert.ToDecimal(dataReader, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                  dataReader = dataReader.ToString();
                }
                FertiEngineDataValue engineDataValue = new FertiEngineDataValue()
                {
                  Value = dataReader
                };
                undersownCrop.Datas.Add(new ReferenceDataByCode()
                {
                  Code = stringFromDataReader,
                  Value = engineDataValue
                });
                results.Add(stringFromDataReader, engineDataValue);
              }
              _undersownCropReferenceDatas.Add(undersownCrop);
            }
          }
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }
  }
}
