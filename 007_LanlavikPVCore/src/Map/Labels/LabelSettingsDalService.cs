/*
 * Reads and writes the label settings of map sheets in the PV schema: the text style (aspect), the
 * SQL expressions behind label variables, and the label description that lists which variables a
 * label shows and in what order. Loads for a sheet settings id walk a fallback chain: the current
 * domain's row for that id, then the settings the current domain holds for the same sheet and map,
 * then the Lanlavik domain's settings for that sheet and map, then defaults. Every query runs in
 * its own DataAccessSession built from Connect and Br, and each session is completed only when Br
 * still reports success. Variables whose computed right the caller lacks are dropped by HaveRight
 * as rows are read, and saving a description upserts its header row and replaces its variable
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Connect and Br must be set before any data method is called, because every session and every
    /// MapDalService or SheetDalService call is built from them; FunctionManager may stay null.
    /// </summary>
    public class LabelSettingsDalService
    {
        #region [ Properties ]

        /// <summary>
        /// Connection information handed to every DataAccessSession and to the MapDalService and
        /// SheetDalService helpers.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Shared business result passed to every session; each method tests Br.IsSuccess after its
        /// commands to decide whether to complete its session, so a failure recorded here keeps
        /// that session from being completed.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Source of the caller's rights; when it is null, HaveRight grants every right and no
        /// variable is filtered out.
        /// </summary>
        public Rights.FunctionManager FunctionManager { get; set; }

        #endregion [ Properties ]

        #region [ Methods ]

        /// <summary>
        /// Lists the label variables a user may pick, taken from the current domain and the
        /// Lanlavik domain, limited to visible ones and optionally to one sheet business kind, with
        /// names resolved through resources when a resource id exists.
        /// </summary>
        public List<LookupLabelVariable> LoadLabelVariable(LabelVariableFilter filter)
        {
            StringBuilder select = new StringBuilder();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            // The resource lookup expression is formatted into the CASE, so a variable with a
            // ResourceId shows its resource text and one without keeps its raw Name.
            select.AppendFormat(@"
SELECT 
    LV.LabelVariableId,
    (CASE WHEN V.ResourceId IS NULL 
		THEN
			V.Name
		ELSE 
			{0}
    END) AS Name,
    V.ComputedRightId
", SqlQueryService.GetResourceStringFromTarget("V.ResourceId"));

            // The characteristic join is a left outer join so that variables with no
            // Characteristic row are still returned; the WHERE clause below treats that missing
            // row (IsVisible NULL) as visible.
            select.Append(@"
FROM PV.LabelVariable LV
INNER JOIN PV.Variable V ON
    LV.DomainId = V.DomainId AND LV.LabelVariableId = V.Id
LEFT OUTER JOIN PV.Characteristic C ON
    C.VariableId = V.Id AND C.DomainId = V.DomainId
");

            // Rows from both domains are returned together; no merging between the two domains is
            // done here.
            select.Append(@"
WHERE
    LV.DomainId IN (@DomainId, @LanlavikDomainId)
    AND (C.IsVisible IS NULL OR C.IsVisible = 1) 
");
            sqlParameters.Add(new SqlParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
            sqlParameters.Add(new SqlParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));

            // The filter object itself must not be null; only its sheet business kind is optional,
            // and leaving it null returns variables of every kind.
            if (filter.SheetBusinessKindKind != null)
            {
                select.Append(@"
    AND LV.SheetBusinessKindKindId = @SheetBusinessKindKind
");
                sqlParameters.Add(new SqlParameter("@SheetBusinessKindKind", (int)filter.SheetBusinessKindKind.Value));
            }

            List<LookupLabelVariable> lookupLabelVariables = new List<LookupLabelVariable>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(select.ToString()))
            {
                foreach (SqlParameter sqlParameter in sqlParameters)
                {
                    cmd.Parameters.Add(sqlParameter);
                }

                using (DataAccessReaderResult dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Rights are checked in memory on each row rather than in SQL, so the
                        // query may read rows that are then discarded; a null ComputedRightId
                        // always passes.
                        if (HaveRight(dr.GetNullableValue<int>("ComputedRightId")))
                        {
                            LookupLabelVariable lookupLabelVariable = new LookupLabelVariable();
                            lookupLabelVariable.Id = dr.GetValue<Guid>("LabelVariableId");
                            lookupLabelVariable.Name = dr.GetValue<string>("Name", null);
                            lookupLabelVariables.Add(lookupLabelVariable);
                        }
                    }
                }

                // Completed only on success, so a failure while reading leaves the session
                // uncompleted while the partly filled list is still returned.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lookupLabelVariables;
        }

        /// <summary>
        /// Returns the label style for a sheet settings id, trying in turn the exact row in the
        /// current domain, the current domain's settings for the same sheet and map, the Lanlavik
        /// domain's settings for that sheet and map, and finally LabelRule's default aspect. For
        /// example, an id that belongs to the Lanlavik domain with no current-domain row is first
        /// resolved to its sheet and map, then looked up again in each domain.
        /// </summary>
        internal LabelAspect LoadLabelAspect(Guid mapSheetSettingsId)
        {
            int currentDomainId = SqlQueryService.GetCurrentDomainId();
            LabelAspect labelAspect = LoadLabelAspect(currentDomainId, mapSheetSettingsId);

            if (labelAspect != null)
            {
                return labelAspect;
            }

            // The sheet and map pair is resolved once and reused for both domain lookups below.
            SheetIdMapId sheetIdMapId = MapDalService.GetSheetIdMapId(Connect, Br, mapSheetSettingsId, currentDomainId);
            Guid? currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    currentDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelAspect = LoadLabelAspect(currentDomainId, currentDomainMapSheetSettingsId.Value);
                if (labelAspect != null)
                {
                    return labelAspect;
                }
            }

            // Second fallback level: the same sheet and map, looked up in the Lanlavik domain.
            int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    lanlavikDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelAspect = LoadLabelAspect(
                        lanlavikDomainId,
                        currentDomainMapSheetSettingsId.Value);
            }

            // Only reached when no domain has a matching aspect row; the default aspect is
            // returned instead of null.
            if (labelAspect == null)
            {
                labelAspect = LabelRule.InitializeDefaultAspect();
            }
            return labelAspect;
        }

        /// <summary>
        /// Overwrites the style of an existing LabelAspect row of the current domain; no row is
        /// inserted, so when none matches the id the update changes nothing.
        /// </summary>
        internal void UpdateAspect(Guid mapSheetSettingsId, LabelAspect labelAspect)
        {
            string selectQuery = @"
UPDATE PV.LabelAspect SET FontName= @FontName, FontSize = @FontSize, FontColor = @FontColor, IsBoldFont = @IsBold, Opacity = @Opacity, BackGroundColor = @BackGroundColor 
WHERE PV.LabelAspect.DomainId = @DomainId and PV.LabelAspect.MapSheetSettingsId = @MapSheetSettingsId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
            {
                cmd.Parameters.Clear();
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapSheetSettingsId", mapSheetSettingsId));

                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FontName", labelAspect.FontName.GetDataValue(), false));
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@FontSize", labelAspect.FontSize));
                // Colors are stored as integers through ColorConverter.FromColor, the counterpart
                // of the FromInt calls in ReadAspect.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FontColor", ColorConverter.FromColor(labelAspect.FontColor)));
                cmd.Parameters.Add(SqlQueryService.CreateDoubleParameter("@Opacity", labelAspect.Opacity));
                // A null IsBold is stored as 0, the same as false; only true gives 1.
                cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsBold", (short)(labelAspect.IsBold == true ? 1 : 0)));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BackGroundColor", ColorConverter.FromColor(labelAspect.BackGroundColor)));

                cmd.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Exact lookup for one domain and settings id, without any fallback; returns null when no
        /// row matches.
        /// </summary>
        private LabelAspect LoadLabelAspect(int domainId, Guid mapSheetSettingsId)
        {
            string selectQuery = @"
SELECT FontName, FontSize, FontColor, IsBoldFont, Opacity, BackGroundColor 
FROM PV.LabelAspect 
WHERE PV.LabelAspect.DomainId= @DomainId and PV.LabelAspect.MapSheetSettingsId = @MapSheetSettingsId;";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapSheetSettingsId", mapSheetSettingsId));

                LabelAspect currentAspect = ReadAspect(cmd);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return currentAspect;
            }
        }

        /// <summary>
        /// Returns null when the command yields no row; when it yields several, each row replaces
        /// the previous object, so the last row wins.
        /// </summary>
        private static LabelAspect ReadAspect(DataAccessCommand cmd)
        {
            LabelAspect currentAspect = null;
            using (DataAccessReaderResult dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    currentAspect = new LabelAspect();
                    // The stored size is a double and the fractional part is cut off by the cast,
                    // so 10.8 becomes 10.
                    currentAspect.FontSize = (int)dr.GetValue<double>("FontSize");
                    currentAspect.FontColor = ColorConverter.FromInt(dr.GetValue<int>("FontColor"));
                    currentAspect.BackGroundColor = ColorConverter.FromInt(dr.GetValue<int>("BackGroundColor"));
                    // -1 is passed as the fallback value for the Opacity column.
                    currentAspect.Opacity = SqlQueryService.GetDoubleFromDataReader(dr, "Opacity", -1d);
                    // Only the smallint 1 counts as bold; 0 and any other value read as not bold.
                    currentAspect.IsBold = dr.GetValue<short>("IsBoldFont") == 1;
                    currentAspect.FontName = SqlQueryService.GetStringFromDataReader(dr, "FontName").GetValueOfEnum<LabelFont>();
                }
            }

            return currentAspect;
        }

        /// <summary>
        /// Grants a right when there is no FunctionManager or the variable has no computed right
        /// id; otherwise the caller needs the function's right type to be at least RW.
        /// </summary>
        private bool HaveRight(int? rightId)
        {
            if (FunctionManager == null)
            {
                return true;
            }

            if (!rightId.HasValue)
            {
                return true;
            }

            // The id is turned into its function key with the invariant culture, so 42 always
            // gives "42"; the comparison relies on the ordering of the RightType values.
            return FunctionManager.GetFunction(rightId.Value.ToString(CultureInfo.InvariantCulture)).RightType >= Rights.RightType.RW;
        }

        /// <param name="mapSheetSettingsId">Id du paramétrage au niveau éditeur (ou client).</param>
        /// <param name="themeId">Id de la carte de référence.</param>
        public LabelSqlSettings LoadCurrentSqlSettings(Guid mapSheetSettingsId, Guid themeId)
        {
            // Same fallback chain as LoadLabelAspect, followed by the Lanlavik default variables
            // for the sheet's business kind and finally an empty settings object, so this method
            // does not return null.
            int currentDomainId = SqlQueryService.GetCurrentDomainId();
            LabelSqlSettings labelSqlSettings = LoadSqlSettings(
                    currentDomainId,
                    mapSheetSettingsId,
                    themeId);

            if (labelSqlSettings != null)
            {
                return labelSqlSettings;
            }

            SheetIdMapId sheetIdMapId = MapDalService.GetSheetIdMapId(Connect, Br, mapSheetSettingsId, currentDomainId);

            Guid? currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    currentDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelSqlSettings = LoadSqlSettings(currentDomainId, currentDomainMapSheetSettingsId.Value, themeId);
                if (labelSqlSettings != null)
                {
                    return labelSqlSettings;
                }
            }

            int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    lanlavikDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelSqlSettings = LoadSqlSettings(
                        lanlavikDomainId,
                        currentDomainMapSheetSettingsId.Value,
                        themeId);
            }

            // Defaults depend on the business kind of the sheet resolved above, not on the
            // settings id itself.
            if (labelSqlSettings == null)
            {
                SheetBusinessKindKind sheetBusinessKindKind = this.GetSheetBusinessKindKind(sheetIdMapId.SheetId);
                labelSqlSettings = LoadDefaultSqlSettings(sheetBusinessKindKind);
            }
            // Reached when even the default query returns no row; callers get an empty Variables
            // list rather than null.
            if (labelSqlSettings == null)
            {
                labelSqlSettings = new LabelSqlSettings();
                labelSqlSettings.Variables = new List<LabelSqlVariable>();
            }
            return labelSqlSettings;
        }

        /// <summary>
        /// Builds settings from the Lanlavik domain variables of one sheet business kind that have
        /// a DefaultVisibilityOrder, sorted by that order; IsSingleLine is a constant 0, so the
        /// concat mode always comes out as LineFeed.
        /// </summary>
        private LabelSqlSettings LoadDefaultSqlSettings(SheetBusinessKindKind sheetBusinessKindKind)
        {
            string selectQuery = @"
SELECT 
    PV.LabelVariable.LabelVariableId,
    CAST (0 AS SMALLINT) AS IsSingleLine,
    PV.LabelVariable.SqlExpression, 
    PV.LabelVariable.FormatterCode,
    PV.Variable.ComputedRightId
FROM PV.LabelVariable
    INNER JOIN PV.Variable ON PV.LabelVariable.DomainId = PV.Variable.DomainId AND PV.LabelVariable.LabelVariableId = PV.Variable.Id
WHERE 
    PV.LabelVariable.DomainId = @LanlavikDomainId 
    AND PV.LabelVariable.SheetBusinessKindKindId = @SheetBusinessKindKindId 
    AND PV.LabelVariable.DefaultVisibilityOrder IS NOT NULL
ORDER BY PV.LabelVariable.DefaultVisibilityOrder";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
            {
                cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                cmd.SetParam("@SheetBusinessKindKindId", (int)sheetBusinessKindKind);

                LabelSqlSettings labelSqlVariables = ReadSqlSettings(cmd);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return labelSqlVariables;
            }
        }

        /// <summary>
        /// Fetches the variable SQL expressions configured for one domain, settings id and theme,
        /// using the shared query builder to produce the joins and parameters.
        /// </summary>
        private LabelSqlSettings LoadSqlSettings(int domainId, Guid mapSheetSettingsId, Guid themeId)
        {
            LabelSettingsQueryBuilder qb = new LabelSettingsQueryBuilder();
            qb.Fields.Add(
                    "PV.LabelVariable.LabelVariableId",
                    "PV.LabelDescription.IsSingleLine",
                    "PV.LabelVariable.SqlExpression",
                    "PV.LabelVariable.FormatterCode",
                    "PV.Variable.ComputedRightId");
            qb.DomainId = domainId;
            qb.MapSheetSettingsIds = new Guid[] { mapSheetSettingsId };
            qb.ThemeIds = new Guid[] { themeId };
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                // The builder owns the parameter values set above, so they must be copied onto the
                // command before it runs.
                qb.CopyParams(cmd.Parameters);

                LabelSqlSettings labelSqlVariables = ReadSqlSettings(cmd);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return labelSqlVariables;
            }
        }

        /// <summary>
        /// Returns null when there is no row; the concat mode is taken from the first row only, on
        /// the assumption that all rows share one description.
        /// </summary>
        private LabelSqlSettings ReadSqlSettings(DataAccessCommand cmd)
        {
            LabelSqlSettings labelSqlSettings = null;
            using (DataAccessReaderResult dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    if (labelSqlSettings == null)
                    {
                        labelSqlSettings = new LabelSqlSettings();
                        labelSqlSettings.Variables = new List<LabelSqlVariable>();
                        labelSqlSettings.ConcatMode = dr.GetValue<short>("IsSingleLine") == 1
                                ? ConcatMode.Separator
                                : ConcatMode.LineFeed;
                    }

                    LabelSqlVariable sqlVariable = new LabelSqlVariable();
                    sqlVariable.Id = dr.GetValue<Guid>("LabelVariableId", Guid.Empty);
                    // A row with a null LabelVariableId still creates the settings object but adds
                    // no variable, so a description with no variables yields an empty list, which
                    // stops the fallback chain in LoadCurrentSqlSettings.
                    if (sqlVariable.Id != Guid.Empty)
                    {
                        sqlVariable.SqlExpression = dr.GetValue<string>("SqlExpression", null);
                        sqlVariable.FormatterCode = dr.GetValue<string>("FormatterCode", null);
                        // Expressions are read before the rights check, but a variable is kept
                        // only when the caller holds its right.
                        if (HaveRight(dr.GetNullableValue<int>("ComputedRightId")))
                        {
                            labelSqlSettings.Variables.Add(sqlVariable);
                        }
                    }
                }
            }

            return labelSqlSettings;
        }

        /// <param name="mapSheetSettingsId">Id du paramétrage au niveau éditeur (ou client).</param>
        /// <param name="themeId">Id de la carte de référence.</param>
        public LabelDescription LoadCurrentDescription(Guid mapSheetSettingsId, Guid themeId)
        {
            // Follows the same fallback chain as LoadCurrentSqlSettings, but ends with the default
            // description; unlike the SQL settings, the result is null when even the defaults
            // return no row.
            int currentDomainId = SqlQueryService.GetCurrentDomainId();
            LabelDescription labelDescription = LoadDescription(currentDomainId, mapSheetSettingsId, themeId);

            if (labelDescription != null)
            {
                return labelDescription;
            }

            SheetIdMapId sheetIdMapId = MapDalService.GetSheetIdMapId(Connect, Br, mapSheetSettingsId, currentDomainId);

            Guid? currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    currentDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelDescription = LoadDescription(currentDomainId, currentDomainMapSheetSettingsId.Value, themeId);
                if (labelDescription != null)
                {
                    return labelDescription;
                }
            }

            int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            currentDomainMapSheetSettingsId = MapDalService.GetMapSheetSettings(
                    Connect,
                    Br,
                    sheetIdMapId,
                    lanlavikDomainId);
            if (currentDomainMapSheetSettingsId != null)
            {
                labelDescription = LoadDescription(
                        lanlavikDomainId,
                        currentDomainMapSheetSettingsId.Value,
                        themeId);
            }

            if (labelDescription == null)
            {
                SheetBusinessKindKind sheetBusinessKindKind = this.GetSheetBusinessKindKind(sheetIdMapId.SheetId);
                labelDescription = LoadDefaultDescription(sheetBusinessKindKind);
            }

            return labelDescription;
        }

        /// <summary>
        /// Reads the description for one domain, settings id and theme through the query builder,
        /// with no fallback.
        /// </summary>
        private LabelDescription LoadDescription(int domainId, Guid mapSheetSettingsId, Guid themeId)
        {
            LabelSettingsQueryBuilder qb = new LabelSettingsQueryBuilder();
            qb.Fields.Add(
                    "PV.LabelDescription.IsSingleLine",
                    "PV.LabelVariableDescription.LabelVariableId",
                    "PV.LabelVariableDescription.VarOrder",
                    "PV.Variable.ComputedRightId");
            qb.DomainId = domainId;
            qb.MapSheetSettingsIds = new Guid[] { mapSheetSettingsId };
            qb.ThemeIds = new Guid[] { themeId };
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                LabelDescription labelDescription = ReadDescription(cmd);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return labelDescription;
            }
        }

        /// <summary>
        /// Builds a default description from the Lanlavik variables of one sheet business kind,
        /// using DefaultVisibilityOrder as each variable's order and a fixed IsSingleLine of 0,
        /// which gives LineFeed.
        /// </summary>
        private LabelDescription LoadDefaultDescription(SheetBusinessKindKind sheetBusinessKindKind)
        {
            string selectQuery = @"
SELECT 
    CAST (0 AS SMALLINT) AS IsSingleLine,
    PV.LabelVariable.LabelVariableId, 
    PV.LabelVariable.DefaultVisibilityOrder AS VarOrder,
    PV.Variable.ComputedRightId
FROM PV.LabelVariable
    INNER JOIN PV.Variable ON PV.LabelVariable.DomainId = PV.Variable.DomainId AND PV.LabelVariable.LabelVariableId = PV.Variable.Id
WHERE 
    PV.LabelVariable.DomainId = @LanlavikDomainId 
    AND PV.LabelVariable.SheetBusinessKindKindId = @SheetBusinessKindKindId 
    AND PV.LabelVariable.DefaultVisibilityOrder IS NOT NULL
ORDER BY PV.LabelVariable.DefaultVisibilityOrder";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
            {
                cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                cmd.SetParam("@SheetBusinessKindKindId", (int)sheetBusinessKindKind);

                LabelDescription labelDescription = ReadDescription(cmd);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return labelDescription;
            }
        }

        /// <summary>
        /// Returns null when there is no row; otherwise the concat mode comes from the first row
        /// and each row with a variable id and a granted right adds one variable.
        /// </summary>
        private LabelDescription ReadDescription(DataAccessCommand cmd)
        {
            LabelDescription labelDescription = null;
            using (DataAccessReaderResult dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    if (labelDescription == null)
                    {
                        labelDescription = new LabelDescription();
                        labelDescription.Variables = new List<LabelVariable>();
                        labelDescription.ConcatMode = dr.GetValue<short>("IsSingleLine") == 1
                                ? ConcatMode.Separator
                                : ConcatMode.LineFeed;
                    }

                    LabelVariable labelVariable = new LabelVariable();
                    labelVariable.LabelVariableId = dr.GetValue<Guid>("LabelVariableId", Guid.Empty);
                    // A null VarOrder is read as -1.
                    labelVariable.Order = dr.GetValue<int>("VarOrder", -1);
                    if (labelVariable.LabelVariableId != Guid.Empty && this.HaveRight(dr.GetNullableValue<int>("ComputedRightId")))
                    {
                        labelDescription.Variables.Add(labelVariable);
                    }
                }
            }
            return labelDescription;
        }

        /// <summary>
        /// Upserts the description of the current domain for a settings id and theme: an existing
        /// id leads to Update, which replaces its variables, and no id leads to Insert with a new
        /// id.
        /// </summary>
        public void SaveDescription(Guid mapSheetSettingsId, Guid themeId, LabelDescription description)
        {
            Guid? id = GetDescriptionId(SqlQueryService.GetCurrentDomainId(), mapSheetSettingsId, themeId);
            if (id != null)
            {
                Update(id.Value, mapSheetSettingsId, themeId, description);
            }
            else
            {
                Insert(mapSheetSettingsId, themeId, description);
            }
        }

        /// <summary>
        /// <para>Cette méthode permet de récupérer la configurations des étiquettes pour la synchro.</para>
        /// <para>On vient filtrer les concéptions MapSheetSettings sur ThirdId = nul ou ThirdId = ThirdId.</para>
        /// <para>Ainsi, la synchro enverra aux clients les concéptions MapSheetSettings ThirdNull = Null, plus les concéptions associées aux ThirdId = ThirdId.</para>
        /// <para>Cela permet d'exclure les concéptions associées aux ThirdId != ThirdId (les autres clients).</para>
        /// </summary>
        public List<LabelDescriptionSync> GetAddedOrUpdatedSync(Guid thirdId)
        {
            // Loads every label description of the current domain whose settings belong to the
            // given third or to no third, flattening one row per description and variable into one
            // object per description.
            LabelSettingsQueryBuilder qb = new LabelSettingsQueryBuilder();
            qb.KeywordsPrefix = "@";
            qb.Fields.Add(
                    "PV.LabelDescription.Id",
                    "PV.MapCategorySheet.SheetId",
                    "PV.MapCategory.MapId",
                    "PV.MapSheetSettings.ThirdId",
                    "PV.LabelDescription.LegendVariableId",
                    "PV.LabelDescription.IsSingleLine",
                    "PV.LabelVariableDescription.LabelVariableId",
                    "PV.LabelVariableDescription.VarOrder");
            qb.DomainId = SqlQueryService.GetCurrentDomainId();
            qb.ThirdIds = new List<Guid>();
            qb.ThirdIds.Add(thirdId);
            qb.ThirdNull = true;
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);
                SqlQueryService.CompleteQuery(cmd, "PV.LabelDescription", "Id", null);

                List<LabelDescriptionSync> descriptions = new List<LabelDescriptionSync>();
                using (DataAccessReaderResult dr = cmd.ExecuteReader())
                {
                    LabelDescriptionSync description = null;
                    // Rows are grouped by comparing each description id only with the previous
                    // row, so the rows of one description must arrive next to each other. For
                    // example, rows (A,v1), (A,v2), (B,v3) give A with two variables and B with
                    // one.
                    Guid prevDescriptionId = Guid.Empty;
                    while (dr.Read())
                    {
                        Guid currDescriptionId = dr.GetValue<Guid>("Id", Guid.Empty);
                        if (prevDescriptionId != currDescriptionId)
                        {
                            prevDescriptionId = currDescriptionId;
                            description = new LabelDescriptionSync();
                            description.SheetId = dr.GetValue<Guid>("SheetId", Guid.Empty);
                            // The MapId column is cast straight to MapKind, so its stored integers
                            // must match that enum's values.
                            description.MapId = (MapKind)dr.GetValue<int>("MapId");
                            description.ThirdId = dr.GetNullableValue<Guid>("ThirdId");
                            description.LegendVariableId = dr.GetValue<Guid>("LegendVariableId", Guid.Empty);
                            description.Variables = new List<LabelVariable>();
                            description.ConcatMode = dr.GetValue<short>("IsSingleLine") == 1
                                    ? ConcatMode.Separator
                                    : ConcatMode.LineFeed;

                            descriptions.Add(description);
                        }

                        LabelVariable labelVariable = new LabelVariable();
                        labelVariable.LabelVariableId = dr.GetValue<Guid>("LabelVariableId", Guid.Empty);
                        labelVariable.Order = dr.GetValue<int>("VarOrder", -1);
                        // The null check covers a first row whose description id is null: it
                        // equals the initial Guid.Empty, so no description is created and its
                        // variable is skipped.
                        if (labelVariable.LabelVariableId != Guid.Empty && description != null)
                        {
                            description.Variables.Add(labelVariable);
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return descriptions;
            }
        }

        /// <summary>
        /// Returns the id of the current description for a domain, settings id and theme, or null
        /// when none exists; SaveDescription uses the null case to choose an insert.
        /// </summary>
        private Guid? GetDescriptionId(int domainId, Guid mapSheetSettingsId, Guid themeId)
        {
            LabelSettingsQueryBuilder qb = new LabelSettingsQueryBuilder();
            qb.Fields.Add("PV.LabelDescription.id");
            qb.DomainId = domainId;
            qb.MapSheetSettingsIds = new Guid[] { mapSheetSettingsId };
            qb.ThemeIds = new Guid[] { themeId };
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
            {
                qb.CopyParams(cmd.Parameters);

                // ExecuteScalar reads only the first column of the first row, so when several
                // descriptions match, one of them is used.
                Guid? result = cmd.ExecuteScalar().CommandResultAsGuid;

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return result;
            }
        }

        /// <summary>
        /// Rewrites the header of an existing description and then replaces its whole variable
        /// list.
        /// </summary>
        private void Update(
                Guid descriptionId,
                Guid mapSheetSettingsId,
                Guid themeId,
                LabelDescription description)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(@"
UPDATE PV.LabelDescription 
SET MapSheetSettingsId = @MapSheetSettingsId, LegendVariableId = @LegendVariableId, IsSingleLine = @IsSingleLine
WHERE Id = @Id AND DomainId = @DomainId"))
            {
                SyncSqlQueryService.UseContextInQuery(SyncConcept.LabelDescription, cmd);
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@Id", descriptionId);
                cmd.SetParam("@MapSheetSettingsId", mapSheetSettingsId);
                // The theme id is stored in the LegendVariableId column, the column that
                // GetAddedOrUpdatedSync later reads back as LegendVariableId.
                cmd.SetParam("@LegendVariableId", themeId);
                cmd.SetParam("@IsSingleLine", description.ConcatMode == ConcatMode.Separator ? 1 : 0);
                cmd.ExecuteNonQuery();

                // Old variable rows are deleted before the new ones are inserted; the reverse
                // order would delete the rows just written.
                DeleteLabelVarDescription(descriptionId.Yield());
                Insert(descriptionId, description.Variables);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Creates a description with a fresh Guid and then writes its variables under that same
        /// id.
        /// </summary>
        private void Insert(Guid mapSheetSettingsId, Guid themeId, LabelDescription description)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(@"
INSERT INTO PV.LabelDescription (Id, DomainId, MapSheetSettingsId, LegendVariableId, IsSingleLine)
VALUES (@Id, @DomainId, @MapSheetSettingsId, @LegendVariableId, @IsSingleLine)"))
            {
                Guid id = Guid.NewGuid();
                SyncSqlQueryService.UseContextInQuery(SyncConcept.LabelDescription, cmd);
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@Id", id);
                cmd.SetParam("@MapSheetSettingsId", mapSheetSettingsId);
                cmd.SetParam("@LegendVariableId", themeId);
                cmd.SetParam("@IsSingleLine", description.ConcatMode == ConcatMode.Separator ? 1 : 0);
                cmd.ExecuteNonQuery();

                // The child rows must use the id generated above so that they are linked to the
                // row just inserted.
                Insert(id, description.Variables);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Writes one LabelVariableDescription row per variable with its order; an empty sequence
        /// writes nothing.
        /// </summary>
        private void Insert(Guid descriptionId, IEnumerable<LabelVariable> variables)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(@"
INSERT INTO PV.LabelVariableDescription (LabelDescriptionId, LabelVariableId, DomainId, VarOrder)
VALUES (@LabelDescriptionId, @LabelVariableId, @DomainId, @VarOrder)"))
            {
                foreach (LabelVariable var in variables)
                {
                    // One command serves every variable, so its parameters are cleared and set
                    // anew on each pass.
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LabelDescriptionId", descriptionId);
                    cmd.SetParam("@LabelVariableId", var.LabelVariableId);
                    cmd.SetParam("@VarOrder", var.Order);
                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #region [ Statics ]

        /// <summary>
        /// Copies the selection criteria of a filter onto a query builder: settings ids, theme ids,
        /// third ids, the no-third flag and map category sheet ids.
        /// </summary>
        public static void SetFilter(LabelSettingsQueryBuilder qb, LabelSettingsFilter filter)
        {
            qb.MapSheetSettingsIds = filter.MapSheetSettingsIds;
            qb.ThemeIds = filter.ThemeIds;
            qb.ThirdIds = filter.ThirdIds;
            qb.ThirdNull = filter.ThirdNull;
            qb.MapCategorySheetIds = filter.MapCategorySheetIds;
        }

        #endregion [ Statics ]

        /// <summary>
        /// Deletes every description of the current domain matched by the filter, together with its
        /// variable rows, in a single command.
        /// </summary>
        public void DeleteLabelDescription(LabelSettingsFilter filter)
        {
            LabelSettingsQueryBuilder qb = new LabelSettingsQueryBuilder();
            qb.Fields.Set("PV.LabelDescription.Id");
            SetFilter(qb, filter);
            qb.Indent = 2;
            qb.DomainId = SqlQueryService.GetCurrentDomainId();
            qb.Build();
            // The builder's id query is embedded twice as a subquery; the variable rows are
            // deleted first because the second subquery still reads PV.LabelDescription, and
            // deleting the descriptions first would leave the first subquery matching nothing.
            string selectQuery = string.Format(
                    CultureInfo.InvariantCulture,
                    @"
DELETE FROM PV.LabelVariableDescription 
WHERE PV.LabelVariableDescription.DomainId=@DomainId 
  AND PV.LabelVariableDescription.LabelDescriptionId IN (
{0});
DELETE FROM PV.LabelDescription
WHERE PV.LabelDescription.DomainId=@DomainId
  AND PV.LabelDescription.Id IN (
{0})",
                    qb.Query);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(selectQuery))
            {
                qb.CopyParams(cmd.Parameters);
                cmd.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes the variable rows of the given descriptions in the current domain.
        /// </summary>
        private void DeleteLabelVarDescription(IEnumerable<Guid> descriptionIds)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand cmd = session.CreateSqlCommand(@"
DELETE FROM PV.LabelVariableDescription
WHERE DomainId = @DomainId 
    AND LabelDescriptionId IN (SELECT Id FROM @LabelDescriptionIds)"))
            {
                cmd.ClearParams();
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                // The ids go in as a table parameter, so any number of them is sent in one
                // statement; Update passes a single id wrapped by Yield.
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@LabelDescriptionIds", descriptionIds));
                cmd.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Reads the business kind of a sheet through SheetDalService with this instance's
        /// connection and result; the default loaders use it to choose which variables to return.
        /// </summary>
        private SheetBusinessKindKind GetSheetBusinessKindKind(Guid sheetId)
        {
            return SheetDalService.GetSheetBusinessKindKind(sheetId, this.Connect, this.Br);
        }

        #endregion [ Methods ]
    }
}
