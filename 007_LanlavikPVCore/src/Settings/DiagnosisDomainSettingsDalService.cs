#pragma warning disable CA1848

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Data-access service for the domain diagnosis settings, reached through the
    /// SettingsBaseDalService overrides. It declares no fields, so nothing is shared between calls
    /// except the ambient ServiceContext and sync context that some methods read. The same column
    /// list is repeated in every SELECT, UPDATE and INSERT string here, in both reader loops and in
    /// all four parameter lists. Adding a column means changing each of them. The column/property
    /// pairs whose names differ (IsMaxActiveSubstanceCheck and IsActiveSubstanceCheck,
    /// IsSpecificationDiagChecked and IsSpecificationDiagnosticsChecked,
    /// IsPPFSpecificationDiagChecked and IsFertiSpecificationDiagnosticsChecked) must be kept in
    /// step everywhere.
    /// </summary>
    public class DiagnosisDomainSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Returns the domain-wide row (ThirdId IS NULL) for domainId as a DiagnosisDomainSettings.
        /// It returns null when no such row exists. It also returns null, with the error analysed
        /// into businessResult, when a SqlException occurs. The reader loop keeps one object and
        /// overwrites its fields on every row, so if several domain-wide rows were returned, the
        /// values of the last row read would be the ones kept.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // businessResult is an out parameter and is assigned before anything can fail, so the
            // caller receives a non-null result object on every return path, including the
            // SqlException path.
            businessResult = new BusinessResult();
            // Stays null until the first row is read; returning it unchanged is how the absence of
            // stored settings is reported to the caller.
            DiagnosisDomainSettings diagnosisDomainSettings = null;

            // Declared outside the try so that the finally block can pass whatever was obtained to
            // DisposeConnectLocal, together with the caller's connect. It is still null if
            // GetConnectLocal itself threw.
            Connect connectLocal = null;

            // The LEFT JOIN keeps the settings row even when no linked specification row exists.
            // The join also requires SDS.DomainId to equal the settings row's DomainId, so a
            // linked row belonging to another domain yields NULL for URL, Login and Password while
            // SpecificationDiagnosisSettingsId is still returned. ThirdId is selected, but the
            // loop below never reads it.
            string query = @"SELECT
                                    PV.DiagnosisDomainSettings.Id,
                                    PV.DiagnosisDomainSettings.ThirdId,
                                    PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                    PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                    PV.DiagnosisDomainSettings.IsMixtureCheck,
                                    PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                    PV.DiagnosisDomainSettings.IsZNTCheck,
                                    PV.DiagnosisDomainSettings.IsDARCheck,
                                    PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                    PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                    PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                    PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                    PV.DiagnosisDomainSettings.IsSundayChecked,
                                    PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                    PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                    PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                    PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                    PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                    PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                    PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId,
                                    PV.DiagnosisDomainSettings.IsMinimalDose,
                                    PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                    PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                    SDS.URL,
                                    SDS.Login,
                                    SDS.Password
                                FROM
                                    PV.DiagnosisDomainSettings
                                LEFT JOIN PV.SpecificationDiagnosisSettings SDS 
                                    ON SDS.Id = PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId
                                        AND SDS.DomainId = PV.DiagnosisDomainSettings.DomainId
                                WHERE
                                    PV.DiagnosisDomainSettings.DomainId = @DomainId
                                    AND
                                    PV.DiagnosisDomainSettings.ThirdId IS NULL;";

            try
            {
                // The working connection comes from DalHelper.GetConnectLocal based on the
                // caller's connect. The matching DisposeConnectLocal in finally receives both, so
                // whether the connection is released is decided by that helper pair.
                connectLocal = DalHelper.GetConnectLocal(connect);
                using (var command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // Bound as an int from the domainId argument; it is the only parameter the
                    // query names.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        // With zero rows the body never runs, the object stays null and null is
                        // returned. The lazy creation below means the object exists only once at
                        // least one row has been seen.
                        while (dataReader.Read())
                        {
                            if (diagnosisDomainSettings == null)
                            {
                                diagnosisDomainSettings = new DiagnosisDomainSettings();
                            }

                            // Smallint flags and bit flags are read through different helpers, and
                            // the column's SQL type decides which one applies. A column whose type
                            // changes needs its getter changed here and in
                            // LoadAllClientLevelsSettings.
                            diagnosisDomainSettings.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            diagnosisDomainSettings.IsSupplyAuthorizationCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSupplyAuthorizationCheck");
                            diagnosisDomainSettings.IsApprovalDoseCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsApprovalDoseCheck");
                            diagnosisDomainSettings.IsMixtureCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMixtureCheck");
                            diagnosisDomainSettings.IsApplicationMaxNumberCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsApplicationMaxNumberCheck");
                            diagnosisDomainSettings.IsZNTCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsZNTCheck");
                            diagnosisDomainSettings.IsDARCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDARCheck");
                            diagnosisDomainSettings.IsReentryDelayCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsReentryDelayCheck");
                            diagnosisDomainSettings.IsDiagnosisPhytoActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDiagnosisPhytoActive");
                            diagnosisDomainSettings.IsActionDiagnosisPhytoActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsActionDiagnosisPhytoActive");
                            diagnosisDomainSettings.IsFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsFertiDiagnosisActive");
                            diagnosisDomainSettings.IsActionFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsActionFertiDiagnosisActive");
                            // These four calendar flags are bit columns and are read as booleans,
                            // unlike the smallint diagnosis flags above them.
                            diagnosisDomainSettings.IsSaturdayChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSaturdayChecked");
                            diagnosisDomainSettings.IsSundayChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSundayChecked");
                            diagnosisDomainSettings.IsPublicHolidaysChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPublicHolidaysChecked");
                            diagnosisDomainSettings.IsEvePublicHolidaysChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsEvePublicHolidaysChecked");
                            // Column IsMaxActiveSubstanceCheck feeds property
                            // IsActiveSubstanceCheck. The save methods bind the same property back
                            // to @IsMaxActiveSubstanceCheck, so the name differs only on the C#
                            // side.
                            diagnosisDomainSettings.IsActiveSubstanceCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMaxActiveSubstanceCheck");
                            diagnosisDomainSettings.IsClosedFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsClosedFertiDiagnosisActive");

                            // Two more column/property pairs with different names:
                            // IsSpecificationDiagChecked maps to
                            // IsSpecificationDiagnosticsChecked, and IsPPFSpecificationDiagChecked
                            // maps to IsFertiSpecificationDiagnosticsChecked.
                            diagnosisDomainSettings.IsSpecificationDiagnosticsChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSpecificationDiagChecked");
                            diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPPFSpecificationDiagChecked");
                            diagnosisDomainSettings.IsSpecificationDiagInPlot = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSpecificationDiagInPlot");
                            diagnosisDomainSettings.IsDomainSpecificationDiagActiv = SqlQueryService.GetBoolFromDataReader(dataReader, "IsDomainSpecificationDiagActiv");
                            diagnosisDomainSettings.IsMinimalDose = SqlQueryService.GetBoolFromDataReader(dataReader, "IsMinimalDose");
                            diagnosisDomainSettings.IsDiagPhytoExclusionAllowed = SqlQueryService.GetBoolFromDataReader(dataReader, "IsDiagPhytoExclusionAllowed");

                            // The linked settings object is built only when the foreign id is
                            // neither null nor empty. A row without a link leaves
                            // SpecificationDiagnosisSettings at whatever the new object holds by
                            // default. Because the object is reused across rows, a later row
                            // without a link does not clear a link set by an earlier row.
                            Guid specificationDiagnosisSettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "SpecificationDiagnosisSettingsId");
                            if (!specificationDiagnosisSettingsId.IsNullOrEmpty())
                            {
                                diagnosisDomainSettings.SpecificationDiagnosisSettings = new SpecificationDiagnosisSettings();
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId = specificationDiagnosisSettingsId;
                                // URL and Login come from the joined SDS row. When the join found
                                // no match (no row at all, or a row of another domain), the getter
                                // reads a NULL column, and SqlQueryService decides what is
                                // returned for NULL.
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.Url = SqlQueryService.GetStringFromDataReader(dataReader, "URL");
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.Login = SqlQueryService.GetStringFromDataReader(dataReader, "Login");
                                var specificationDiagnosisPassword = SqlQueryService.GetStringFromDataReader(dataReader, "Password");
                                // The stored password is decrypted only when the column holds
                                // text. A null or empty column leaves Password unset on the new
                                // linked object.
                                if (!string.IsNullOrEmpty(specificationDiagnosisPassword))
                                {
                                    // The column holds the encrypted form and the object carries
                                    // the decrypted text. Any code that writes this password back
                                    // must store it in the form DecryptString accepts. The save
                                    // paths here pass the object as-is to
                                    // SpecificationDiagnosisSettingsDalService.
                                    diagnosisDomainSettings.SpecificationDiagnosisSettings.Password = new AESEncodingHelper().DecryptString(specificationDiagnosisPassword);
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // SQL failures are analysed into businessResult and reported as a null return.
                // Callers cannot tell this apart from an empty table without checking
                // businessResult.
                new SqlDataExceptionHandlerDiagnosisDomainSettings().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early return in the catch, and releases
                // connectLocal through the helper that also receives the caller's connect.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            // Reached after a successful read. The value is the filled object, or null when the
            // domain has no domain-wide row.
            return diagnosisDomainSettings;
        }

        /// <summary>
        /// Writes the domain-wide row from settings in five steps. First it upserts the linked
        /// specification settings when any of URL, login or password is filled. It then UPDATEs the
        /// domain-wide row and deletes the linked row if it was emptied. If the UPDATE touched
        /// nothing, it INSERTs the row. Finally it completes the session, but only if every merged
        /// result succeeded. Example: the first save for a domain with a URL filled upserts the
        /// link, the UPDATE affects 0 rows, r stays 0, and the INSERT creates the row pointing at
        /// the upserted id.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Receives the UPDATE's outcome through CommandResult; 0 is the signal to insert
            // instead.
            int r = 0;
            // Stays null unless an upsert returned a non-empty id. A save whose linked settings
            // are absent or blank therefore writes a null link into
            // SpecificationDiagnosisSettingsId.
            Guid? specificationDiagnosisSettingsId = null;
            // The cast throws InvalidCastException when settings is another SettingsBase type. A
            // null settings throws on the first property access below.
            DiagnosisDomainSettings diagnosisDomainSettings = (DiagnosisDomainSettings)settings;

            // The session is given the caller's connect and this call's businessResult, and the
            // UPDATE and INSERT commands are created from it. The Upsert and Delete calls on
            // SpecificationDiagnosisSettingsDalService receive connect directly instead.
            using (DataAccessSession<SqlDataExceptionHandlerDiagnosisDomainSettings> session = new DataAccessSession<SqlDataExceptionHandlerDiagnosisDomainSettings>(connect, businessResult))
            {
                if (diagnosisDomainSettings.SpecificationDiagnosisSettings != null)
                {
                    // One non-empty field among URL, login and password is enough to upsert the
                    // whole linked object. When all three are empty the link is being cleared, and
                    // the delete block after the UPDATE handles that case.
                    if (
                        !diagnosisDomainSettings.SpecificationDiagnosisSettings.Url.IsNullOrEmpty() ||
                        !diagnosisDomainSettings.SpecificationDiagnosisSettings.Login.IsNullOrEmpty() ||
                        !diagnosisDomainSettings.SpecificationDiagnosisSettings.Password.IsNullOrEmpty()
                    )
                    {
                        // Upsert returns a result whose Value carries the id of the linked row it
                        // wrote; that id is what the domain row will reference.
                        var localResult = SpecificationDiagnosisSettingsDalService.Upsert(
                            diagnosisDomainSettings.SpecificationDiagnosisSettings,
                            connect
                        );
                        // Merged before the id is inspected. A failing upsert therefore marks
                        // businessResult and later prevents session.Complete, even though the
                        // UPDATE and INSERT below still run.
                        businessResult.Merge(localResult);
                        // A null or empty returned id leaves specificationDiagnosisSettingsId
                        // null, so the row is saved without a link rather than with an empty guid.
                        if (!localResult.Value.IsNullOrEmpty())
                        {
                            specificationDiagnosisSettingsId = localResult.Value;
                        }
                    }
                }
                // Matches only the domain-wide row of the current domain. @DomainId here comes
                // from SqlQueryService.CreateDomainIdParameter(), which is called with no value.
                var queryUpdate = @"  UPDATE
                                PV.DiagnosisDomainSettings
                        SET
                                PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck = @IsSupplyAuthorizationCheck,
                                PV.DiagnosisDomainSettings.IsApprovalDoseCheck = @IsApprovalDoseCheck,
                                PV.DiagnosisDomainSettings.IsMixtureCheck = @IsMixtureCheck,
                                PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck = @IsApplicationMaxNumberCheck,
                                PV.DiagnosisDomainSettings.IsZNTCheck = @IsZNTCheck,
                                PV.DiagnosisDomainSettings.IsDARCheck = @IsDARCheck,
                                PV.DiagnosisDomainSettings.IsReentryDelayCheck = @IsReentryDelayCheck,
                                PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive = @IsDiagnosisPhytoActive,
                                PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive = @IsActionDiagnosisPhytoActive,
                                PV.DiagnosisDomainSettings.IsFertiDiagnosisActive = @IsFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive = @IsActionFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsSaturdayChecked = @IsSaturdayChecked,
                                PV.DiagnosisDomainSettings.IsSundayChecked = @IsSundayChecked,
                                PV.DiagnosisDomainSettings.IsPublicHolidaysChecked = @IsPublicHolidaysChecked,
                                PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked = @IsEvePublicHolidaysChecked,
                                PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck = @IsMaxActiveSubstanceCheck,
                                PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive = @IsClosedFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsSpecificationDiagChecked = @IsSpecificationDiagnosticsChecked,
                                PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked = @IsPPFSpecificationDiagChecked,
                                PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot = @IsSpecificationDiagInPlot,
                                PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv = @IsDomainSpecificationDiagActiv,
                                PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId = @SpecificationDiagnosisSettingsId,
                                PV.DiagnosisDomainSettings.IsMinimalDose = @IsMinimalDose,
                                PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed = @IsDiagPhytoExclusionAllowed
                        WHERE
                                PV.DiagnosisDomainSettings.ThirdId IS NULL
                                AND
                                PV.DiagnosisDomainSettings.DomainId = @DomainId;";
                using (var command = session.CreateSqlCommand(queryUpdate))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", diagnosisDomainSettings.Id));
                    // Parameter names must match the placeholders in queryUpdate.
                    // @IsSpecificationDiagnosticsChecked is named after the property, not after
                    // its column IsSpecificationDiagChecked.
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyAuthorizationCheck", diagnosisDomainSettings.IsSupplyAuthorizationCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApprovalDoseCheck", diagnosisDomainSettings.IsApprovalDoseCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMixtureCheck", diagnosisDomainSettings.IsMixtureCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApplicationMaxNumberCheck", diagnosisDomainSettings.IsApplicationMaxNumberCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsZNTCheck", diagnosisDomainSettings.IsZNTCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDARCheck", diagnosisDomainSettings.IsDARCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsReentryDelayCheck", diagnosisDomainSettings.IsReentryDelayCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDiagnosisPhytoActive", diagnosisDomainSettings.IsDiagnosisPhytoActive));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionDiagnosisPhytoActive", diagnosisDomainSettings.IsActionDiagnosisPhytoActive));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsFertiDiagnosisActive", diagnosisDomainSettings.IsFertiDiagnosisActive));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionFertiDiagnosisActive", diagnosisDomainSettings.IsActionFertiDiagnosisActive));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSaturdayChecked", diagnosisDomainSettings.IsSaturdayChecked));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSundayChecked", diagnosisDomainSettings.IsSundayChecked));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPublicHolidaysChecked", diagnosisDomainSettings.IsPublicHolidaysChecked));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsEvePublicHolidaysChecked", diagnosisDomainSettings.IsEvePublicHolidaysChecked));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMaxActiveSubstanceCheck", diagnosisDomainSettings.IsActiveSubstanceCheck));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsClosedFertiDiagnosisActive", diagnosisDomainSettings.IsClosedFertiDiagnosisActive));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagnosticsChecked", diagnosisDomainSettings.IsSpecificationDiagnosticsChecked));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPPFSpecificationDiagChecked", diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagInPlot", diagnosisDomainSettings.IsSpecificationDiagInPlot));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDomainSpecificationDiagActiv", diagnosisDomainSettings.IsDomainSpecificationDiagActiv));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsMinimalDose", diagnosisDomainSettings.IsMinimalDose));
                    command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDiagPhytoExclusionAllowed", diagnosisDomainSettings.IsDiagPhytoExclusionAllowed));
                    // Carries the id chosen above, or null when no upsert returned one; this is
                    // what links or unlinks the specification row.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SpecificationDiagnosisSettingsId", specificationDiagnosisSettingsId));
                    // The affected count decides the insert below: 0 means the domain had no
                    // domain-wide row yet.
                    r = command.ExecuteNonQuery().CommandResult;
                }
                // Clearing case: the caller kept a linked object with a known SettingsId but
                // emptied URL, login and password. No upsert ran, so the UPDATE above has just
                // written a null SpecificationDiagnosisSettingsId. When that UPDATE matched a row,
                // the domain row no longer refers to the linked row by the time it is deleted
                // here.
                if (diagnosisDomainSettings.SpecificationDiagnosisSettings != null &&
                    diagnosisDomainSettings.SpecificationDiagnosisSettings.Url.IsNullOrEmpty() &&
                    diagnosisDomainSettings.SpecificationDiagnosisSettings.Login.IsNullOrEmpty() &&
                    diagnosisDomainSettings.SpecificationDiagnosisSettings.Password.IsNullOrEmpty() &&
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId.IsNullOrEmpty()
                )
                {
                    // The delete's result is merged like the upsert's, so a failed delete also
                    // prevents session.Complete.
                    businessResult.Merge(SpecificationDiagnosisSettingsDalService.Delete(diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId, connect));
                }
                // No domain-wide row was updated, so one is created with the same values. The
                // linked-row delete above has already run either way.
                if (r == 0)
                {
                    // The column list and the VALUES list are positional and must stay in the same
                    // order. Unlike the UPDATE text, this statement names @Id and @ThirdId.
                    var queryInsert = @"  INSERT INTO PV.DiagnosisDomainSettings
                                (PV.DiagnosisDomainSettings.Id,
                                PV.DiagnosisDomainSettings.DomainId,
                                PV.DiagnosisDomainSettings.ThirdId,
                                PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                PV.DiagnosisDomainSettings.IsMixtureCheck,
                                PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                PV.DiagnosisDomainSettings.IsZNTCheck,
                                PV.DiagnosisDomainSettings.IsDARCheck,
                                PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                PV.DiagnosisDomainSettings.IsSundayChecked,
                                PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                PV.DiagnosisDomainSettings.IsMinimalDose,
                                PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId
                                )
                            VALUES (@Id,
                                    @DomainId,
                                    @ThirdId,
                                    @IsSupplyAuthorizationCheck,
                                    @IsApprovalDoseCheck,
                                    @IsMixtureCheck,
                                    @IsApplicationMaxNumberCheck,
                                    @IsZNTCheck,
                                    @IsDARCheck,
                                    @IsReentryDelayCheck,
                                    @IsDiagnosisPhytoActive,
                                    @IsActionDiagnosisPhytoActive,
                                    @IsFertiDiagnosisActive,
                                    @IsActionFertiDiagnosisActive,
                                    @IsSaturdayChecked,
                                    @IsSundayChecked,
                                    @IsPublicHolidaysChecked,
                                    @IsEvePublicHolidaysChecked,
                                    @IsMaxActiveSubstanceCheck,
                                    @IsClosedFertiDiagnosisActive,
                                    @IsSpecificationDiagnosticsChecked,
                                    @IsPPFSpecificationDiagChecked,
                                    @IsSpecificationDiagInPlot,
                                    @IsDomainSpecificationDiagActiv,
                                    @IsMinimalDose,
                                    @IsDiagPhytoExclusionAllowed,
                                    @SpecificationDiagnosisSettingsId
                                    );";

                    using (var command = session.CreateSqlCommand(queryInsert))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The new row's Id is taken from settings.SettingsId. The UPDATE path
                        // bound diagnosisDomainSettings.Id to @Id; both read the same object,
                        // through two different properties.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", settings.SettingsId));
                        // @ThirdId is created from its name alone. LoadDataBaseSettings and the
                        // UPDATE only find rows whose ThirdId IS NULL, so the inserted row must
                        // carry NULL there to be found again.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyAuthorizationCheck", diagnosisDomainSettings.IsSupplyAuthorizationCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApprovalDoseCheck", diagnosisDomainSettings.IsApprovalDoseCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMixtureCheck", diagnosisDomainSettings.IsMixtureCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApplicationMaxNumberCheck", diagnosisDomainSettings.IsApplicationMaxNumberCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsZNTCheck", diagnosisDomainSettings.IsZNTCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDARCheck", diagnosisDomainSettings.IsDARCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsReentryDelayCheck", diagnosisDomainSettings.IsReentryDelayCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDiagnosisPhytoActive", diagnosisDomainSettings.IsDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionDiagnosisPhytoActive", diagnosisDomainSettings.IsActionDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsFertiDiagnosisActive", diagnosisDomainSettings.IsFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionFertiDiagnosisActive", diagnosisDomainSettings.IsActionFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSaturdayChecked", diagnosisDomainSettings.IsSaturdayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSundayChecked", diagnosisDomainSettings.IsSundayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPublicHolidaysChecked", diagnosisDomainSettings.IsPublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsEvePublicHolidaysChecked", diagnosisDomainSettings.IsEvePublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMaxActiveSubstanceCheck", diagnosisDomainSettings.IsActiveSubstanceCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsClosedFertiDiagnosisActive", diagnosisDomainSettings.IsClosedFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagnosticsChecked", diagnosisDomainSettings.IsSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPPFSpecificationDiagChecked", diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagInPlot", diagnosisDomainSettings.IsSpecificationDiagInPlot));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDomainSpecificationDiagActiv", diagnosisDomainSettings.IsDomainSpecificationDiagActiv));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsMinimalDose", diagnosisDomainSettings.IsMinimalDose));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDiagPhytoExclusionAllowed", diagnosisDomainSettings.IsDiagPhytoExclusionAllowed));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SpecificationDiagnosisSettingsId", specificationDiagnosisSettingsId));
                        command.ExecuteNonQuery();
                    }
                }

                // Complete is called only while businessResult is still successful. A failed
                // upsert or delete merged above keeps the session from being completed, even
                // though the main row statements have already been executed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the current domain's domain-wide settings as a collection. The collection is
        /// empty when nothing matches, and null is returned after a SqlException has been analysed
        /// into businessResult. The query text depends on filterBase: incremental synchronisation
        /// to a device gets an IF EXISTS / ELSE statement, and every other case gets a single
        /// marked SELECT that SqlQueryService.CompleteQuery finishes.
        /// </summary>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // A null filterBase is rejected before anything else. The sync check receives true
            // only for incremental synchronisation.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro);

            businessResult = new BusinessResult();
            Connect connectLocal = null;
            // Built by concatenation: the optional 'IF EXISTS(' prefix, the main marked SELECT,
            // and, for devices only, the closing parenthesis with two alternative SELECTs. A final
            // ' ; ' ends every variant.
            string query = string.Empty;

            try
            {
                // The same two-part condition (incremental sync with a DeviceSyncFilter) is tested
                // four times in this method: for the prefix, the suffix, the extra parameter and
                // the keyword handling. All four tests must stay identical, or the query text and
                // its parameters will disagree. Example: incremental sync with a filter of another
                // type takes the non-device path at every test.
                if (filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro &&
                    filterBase.SyncFilter is DeviceSyncFilter)
                {
                    // Opens a parenthesis that the device branch below closes, turning the main
                    // SELECT into the EXISTS test.
                    query += "IF EXISTS(";
                }
                // The @SELECT, @FROM and @WHERE markers are part of the text and get no Parameters
                // entry. Every path later passes the command to either UnmarkMainSqlWord or
                // CompleteQuery before it is executed.
                query += @"  @SELECT
                                    PV.DiagnosisDomainSettings.Id,
                                    PV.DiagnosisDomainSettings.ThirdId,
                                    PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                    PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                    PV.DiagnosisDomainSettings.IsMixtureCheck,
                                    PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                    PV.DiagnosisDomainSettings.IsZNTCheck,
                                    PV.DiagnosisDomainSettings.IsDARCheck,
                                    PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                    PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                    PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                    PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                    PV.DiagnosisDomainSettings.IsSundayChecked,
                                    PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                    PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                    PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                    PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                    PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                    PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                    PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                    PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                    PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId,
                                    PV.DiagnosisDomainSettings.IsMinimalDose,
                                    PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                    SDS.URL,
                                    SDS.Login,
                                    SDS.Password

                            @FROM
                                PV.DiagnosisDomainSettings
                            LEFT JOIN PV.SpecificationDiagnosisSettings SDS 
                                ON SDS.Id = PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId
                                    AND SDS.DomainId = PV.DiagnosisDomainSettings.DomainId
                            @WHERE
                                PV.DiagnosisDomainSettings.DomainId = @DomainId
                                AND
                                PV.DiagnosisDomainSettings.ThirdId IS NULL ";

                // The two SELECTs appended here are written without markers and repeat the full
                // column list. A column added to the main SELECT must also be added to both of
                // them and to the reader loop below.
                if (filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro &&
                    filterBase.SyncFilter is DeviceSyncFilter)
                {
                    // Device branch. If the current domain has a domain-wide row, that row is
                    // returned. Otherwise the ELSE part returns every row of the domain passed as
                    // @LanlavikDomainId, with no ThirdId filter, so that a device still receives
                    // settings.
                    query += @" )
                                    SELECT
                                            PV.DiagnosisDomainSettings.Id,
                                            PV.DiagnosisDomainSettings.ThirdId,
                                            PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                            PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                            PV.DiagnosisDomainSettings.IsMixtureCheck,
                                            PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                            PV.DiagnosisDomainSettings.IsZNTCheck,
                                            PV.DiagnosisDomainSettings.IsDARCheck,
                                            PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                            PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                            PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                            PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                            PV.DiagnosisDomainSettings.IsSundayChecked,
                                            PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                            PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                            PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                            PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                            PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                            PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                            PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                            PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId,
                                            PV.DiagnosisDomainSettings.IsMinimalDose,
                                            PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                            SDS.URL,
                                            SDS.Login,
                                            SDS.Password

                                    FROM
                                        PV.DiagnosisDomainSettings
                                    LEFT JOIN PV.SpecificationDiagnosisSettings SDS 
                                        ON SDS.Id = PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId
                                            AND SDS.DomainId = PV.DiagnosisDomainSettings.DomainId
                                    WHERE
                                        PV.DiagnosisDomainSettings.DomainId = @DomainId
                                        AND
                                        PV.DiagnosisDomainSettings.ThirdId IS NULL
                                ELSE
                                    SELECT
                                            PV.DiagnosisDomainSettings.Id,
                                            PV.DiagnosisDomainSettings.ThirdId,
                                            PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                            PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                            PV.DiagnosisDomainSettings.IsMixtureCheck,
                                            PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                            PV.DiagnosisDomainSettings.IsZNTCheck,
                                            PV.DiagnosisDomainSettings.IsDARCheck,
                                            PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                            PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                            PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                            PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                            PV.DiagnosisDomainSettings.IsSundayChecked,
                                            PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                            PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                            PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                            PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                            PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                            PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                            PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                            PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                            PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId,
                                            PV.DiagnosisDomainSettings.IsMinimalDose,
                                            PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                            SDS.URL,
                                            SDS.Login,
                                            SDS.Password
                                    FROM
                                        PV.DiagnosisDomainSettings
                                    LEFT JOIN PV.SpecificationDiagnosisSettings SDS 
                                        ON SDS.Id = PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId
                                            AND SDS.DomainId = PV.DiagnosisDomainSettings.DomainId
                                    WHERE
                                        PV.DiagnosisDomainSettings.DomainId = @LanlavikDomainId ";
                }

                // Terminates every variant, including the IF/ELSE form.
                query += " ; ";

                connectLocal = DalHelper.GetConnectLocal(connect);
                SqlCommand command;
                using (command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // The domain is read from the ambient ServiceContext rather than from any
                    // argument of this method.
                    int domainId = ServiceContext.Current.DomainId;
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                    if (filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro &&
                        filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        // Only the device branch references @LanlavikDomainId, so this parameter is
                        // added only for that branch.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    }

                    // Applies to every incremental sync, device or not. Depending on the current
                    // action, the sync context's last added or last updated entity id is reset to
                    // the string form of Guid.Empty before reading. Any other action leaves both
                    // ids untouched.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro)
                    {
                        SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
                        if (syncAction == SyncAction.Add)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                        }
                        if (syncAction == SyncAction.Update)
                        {
                            SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }
                    }

                    // In the device statement the marked keywords occur only inside the EXISTS
                    // test, and UnmarkMainSqlWord is applied to them. Every other path goes
                    // through CompleteQuery, which is given the table name and its Id column.
                    if (filterBase.FilterInfoLevels == FilterInfoLevels.IncrementalSynchro &&
                    filterBase.SyncFilter is DeviceSyncFilter)
                    {
                        SqlQueryService.UnmarkMainSqlWord(command);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(command, "PV.DiagnosisDomainSettings", "Id");
                    }

                    // The reader, and the return inside it, sit within the command's using and the
                    // outer try. Returning the collection therefore still disposes the reader and
                    // the command and runs the finally that releases connectLocal.
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        SettingsBaseCollection settingsBases;
                        settingsBases = new SettingsBaseCollection();
                        while (dataReader.Read())
                        {
                            DiagnosisDomainSettings diagnosisDomainSettings = new DiagnosisDomainSettings();
                            // Id is read through SyncSqlQueryService.GetEntityId<Guid> here, not
                            // through GetGuidFromDataReader as in LoadDataBaseSettings. Keep that
                            // difference in mind when copying the mapping between the two loaders.
                            diagnosisDomainSettings.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                            diagnosisDomainSettings.IsSupplyAuthorizationCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSupplyAuthorizationCheck");
                            diagnosisDomainSettings.IsApprovalDoseCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsApprovalDoseCheck");
                            diagnosisDomainSettings.IsMixtureCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMixtureCheck");
                            diagnosisDomainSettings.IsApplicationMaxNumberCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsApplicationMaxNumberCheck");
                            diagnosisDomainSettings.IsZNTCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsZNTCheck");
                            diagnosisDomainSettings.IsDARCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDARCheck");
                            diagnosisDomainSettings.IsReentryDelayCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsReentryDelayCheck");
                            diagnosisDomainSettings.IsDiagnosisPhytoActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDiagnosisPhytoActive");
                            diagnosisDomainSettings.IsActionDiagnosisPhytoActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsActionDiagnosisPhytoActive");
                            diagnosisDomainSettings.IsFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsFertiDiagnosisActive");
                            diagnosisDomainSettings.IsActionFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsActionFertiDiagnosisActive");
                            diagnosisDomainSettings.IsSaturdayChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSaturdayChecked");
                            diagnosisDomainSettings.IsSundayChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSundayChecked");
                            diagnosisDomainSettings.IsPublicHolidaysChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPublicHolidaysChecked");
                            diagnosisDomainSettings.IsEvePublicHolidaysChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsEvePublicHolidaysChecked");
                            // Same renamed pairs as in LoadDataBaseSettings:
                            // IsMaxActiveSubstanceCheck, IsSpecificationDiagChecked and
                            // IsPPFSpecificationDiagChecked map to differently named properties.
                            diagnosisDomainSettings.IsActiveSubstanceCheck = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMaxActiveSubstanceCheck");
                            diagnosisDomainSettings.IsClosedFertiDiagnosisActive = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsClosedFertiDiagnosisActive");
                            diagnosisDomainSettings.IsSpecificationDiagnosticsChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSpecificationDiagChecked");
                            diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked = SqlQueryService.GetBoolFromDataReader(dataReader, "IsPPFSpecificationDiagChecked");
                            diagnosisDomainSettings.IsDomainSpecificationDiagActiv = SqlQueryService.GetBoolFromDataReader(dataReader, "IsDomainSpecificationDiagActiv");
                            diagnosisDomainSettings.IsSpecificationDiagInPlot = SqlQueryService.GetBoolFromDataReader(dataReader, "IsSpecificationDiagInPlot");
                            diagnosisDomainSettings.IsMinimalDose = SqlQueryService.GetBoolFromDataReader(dataReader, "IsMinimalDose");
                            diagnosisDomainSettings.IsDiagPhytoExclusionAllowed = SqlQueryService.GetBoolFromDataReader(dataReader, "IsDiagPhytoExclusionAllowed");

                            // Same link rule as in LoadDataBaseSettings, but each row gets a fresh
                            // settings object, so rows never share linked settings.
                            Guid specificationDiagnosisSettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "SpecificationDiagnosisSettingsId");
                            if (!specificationDiagnosisSettingsId.IsNullOrEmpty())
                            {
                                diagnosisDomainSettings.SpecificationDiagnosisSettings = new SpecificationDiagnosisSettings();
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId = specificationDiagnosisSettingsId;
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.Url = SqlQueryService.GetStringFromDataReader(dataReader, "URL");
                                diagnosisDomainSettings.SpecificationDiagnosisSettings.Login = SqlQueryService.GetStringFromDataReader(dataReader, "Login");
                                var specificationDiagnosisPassword = SqlQueryService.GetStringFromDataReader(dataReader, "Password");
                                if (!string.IsNullOrEmpty(specificationDiagnosisPassword))
                                {
                                    diagnosisDomainSettings.SpecificationDiagnosisSettings.Password = new AESEncodingHelper().DecryptString(specificationDiagnosisPassword);
                                }
                            }

                            // In the device ELSE branch, every row of the @LanlavikDomainId domain
                            // comes back whatever its ThirdId, and each becomes its own entry in
                            // the collection.
                            settingsBases.Add(diagnosisDomainSettings);
                        }
                        // An empty collection, not null, is returned when no row matched.
                        return settingsBases;
                    }
                }
            }
            catch (SqlException ex)
            {
                // The error is analysed into businessResult, and control falls through to the
                // final return of null.
                new SqlDataExceptionHandlerDiagnosisDomainSettings().Analyze(ex, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            // Reached only after a SqlException, because the successful path returns inside the
            // using blocks.
            return null;
        }

        /// <summary>
        /// Applies a batch of synchronised settings in one TransactionScope, dispatching every item
        /// on SyncSqlQueryService.GetSyncAction(). For Update, each item goes to
        /// AddDiagnosisDomainSettings, whose SQL is an UPDATE of the domain-wide row. For Add, each
        /// goes to UpdateDiagnosticDomainSettings, whose SQL is an INSERT. Any other action writes
        /// nothing. Items are cast to DiagnosisDomainSettings, so a collection holding another
        /// SettingsBase type throws InvalidCastException at that item.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connectLocal = null;

            // The scope option is derived from the caller's connect by DalHelper. The scope
            // commits only through Complete below; disposing it without Complete rolls back the
            // work done inside it.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Read once from the sync context; the action applies to the whole batch.
                    SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
                    if (syncAction == SyncAction.Update)
                    {
                        // Each helper catches its own SqlException and returns it inside a
                        // BusinessResult, so one failing item does not stop the loop. Its
                        // violations are merged here and later block Complete.
                        foreach (DiagnosisDomainSettings diagnosisDomainSetting in settingsBases.Cast<DiagnosisDomainSettings>())
                        {
                            businessResult.Merge(AddDiagnosisDomainSettings(diagnosisDomainSetting, connectLocal));
                        }
                    }
                    else if (syncAction == SyncAction.Add)
                    {
                        foreach (DiagnosisDomainSettings diagnosisDomainSetting in settingsBases.Cast<DiagnosisDomainSettings>())
                        {
                            businessResult.Merge(UpdateDiagnosticDomainSettings(diagnosisDomainSetting, connectLocal));
                        }
                    }
                    // A single violation from any item leaves the scope uncompleted, so the whole
                    // batch is rolled back when the scope is disposed.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException escaping to this level skips Complete, so the scope rolls
                    // back; the error is recorded in businessResult instead of being thrown.
                    new SqlDataExceptionHandlerDiagnosisDomainSettings().Analyze(ex, businessResult);
                }
                finally
                {
                    // Runs before the transaction scope is disposed, because this finally sits
                    // inside the using.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Writes one synchronised item onto the current domain's domain-wide row. It upserts or
        /// deletes the linked specification row, then UPDATEs the row matched by DomainId and
        /// ThirdId IS NULL. It never inserts, and the affected count is not read, so when the
        /// domain has no such row the item is not stored. Errors come back inside the returned
        /// BusinessResult, merged with the upsert and delete results.
        /// </summary>
        private static BusinessResult AddDiagnosisDomainSettings(DiagnosisDomainSettings diagnosisDomainSettings, Connect connect)
        {
            var businessResult = new BusinessResult();

            Guid? specificationDiagnosisSettingsId = null;
            // Same rule as SaveDataBaseSettings: any one non-empty field among URL, login and
            // password triggers an upsert of the linked object.
            if (diagnosisDomainSettings.SpecificationDiagnosisSettings != null)
            {
                if (
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Url.IsNullOrEmpty() ||
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Login.IsNullOrEmpty() ||
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Password.IsNullOrEmpty()
                )
                {
                    var localResult = SpecificationDiagnosisSettingsDalService.Upsert(
                        diagnosisDomainSettings.SpecificationDiagnosisSettings,
                        connect
                    );
                    businessResult.Merge(localResult);
                    // A null or empty id from the upsert becomes a null link, the same rule as in
                    // SaveDataBaseSettings.
                    if (localResult.Value.IsNullOrEmpty())
                    {
                        specificationDiagnosisSettingsId = null;
                    }
                    else
                    {
                        specificationDiagnosisSettingsId = localResult.Value;
                    }
                }
            }
            // Runs before the UPDATE below, so at the moment of the delete the domain row still
            // holds its previous SpecificationDiagnosisSettingsId. The UPDATE then writes a null
            // link, because no upsert ran in this case.
            if (diagnosisDomainSettings.SpecificationDiagnosisSettings != null &&
                diagnosisDomainSettings.SpecificationDiagnosisSettings.Url.IsNullOrEmpty() &&
                diagnosisDomainSettings.SpecificationDiagnosisSettings.Login.IsNullOrEmpty() &&
                diagnosisDomainSettings.SpecificationDiagnosisSettings.Password.IsNullOrEmpty() &&
                !diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId.IsNullOrEmpty()
            )
            {
                businessResult.Merge(SpecificationDiagnosisSettingsDalService.Delete(diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId, connect));
            }


            // The SET list here includes the IsMinimalDose assignment, so a synchronised update
            // writes that column as well.
            var query = @"  UPDATE
                                           PV.DiagnosisDomainSettings
                                    SET
                                           PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck = @IsSupplyAuthorizationCheck,
                                           PV.DiagnosisDomainSettings.IsApprovalDoseCheck = @IsApprovalDoseCheck,
                                           PV.DiagnosisDomainSettings.IsMixtureCheck = @IsMixtureCheck,
                                           PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck = @IsApplicationMaxNumberCheck,
                                           PV.DiagnosisDomainSettings.IsZNTCheck = @IsZNTCheck,
                                           PV.DiagnosisDomainSettings.IsDARCheck = @IsDARCheck,
                                           PV.DiagnosisDomainSettings.IsReentryDelayCheck = @IsReentryDelayCheck,
                                           PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive = @IsDiagnosisPhytoActive,
                                           PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive = @IsActionDiagnosisPhytoActive,
                                           PV.DiagnosisDomainSettings.IsFertiDiagnosisActive = @IsFertiDiagnosisActive,
                                           PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive = @IsActionFertiDiagnosisActive,
                                           PV.DiagnosisDomainSettings.IsSaturdayChecked = @IsSaturdayChecked,
                                           PV.DiagnosisDomainSettings.IsSundayChecked = @IsSundayChecked,
                                           PV.DiagnosisDomainSettings.IsPublicHolidaysChecked = @IsPublicHolidaysChecked,
                                           PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked = @IsEvePublicHolidaysChecked,
                                           PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck = @IsMaxActiveSubstanceCheck,
                                           PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive = @IsClosedFertiDiagnosisActive,
                                           PV.DiagnosisDomainSettings.IsSpecificationDiagChecked = @IsSpecificationDiagnosticsChecked,
                                           PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked = @IsPPFSpecificationDiagChecked,
                                           PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot = @IsSpecificationDiagInPlot,
                                           PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv = @IsDomainSpecificationDiagActiv,
                                           PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed = @IsDiagPhytoExclusionAllowed,
                                           PV.DiagnosisDomainSettings.IsMinimalDose = @IsMinimalDose,
                                           PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId = @SpecificationDiagnosisSettingsId
                                    WHERE
                                            PV.DiagnosisDomainSettings.ThirdId IS NULL
                                            AND
                                            PV.DiagnosisDomainSettings.DomainId = @DomainId;";

            // The SQL error of this item is caught here and returned rather than thrown. This is
            // what lets SaveAllClientLevelsSettings continue with the next item.
            if (diagnosisDomainSettings != null)
            {
                try
                {
                    // Runs on the connection passed in, which SaveAllClientLevelsSettings obtained
                    // inside its TransactionScope.
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", diagnosisDomainSettings.Id));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyAuthorizationCheck", diagnosisDomainSettings.IsSupplyAuthorizationCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApprovalDoseCheck", diagnosisDomainSettings.IsApprovalDoseCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMixtureCheck", diagnosisDomainSettings.IsMixtureCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApplicationMaxNumberCheck", diagnosisDomainSettings.IsApplicationMaxNumberCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsZNTCheck", diagnosisDomainSettings.IsZNTCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDARCheck", diagnosisDomainSettings.IsDARCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsReentryDelayCheck", diagnosisDomainSettings.IsReentryDelayCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDiagnosisPhytoActive", diagnosisDomainSettings.IsDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionDiagnosisPhytoActive", diagnosisDomainSettings.IsActionDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsFertiDiagnosisActive", diagnosisDomainSettings.IsFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionFertiDiagnosisActive", diagnosisDomainSettings.IsActionFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSaturdayChecked", diagnosisDomainSettings.IsSaturdayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSundayChecked", diagnosisDomainSettings.IsSundayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPublicHolidaysChecked", diagnosisDomainSettings.IsPublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsEvePublicHolidaysChecked", diagnosisDomainSettings.IsEvePublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMaxActiveSubstanceCheck", diagnosisDomainSettings.IsActiveSubstanceCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsClosedFertiDiagnosisActive", diagnosisDomainSettings.IsClosedFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagnosticsChecked", diagnosisDomainSettings.IsSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPPFSpecificationDiagChecked", diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagInPlot", diagnosisDomainSettings.IsSpecificationDiagInPlot));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDomainSpecificationDiagActiv", diagnosisDomainSettings.IsDomainSpecificationDiagActiv));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDiagPhytoExclusionAllowed", diagnosisDomainSettings.IsDiagPhytoExclusionAllowed));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsMinimalDose", diagnosisDomainSettings.IsMinimalDose));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SpecificationDiagnosisSettingsId", specificationDiagnosisSettingsId));
                        // Both private helpers pass their command to the sync helper with the
                        // MaterielPlotSettings concept just before execution; a change to the
                        // concept in one should be weighed for the other.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.MaterielPlotSettings, command);
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerDiagnosisDomainSettings().Analyze(ex, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Inserts one synchronised item as a new domain-wide row that keeps the item's own Id.
        /// Unlike the other writers, it creates the linked row with
        /// SpecificationDiagnosisSettingsDalService.Add and links it by the object's existing
        /// SettingsId, not by an id returned from Upsert. There is no delete branch: blank linked
        /// settings simply give a null link. If a row with that Id already exists, the result
        /// depends on the table's constraints, and any SqlException is returned inside the
        /// BusinessResult.
        /// </summary>
        private static BusinessResult UpdateDiagnosticDomainSettings(DiagnosisDomainSettings diagnosisDomainSettings, Connect connect)
        {
            var businessResult = new BusinessResult();
            Guid? specificationDiagnosisSettingsId = null;
            if (diagnosisDomainSettings.SpecificationDiagnosisSettings != null)
            {
                if (
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Url.IsNullOrEmpty() ||
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Login.IsNullOrEmpty() ||
                    !diagnosisDomainSettings.SpecificationDiagnosisSettings.Password.IsNullOrEmpty()
                )
                {
                    // The result of Add is merged but not inspected. The INSERT below uses
                    // SettingsId whether or not Add succeeded, and a violation merged here later
                    // blocks the batch commit.
                    businessResult.Merge(
                        SpecificationDiagnosisSettingsDalService.Add(
                            diagnosisDomainSettings.SpecificationDiagnosisSettings,
                            connect
                        )
                    );
                    // The link id is the object's own SettingsId, so it must already be set on the
                    // incoming item.
                    specificationDiagnosisSettingsId = diagnosisDomainSettings.SpecificationDiagnosisSettings.SettingsId;
                }
                else
                {
                    // Linked object present but blank: no linked row is created, and the new row
                    // gets a null link.
                    specificationDiagnosisSettingsId = null;
                }
            }

            // The VALUES list must follow the column list position by position. @DomainId and
            // @ThirdId come from parameter helpers, not from the item.
            var query = @"  INSERT INTO PV.DiagnosisDomainSettings
                                                (PV.DiagnosisDomainSettings.Id,
                                                PV.DiagnosisDomainSettings.DomainId,
                                                PV.DiagnosisDomainSettings.ThirdId,
                                                PV.DiagnosisDomainSettings.IsSupplyAuthorizationCheck,
                                                PV.DiagnosisDomainSettings.IsApprovalDoseCheck,
                                                PV.DiagnosisDomainSettings.IsMixtureCheck,
                                                PV.DiagnosisDomainSettings.IsApplicationMaxNumberCheck,
                                                PV.DiagnosisDomainSettings.IsZNTCheck,
                                                PV.DiagnosisDomainSettings.IsDARCheck,
                                                PV.DiagnosisDomainSettings.IsReentryDelayCheck,
                                                PV.DiagnosisDomainSettings.IsDiagnosisPhytoActive,
                                                PV.DiagnosisDomainSettings.IsActionDiagnosisPhytoActive,
                                                PV.DiagnosisDomainSettings.IsFertiDiagnosisActive,
                                                PV.DiagnosisDomainSettings.IsActionFertiDiagnosisActive,
                                                PV.DiagnosisDomainSettings.IsSaturdayChecked,
                                                PV.DiagnosisDomainSettings.IsSundayChecked,
                                                PV.DiagnosisDomainSettings.IsPublicHolidaysChecked,
                                                PV.DiagnosisDomainSettings.IsEvePublicHolidaysChecked,
                                                PV.DiagnosisDomainSettings.IsMaxActiveSubstanceCheck,
                                                PV.DiagnosisDomainSettings.IsClosedFertiDiagnosisActive,
                                                PV.DiagnosisDomainSettings.IsSpecificationDiagChecked,
                                                PV.DiagnosisDomainSettings.IsPPFSpecificationDiagChecked,
                                                PV.DiagnosisDomainSettings.IsSpecificationDiagInPlot,
                                                PV.DiagnosisDomainSettings.IsDomainSpecificationDiagActiv,
                                                PV.DiagnosisDomainSettings.IsMinimalDose,
                                                PV.DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed,
                                                PV.DiagnosisDomainSettings.SpecificationDiagnosisSettingsId

                                                )
                                            VALUES (@Id,
                                                    @DomainId,
                                                    @ThirdId,
                                                    @IsSupplyAuthorizationCheck,
                                                    @IsApprovalDoseCheck,
                                                    @IsMixtureCheck,
                                                    @IsApplicationMaxNumberCheck,
                                                    @IsZNTCheck,
                                                    @IsDARCheck,
                                                    @IsReentryDelayCheck,
                                                    @IsDiagnosisPhytoActive,
                                                    @IsActionDiagnosisPhytoActive,
                                                    @IsFertiDiagnosisActive,
                                                    @IsActionFertiDiagnosisActive,
                                                    @IsSaturdayChecked,
                                                    @IsSundayChecked,
                                                    @IsPublicHolidaysChecked,
                                                    @IsEvePublicHolidaysChecked,
                                                    @IsMaxActiveSubstanceCheck,
                                                    @IsClosedFertiDiagnosisActive,
                                                    @IsSpecificationDiagnosticsChecked,
                                                    @IsPPFSpecificationDiagChecked,
                                                    @IsSpecificationDiagInPlot,
                                                    @IsDomainSpecificationDiagActiv,
                                                    @IsMinimalDose,
                                                    @IsDiagPhytoExclusionAllowed,
                                                    @SpecificationDiagnosisSettingsId
                                                    ); ";

            if (diagnosisDomainSettings != null)
            {
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The item's own Id becomes the key of the inserted row.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", diagnosisDomainSettings.Id));
                        // Same name-only @ThirdId as in SaveDataBaseSettings. The domain-wide
                        // queries find this row again only if it holds NULL there.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId"));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSupplyAuthorizationCheck", diagnosisDomainSettings.IsSupplyAuthorizationCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApprovalDoseCheck", diagnosisDomainSettings.IsApprovalDoseCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMixtureCheck", diagnosisDomainSettings.IsMixtureCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsApplicationMaxNumberCheck", diagnosisDomainSettings.IsApplicationMaxNumberCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsZNTCheck", diagnosisDomainSettings.IsZNTCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDARCheck", diagnosisDomainSettings.IsDARCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsReentryDelayCheck", diagnosisDomainSettings.IsReentryDelayCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsDiagnosisPhytoActive", diagnosisDomainSettings.IsDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionDiagnosisPhytoActive", diagnosisDomainSettings.IsActionDiagnosisPhytoActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsFertiDiagnosisActive", diagnosisDomainSettings.IsFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsActionFertiDiagnosisActive", diagnosisDomainSettings.IsActionFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSaturdayChecked", diagnosisDomainSettings.IsSaturdayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSundayChecked", diagnosisDomainSettings.IsSundayChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPublicHolidaysChecked", diagnosisDomainSettings.IsPublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsEvePublicHolidaysChecked", diagnosisDomainSettings.IsEvePublicHolidaysChecked));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsMaxActiveSubstanceCheck", diagnosisDomainSettings.IsActiveSubstanceCheck));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsClosedFertiDiagnosisActive", diagnosisDomainSettings.IsClosedFertiDiagnosisActive));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagnosticsChecked", diagnosisDomainSettings.IsSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPPFSpecificationDiagChecked", diagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSpecificationDiagInPlot", diagnosisDomainSettings.IsSpecificationDiagInPlot));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDomainSpecificationDiagActiv", diagnosisDomainSettings.IsDomainSpecificationDiagActiv));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsMinimalDose", diagnosisDomainSettings.IsMinimalDose));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsDiagPhytoExclusionAllowed", diagnosisDomainSettings.IsDiagPhytoExclusionAllowed));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SpecificationDiagnosisSettingsId", specificationDiagnosisSettingsId));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.MaterielPlotSettings, command);
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerDiagnosisDomainSettings().Analyze(ex, businessResult);
                }
            }
            // The result is empty when the link and the insert raised nothing; otherwise it
            // carries the merged Add result and any analysed SQL error.
            return businessResult;
        }

        /// <summary>
        /// Delegates deletion for the given thirdIds to the base DeleteSettings, passing the table
        /// name and the exception handler type. Errors go into the businessResult supplied by the
        /// caller; this method does not create one.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            base.DeleteSettings<DiagnosisDomainSettings, SqlDataExceptionHandlerDiagnosisDomainSettings>(thirdIds, "PV.DiagnosisDomainSettings", connect, businessResult);
        }
    }
}
