/*
 * Stores and restores the per-form screen layout, called a format, in SQL Server tables: the
 * display modes with their sidebar, map camera and split layout, and the data grid columns with
 * their width, visibility, sort and grouping. A format belongs to a form and to either the current
 * third, the current domain, or the Lanlavik domain. LoadFormat resolves the format id by falling
 * back through those levels, and LoadMainFormatState then reads the PV.Format_DisplayMode,
 * PV_System.DataGrid, PV.Format_DataGridColumn and PV.Format_Characteristic rows into the flat
 * FormatStates list of a MainFormatState. SaveFormat takes that list apart with
 * GetComponentsFormatToSave, finds or inserts the PV.Format row, and writes each child row by
 * trying an UPDATE and running the matching INSERT when no row was affected. Helpers return their
 * own BusinessResult objects for the caller to merge, and later save steps run only while the
 * merged result still reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Transactions;

using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common
{
	#region FormatService

	/// <summary>
	/// Declares no instance fields, only two constant control names and the static SyncConcept.
	/// Each public entry point either opens its own Connect or works on the one it is given, and
	/// threads a BusinessResult through the private helpers.
	/// </summary>
	public class FormatService : ServiceBase, IFormatService
	{
        /// <summary>
        /// Name given to the sidebar state that LoadMainFormatState builds from the Map
        /// display-mode row. On save the sidebar is recognised by its DisplayDataMode, not by this
        /// name.
        /// </summary>
        private const String MapSidebarControlName = "xMapSidebarControl";
        /// <summary>
        /// Name given to the sidebar state built from the Text display-mode row, which on save is
        /// likewise matched by DisplayDataMode.
        /// </summary>
        private const String TextSidebarControlName = "xTextSidebarControl";

        #region Syncronisation
        /// <summary>
        /// Passed to every LockRecordWithSyncContext call in this class and to UseContextInQuery in
        /// InsertFormat, so all those sync calls use the Format concept.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.Format; } }
		#endregion

        #region ExecuteFormatDataGridColumnQuery
        /// <summary>
        /// Runs one statement, parameters.FormatQuery, for a single grid column and returns the
        /// affected row count in Value. MergeFormatDataGridColumns reads 0 as "no row yet" and
        /// reruns the same parameters with the insert text. One parameter set serves the
        /// plain-column and the characteristic statements, so each statement ignores some of the
        /// bound values.
        /// </summary>
        private BusinessResult<Int32> ExecuteFormatDataGridColumnQuery(Connect connect, FormatDataGridParameters parameters)
        {
            Int32 returnValue = 0;
            BusinessResult<Int32> businessResult = new BusinessResult<Int32>();

            using (SqlCommand cdm = connect.CreateSqlCommand(parameters.FormatQuery))
            {
                cdm.Parameters.Clear();
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", parameters.FormatId));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DataGridId", parameters.DataGridId));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateStringParameter("@Name", parameters.DataGridColumn.Name));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateDecimalParameter("@Width", (Decimal?)parameters.DataGridColumn.Width));
                // A null IsVisible is written as 0, just like false, because only an explicit true
                // yields 1.
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsVisible", parameters.DataGridColumn.IsVisible == true ? 1 : 0));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateShortWithBoolParameter("@IsGroup", parameters.IsGroup));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@FormatDataGridColumnOrder", parameters.DataGridColumn.Order));
                // @CharacteristicId is bound only for characteristic columns.
                // MergeFormatDataGridColumns resets the property to null for plain columns, so a
                // previous column's id is never carried over.
                if (parameters.CharacteristicId != null)
                {
                    cdm.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@CharacteristicId", parameters.CharacteristicId.Value));
                }
                // Maps the grid's ListSortDirection onto the stored FormatSortDirections codes. A
                // column without a direction gets the NoSort code, so @IsSort is bound in every
                // case. LoadMainFormatState reverses this mapping and turns any other stored code
                // back into null.
                if (parameters.DataGridColumn.SortDirection != null)
                {
                    switch (parameters.DataGridColumn.SortDirection)
                    {
                        case ListSortDirection.Ascending:
                            {
                                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsSort", (Int32)FormatSortDirections.Ascending));
                                break;
                            }
                        case ListSortDirection.Descending:
                            {
                                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsSort", (Int32)FormatSortDirections.Descending));
                                break;
                            }
                    }
                }
                else
                {
                    cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsSort", (Int32)FormatSortDirections.NoSort));
                }
                // The column's rank among sorted columns; GetSortLookupFormat returns its rows
                // ordered by this value.
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@OrderSort", parameters.DataGridColumn.SortOrder));
                // The column's index in GroupDescriptions, or 0 when it is not grouped. @IsGroup
                // tells these two zero cases apart.
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@OrderGroup", parameters.OrderGroup));

                // Locks the owning PV.Format row in the sync context before the write. Problems
                // the lock reports go into businessResult, whose Value is filled with the row
                // count afterwards.
                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Format", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = parameters.FormatId.ToString() } }, connect, businessResult);
                // A SqlException here is recorded as a trace event carrying the format, grid,
                // column and characteristic ids, and is then swallowed. returnValue stays 0 and no
                // violation is added, so the caller sees "no row affected" and, after an update,
                // goes on to run the insert.
                try
                {
                    returnValue = cdm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    TraceEventParameters traceParameters = new TraceEventParameters();
                    traceParameters.SetProperty("Message", ex.Message);
                    traceParameters.SetProperty("FormatId", parameters.FormatId.ToString());
                    traceParameters.SetProperty("DataGridId", parameters.DataGridId.ToString());
                    traceParameters.SetProperty("DataGridColumnName", parameters.DataGridColumn?.Name);
                    if (parameters.CharacteristicId != null)
                    {
                        traceParameters.SetProperty("CharacteristicId", parameters.CharacteristicId.Value.ToString());
                    }
                    Trace.TrackEvent("Bug 185681", traceParameters);
                }
            }

            businessResult.Value = returnValue;

            return businessResult;
        }
        #endregion

        #region ExecuteFormatDisplayModeQuery
        /// <summary>
        /// Writes one PV.Format_DisplayMode row with its sidebar values and, when given, the map
        /// camera values. It returns the affected row count so SaveMapDisplayMode can fall back
        /// from its UPDATE text to its INSERT text. LayoutTypeId is always bound as Vertical and
        /// IsCurrentDisplayMode as 1, but the UPDATE texts do not set those columns, so they take
        /// effect only on insert. SaveFormatDisplayMode resets the current-mode flags afterwards.
        /// </summary>
        private Int32 ExecuteFormatDisplayModeQuery(Connect connect, String query, Guid localFormatId, Int32 displayModeId, Boolean isDetailExpanded, SidebarControlFormatState sidebarControlFormatState, MapPositioningControlFormatState mapPositioningControlFormatState, BusinessResult businessResult)
        {
        	Int32 returnValue = 0;

        	using (SqlCommand cdm = connect.CreateSqlCommand(query))
        	{
        		cdm.Parameters.Clear();
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", localFormatId));
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DisplayModeId", displayModeId));
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@LayoutTypeId", (Int32)LayoutTypes.Vertical));
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsDetailExpanded", isDetailExpanded == true ? 1 : 0));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsCurrentDisplayMode", 1));
				// With no sidebar state the row is written as closed. Example: for current mode
				// Form, IsSidebarOpen is 0, SidebarWidth is -1 and IndexCurrentSidebarItem is 1.
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsSidebarOpen", sidebarControlFormatState != null && sidebarControlFormatState.IsOpen ? 1 : 0));
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@SidebarWidth", sidebarControlFormatState != null ? sidebarControlFormatState.Width : -1));
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IndexCurrentSidebarItem", sidebarControlFormatState != null ? sidebarControlFormatState.IndexCurrentSidebarItem : 1));
				// The five camera parameters are bound only when a positioning state exists. The
				// Map statements in SaveMapDisplayMode reference them and the shorter statements
				// do not, so the Map statements need a non-null positioning state.
				if (mapPositioningControlFormatState != null)
				{
					cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@X", mapPositioningControlFormatState.X));
					cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@Y", mapPositioningControlFormatState.Y));
					cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@AngleX", mapPositioningControlFormatState.AngleX));
					cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@AngleZ", mapPositioningControlFormatState.AngleZ));
					cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@Scale", mapPositioningControlFormatState.Scale));
				}
                // The PV.Format row is locked before the write, and lock problems are added to the
                // caller's businessResult. A SqlException from the statement itself is not caught
                // here and propagates to the caller.
                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Format", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = localFormatId.ToString() } }, connect, businessResult);
        		returnValue = cdm.ExecuteNonQuery();
        	}

			return returnValue;
        }
        #endregion

        #region ExecuteFormatDisplayModesQuery
        /// <summary>
        /// Writes the split layout of one display mode: the expanded flag, the master and detail
        /// sizes and the layout type, all read from displayDataControlFormatStates[displayMode].
        /// That key must be present, or the lookup throws KeyNotFoundException. It returns the
        /// affected row count so MergeDisplayMode can fall back from UPDATE to INSERT.
        /// </summary>
        private static Int32 ExecuteFormatDisplayModesQuery(Connect connect, String query, Guid localFormatId, Int32 displayModeId, String displayMode, Dictionary<String, DisplayDataControlFormatState> displayDataControlFormatStates, BusinessResult businessResult)
        {
        	Int32 returnValue = 0;

        	using (SqlCommand cdm = connect.CreateSqlCommand(query))
        	{
        		cdm.Parameters.Clear();
        		cdm.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
        		cdm.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", localFormatId));
        		cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DisplayModeId", displayModeId));
				cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@IsDetailExpanded", displayDataControlFormatStates[displayMode].IsSlaveExpanded == true ? 1 : 0));
        		cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@MasterSize", displayDataControlFormatStates[displayMode].MasterSize));
        		cdm.Parameters.Add(DalTools.SqlQueryService.CreateDoubleParameter("@DetailSize", displayDataControlFormatStates[displayMode].SlaveSize));
                // Only the exact string "Vertical" maps to the vertical layout. Any other value is
                // saved as Horizontal, including the null that LoadMainFormatState produces for an
                // unknown LayoutTypeId.
                cdm.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@LayoutTypeId", displayDataControlFormatStates[displayMode].LayoutType == "Vertical" ? (int)LayoutTypes.Vertical : (int)LayoutTypes.Horizontal));
                // As in the other display-mode writer, the lock comes before the statement, and a
                // SqlException from the statement is not caught here.
                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Format", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = localFormatId.ToString() } }, connect, businessResult);
        		returnValue = cdm.ExecuteNonQuery();
        	}

			return returnValue;
        }
        #endregion

        #region GetDisplayModeNameFromId
        /// <summary>
        /// Turns a stored DisplayModeId into the mode name the client states use;
        /// GetDisplayModeIdFromName is its inverse. An id not listed here yields "None".
        /// </summary>
        private static String GetDisplayModeNameFromId(Int32 displayModeId)
        {
            String displayModeName = null;

            switch (displayModeId)
            {
                case (Int32)DisplayModes.Text:
                    {
                        displayModeName = "Text";
                        break;
                    }
                case (Int32)DisplayModes.Map:
                    {
                        displayModeName = "Map";
                        break;
                    }
                case (Int32)DisplayModes.ImageSmall:
                    {
                        displayModeName = "ImageWithSmallSize";
                        break;
                    }
                case (Int32)DisplayModes.ImageNormal:
                    {
                        displayModeName = "ImageWithNormalSize";
                        break;
                    }
                case (Int32)DisplayModes.ImageLarge:
                    {
                        displayModeName = "ImageWithLargeSize";
                        break;
                    }
                case (Int32)DisplayModes.TimeLineOneWeek:
                    {
                        displayModeName = "TimeLineOneWeek";
                        break;
                    }
                case (Int32)DisplayModes.TimeLineTwoWeeks:
                    {
                        displayModeName = "TimeLineTwoWeeks";
                        break;
                    }
                case (Int32)DisplayModes.TimeLineOneMonth:
                    {
                        displayModeName = "TimeLineOneMonth";
                        break;
                    }
                case (Int32)DisplayModes.Form:
                    {
                        displayModeName = "Form";
                        break;
                    }
                default:
                    {
                        displayModeName = "None";
                        break;
                    }
            }

            return displayModeName;
        }
        #endregion

        #region GetDisplayModeIdFromName
        /// <summary>
        /// Inverse of GetDisplayModeNameFromId. An unknown name, or null, falls to the default
        /// branch and yields 0, which SaveFormat and MergeDisplayMode treat as "skip this mode".
        /// </summary>
        private static Int32 GetDisplayModeIdFromName(String displayModeName)
        {
            Int32 displayModeId = 0;

            switch (displayModeName)
            {
                case "None":
                    {
                        displayModeId = (Int32)DisplayModes.None;
                        break;
                    }
                case "Text":
                    {
                        displayModeId = (Int32)DisplayModes.Text;
                        break;
                    }
                case "Map":
                    {
                        displayModeId = (Int32)DisplayModes.Map;
                        break;
                    }
                case "ImageWithSmallSize":
                    {
                        displayModeId = (Int32)DisplayModes.ImageSmall;
                        break;
                    }
                case "ImageWithNormalSize":
                    {
                        displayModeId = (Int32)DisplayModes.ImageNormal;
                        break;
                    }
                case "ImageWithLargeSize":
                    {
                        displayModeId = (Int32)DisplayModes.ImageLarge;
                        break;
                    }
                case "TimeLineOneWeek":
                    {
                        displayModeId = (Int32)DisplayModes.TimeLineOneWeek;
                        break;
                    }
                case "TimeLineTwoWeeks":
                    {
                        displayModeId = (Int32)DisplayModes.TimeLineTwoWeeks;
                        break;
                    }
                case "TimeLineOneMonth":
                    {
                        displayModeId = (Int32)DisplayModes.TimeLineOneMonth;
                        break;
                    }
                case "Form":
                    {
                        displayModeId = (Int32)DisplayModes.Form;
                        break;
                    }
                default:
                    {
                        displayModeId = 0;
                        break;
                    }
            }

            return displayModeId;
        }
        #endregion

        #region GetFormatIds
        /// <summary>
        /// Lists format ids with their form id and IdForm for the sync layer, filtered by the
        /// filter's context level. SQL errors become violations on businessResult instead of
        /// exceptions, and the list is returned as far as it was read.
        /// </summary>
        public List<Format> GetFormatIds(FormatFilter filter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "FormatFilter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.AtCreationForView);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The current sync action shapes both the SQL and the reader. When deleting for a
            // view, no WHERE clause is added and only Id is read from each row.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();	
			// The base query joins each format to its form so that FormId and IdForm can be
			// returned with it.
			String selectQuery = @"SELECT	PV.Format.Id,
											PV.Format.FormId,
											PV_System.Form.IdForm
						FROM PV.Format
						INNER JOIN PV_System.Form ON (PV.Format.FormId = PV_System.Form.Id)";
            // Example: PVContextLevel.Third yields "WHERE PV.Format.DomainId = @DomainId AND
            // PV.Format.ThirdId = @ThirdId". Domain swaps the third test for "ThirdId is null".
            // Lanlavik keeps only the domain test, which is bound below to the Lanlavik domain.
            if (syncAction != SyncAction.DeletingForView)
            {
                selectQuery += @" WHERE PV.Format.DomainId = @DomainId";
                if (filter.PVContextLevel == PVContextLevel.Domain)
                {
                    selectQuery += " AND PV.Format.ThirdId is null";
                }
                if (filter.PVContextLevel == PVContextLevel.Third)
                {
                    selectQuery += " AND PV.Format.ThirdId = @ThirdId";
                }
            }
            selectQuery += ";";

            List<Format> entities = new List<Format>();

            using (Connect connect = new Connect())
            {
                try
                {
                    connect.Open();
                    using (SqlCommand cmd = connect.CreateSqlCommand(selectQuery))
                    {
                        cmd.Parameters.Clear();
                        // The domain value depends on the level: the Lanlavik domain for
                        // PVContextLevel.Lanlavik, the current domain otherwise. Only the Third
                        // level also needs the current third.
                        if (filter.PVContextLevel == PVContextLevel.Lanlavik)
                        {
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        else
                        {
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                            if (filter.PVContextLevel == PVContextLevel.Third)
                            {
                                cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", PVContextService.GetCurrentThird(connect, businessResult)));
                            }
                        }

                        // For a creation-for-view filter, the sync context's last added or last
                        // updated entity id is reset to the Guid.Empty text before the read. Which
                        // one is reset depends on whether the action is an insert or an update.
                        if (filter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.AtCreationForView)
                        {
                            if (syncAction == SyncAction.Inserting)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
                            }
                            if (syncAction == SyncAction.Updating)
                            {
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                            }
                        }

						SqlQueryService.CompleteQuery(cmd, "PV.Format", "Id");
						using (SqlDataReader rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								Format entity = new Format();
								entity.FormatId = SyncSqlQueryService.GetEntityId<Guid>(rdr, "Id");
								// FormId and IdForm are read only when the query ran with its
								// filter. The deleting-for-view path fills FormatId alone.
								if (syncAction != SyncAction.DeletingForView)
								{
									entity.FormId = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "FormId");
									entity.IdForm = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "IdForm");
								}

								entities.Add(entity);
							}
						}
					}
					// Close is reached only on success. On a SqlException the using block disposes
					// the connection instead.
					connect.Close();
                }
                catch (SqlException ex)
                {
                    businessResult.Violations.Add(BusinessErrorKinds.DatabaseRef.SqlExecutionError, BusinessViolationLevel.Error, ex.Message);
                }
            }

			return entities;
        }
		#endregion

        #region GetFormatId
        /// <summary>
        /// Returns the PV.Format id for the form named by idForm in the given domain, or Guid.Empty
        /// when nothing matches. userId only chooses the filter. A non-empty value restricts the
        /// search to the current third, whose id comes from GetCurrentThird and not from userId. An
        /// empty value restricts it to rows with no third.
        /// </summary>
        private Guid GetFormatId(String idForm, Guid userId, Int32 domainId, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(idForm, "IdForm");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Guid returnValue = Guid.Empty;

			// Runs in a scope whose option DalHelper derives from connect, over a local connection
			// that DalHelper supplies. The scope is completed only when businessResult holds no
			// violation at all, including violations recorded before this call.
			using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				Connect connectLocal = DalHelper.GetConnectLocal(connect);
				try
				{
					String query = @"SELECT PV.Format.Id AS FormatId, PV_System.Form.Name AS FormName
											FROM PV.Format INNER JOIN PV_System.Form ON (PV.Format.FormId = PV_System.Form.Id)
											WHERE PV_System.Form.IdForm = @IdForm AND PV.Format.DomainId = @DomainId ";
					if (userId != Guid.Empty)
					{
						query += " AND PV.Format.ThirdId = @ThirdId";
					}
					else
					{
						query += " AND PV.Format.ThirdId IS NULL";
					}
					query += ";";
					using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
					{
						cmd.Parameters.Clear();
						cmd.Parameters.Add(DalTools.SqlQueryService.CreateStringParameter("@IdForm", idForm));
						cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DomainId", domainId));
						if (userId != Guid.Empty)
						{
							cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", PVContextService.GetCurrentThird(connect, businessResult)));
						}
						using (SqlDataReader rdr = cmd.ExecuteReader())
						{
							// Only the first matching row is used; any further match is ignored.
							if (rdr.Read())
							{
								returnValue = DalTools.SqlQueryService.GetGuidFromDataReader(rdr, "FormatId");
							}
						}
					}
				}
				catch (SqlException ex)
				{
					// SQL errors are turned into violations on businessResult. The method then
					// returns Guid.Empty and leaves the scope uncompleted.
					new SqlDataExceptionHandler<MainFormatState>().Analyze(ex, businessResult);
				}
				finally
				{
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
				if (businessResult.HasViolations() == false)
				{
					tran.Complete();
				}
			}

			return returnValue;
        }
        #endregion

        #region GetFormId
        /// <summary>
        /// Looks up the PV_System.Form id for idForm in the Lanlavik domain. Value stays 0 when no
        /// form matches or the query fails, and every caller in this class treats 0 as "form
        /// unknown".
        /// </summary>
        private static BusinessResult<Int32> GetFormId(String idForm, Connect connect)
        {
            ParameterHelper.CheckNullParameter(idForm, "IdForm");
			BusinessResult<Int32> businessResult = new BusinessResult<Int32>() { Value = 0 };
			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
			{
				String query = "SELECT Id FROM PV_System.Form WHERE IdForm = @IdForm AND DomainId = @DomainId;";
				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateStringParameter("@IdForm", idForm));
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter());
					using (DataAccessReaderResult rdr = cmd.ExecuteReader())
					{
						if (rdr.Read())
						{
							businessResult.Value = DalTools.SqlQueryService.GetInt32FromDataReader(rdr, "Id");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return businessResult;
        }
        #endregion

        #region LoadMainFormatState
        /// <summary>
        /// Builds a MainFormatState for one format from five reads on a single connection, inside
        /// its own RequiresNew scope. The reads cover the display modes, the display-mode layouts,
        /// the form's data grid name, the grid column settings and the characteristic column
        /// settings. Rows are matched in both the Lanlavik domain and the current domain. A
        /// SqlException is turned into violations, and the partly filled state is still returned.
        /// </summary>
        static public MainFormatState LoadMainFormatState(String idForm, Int32 formId, Guid formatId, BusinessResult businessResult)
        {
            MainFormatState returnValue = new MainFormatState();
			TransactionScope tran = null;
            Connect connect = null;
            String query = null;
            
            using (tran = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        returnValue.IdForm = idForm;
                        // Keeps any list the new MainFormatState already holds and creates one
                        // otherwise.
                        if (returnValue.FormatStates == null)
                        {
                            returnValue.FormatStates = new List<FormatStateElementBase>();
                        }

                        query = @"SELECT
                                            PV.Format_DisplayMode.DisplayModeId,
                                            PV.Format_DisplayMode.IsDetailExpanded,
                                            PV.Format_DisplayMode.IsCurrentDisplayMode, 
						                    PV.Format_DisplayMode.IsSidebarOpen,
                                            PV.Format_DisplayMode.SidebarWidth,
                                            PV.Format_DisplayMode.IndexCurrentSidebarItem,
                                            PV.Format_DisplayMode.X,
                                            PV.Format_DisplayMode.Y,
                                            PV.Format_DisplayMode.AngleX,
                                            PV.Format_DisplayMode.AngleZ,
                                            PV.Format_DisplayMode.Scale,
                                            PV_System.Form.Name as FormName
						FROM PV.Format_DisplayMode
						INNER JOIN PV.Format ON (PV.Format_DisplayMode.FormatId = PV.Format.Id)
						INNER JOIN PV_System.Form ON (PV.Format.FormId = PV_System.Form.Id)
						WHERE ((PV.Format_DisplayMode.DomainId = @LanlavikDomainId) OR (PV.Format_DisplayMode.DomainId = @DomainId))
                                        AND PV.Format_DisplayMode.FormatId = @FormatId;";
                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                String displayMode;
                                SidebarControlFormatState mapSidebarControlFormatState = null;
     							SidebarControlFormatState textSidebarControlFormatState = null;
                                MapPositioningControlFormatState mapPositioningControlFormatState = null;
                                // Each row may add a UIFormFormatState when it is flagged current,
                                // and Map and Text rows rebuild their sidebar state. The variables
                                // are overwritten on each match, so when both domains hold a Map
                                // or Text row, the last one read wins.
                                while (rdr.Read())
                                {
                                    displayMode = GetDisplayModeNameFromId(DalTools.SqlQueryService.GetIntFromDataReader(rdr, "DisplayModeId"));
                                    Boolean isCurrentDisplayMode = DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsCurrentDisplayMode") == 1;
                                    // The Map row carries both the Map sidebar and the map camera
                                    // (X, Y, AngleX, AngleZ, Scale). The camera state takes the
                                    // form's name rather than the mode's. SidebarWidth and the
                                    // camera values are read with -1 as their fallback.
                                    if (displayMode == "Map")
                                    {
                                        mapSidebarControlFormatState = new SidebarControlFormatState()
                                        {
                                            Name = MapSidebarControlName,
                                            DisplayDataMode = displayMode,
                                            IsOpen = DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsSidebarOpen") == 1,
                                            Width = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "SidebarWidth", -1),
                                            IndexCurrentSidebarItem = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "IndexCurrentSidebarItem")
                                        };
                                        mapPositioningControlFormatState = new MapPositioningControlFormatState()
                                        {
                                            Name = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "FormName"),
                                            X = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "X", -1),
                                            Y = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "Y", -1),
                                            AngleX = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "AngleX", -1),
                                            AngleZ = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "AngleZ", -1),
                                            Scale = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "Scale", -1)
                                        };
                                    }
                                    if (displayMode == "Text")
                                    {
                                        textSidebarControlFormatState = new SidebarControlFormatState()
                                        {
                                            Name = TextSidebarControlName,
                                            DisplayDataMode = displayMode,
                                            IsOpen = DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsSidebarOpen") == 1,
                                            Width = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "SidebarWidth", -1),
                                            IndexCurrentSidebarItem = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "IndexCurrentSidebarItem"),
                                        };
                                    }
                                    // One UIFormFormatState is added per row flagged current.
                                    // SaveFormatDisplayMode flags only within the current domain,
                                    // so a Lanlavik-domain row and a current-domain row can both
                                    // be flagged.
                                    if (isCurrentDisplayMode)
                                    {
                                        returnValue.FormatStates.Add(new UIFormFormatState()
                                        {
                                            Name = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "FormName"),
                                            CurrentDisplayDataMode = displayMode
                                        });
                                    }
                                }
                                // The camera and sidebar states are appended after the loop, so at
                                // most one of each reaches FormatStates. They are appended in the
                                // order camera, Map sidebar, Text sidebar.
                                if (mapPositioningControlFormatState != null)
                                {
                                    returnValue.FormatStates.Add(mapPositioningControlFormatState);
                                }
                                if (mapSidebarControlFormatState != null)
                                {
                                    returnValue.FormatStates.Add(mapSidebarControlFormatState);
                                }
     							if (textSidebarControlFormatState != null)
     							{
     								returnValue.FormatStates.Add(textSidebarControlFormatState);
     							}
     						}
                        }

                        // Second pass over the same PV.Format_DisplayMode rows, this time reading
                        // the split layout and producing one DisplayDataControlFormatState per
                        // row.
                        query = @"SELECT
                                            PV.Format_DisplayMode.DisplayModeId,
                                            PV.Format_DisplayMode.LayoutTypeId,
                                            PV.Format_DisplayMode.IsDetailExpanded,
                                            PV.Format_DisplayMode.MasterSize,
                                            PV.Format_DisplayMode.DetailSize
                                        FROM PV.Format_DisplayMode
                                        WHERE ((PV.Format_DisplayMode.DomainId = @LanlavikDomainId) OR (PV.Format_DisplayMode.DomainId = @DomainId)) 
                                        AND PV.Format_DisplayMode.FormatId = @FormatId ";
                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    String displayMode = GetDisplayModeNameFromId(DalTools.SqlQueryService.GetIntFromDataReader(rdr, "DisplayModeId"));
                                    String layoutType = string.Empty;
                                    // An unknown LayoutTypeId gives a null LayoutType, which
                                    // ExecuteFormatDisplayModesQuery later saves as Horizontal.
                                    switch (DalTools.SqlQueryService.GetIntFromDataReader(rdr, "LayoutTypeId"))
                                    {
                                        case (Int32)LayoutTypes.Vertical:
                                            layoutType = "Vertical";
                                            break;

                                        case (Int32)LayoutTypes.Horizontal:
                                            layoutType = "Horizontal";
                                            break;
                                        default:
                                            layoutType = null;
                                            break;

                                    }
                                    // The sizes are read with -1 as the fallback, and -1 is turned
                                    // into 0. Example: DetailSize -1 gives SlaveSize 0, while
                                    // DetailSize 250 gives SlaveSize 250.
                                    Double? masterSize = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "MasterSize", -1);
                                    Double? detailSize = DalTools.SqlQueryService.GetDoubleFromDataReader(rdr, "DetailSize", -1);

                                    // IsDetailExpanded is stored as a small int and counts as
                                    // expanded only when it equals 1. The mode name becomes the
                                    // state's Name, which is the key GetComponentsFormatToSave
                                    // uses on save.
                                    DisplayDataControlFormatState displayDataControlFormatState = new DisplayDataControlFormatState()
                                    {
                                        IsSlaveExpanded = DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsDetailExpanded") == 1,
                                        Name = displayMode,
                                        MasterSize = masterSize == -1 ? 0 : (Double)masterSize,
                                        SlaveSize = detailSize == -1 ? 0 : (Double)detailSize,
                                        LayoutType = layoutType
                                    };
                                    returnValue.FormatStates.Add(displayDataControlFormatState);
                                }
                            }
                        }

                        // A single grid state collects both the plain and the characteristic
                        // columns. It is added to FormatStates after the characteristic read.
                        ExtendedDataGridFormatState extendedDataGridFormatState = new ExtendedDataGridFormatState();
                        // Only the first data grid found for the form names the grid state.
                        // SaveFormat writes columns only when the form has exactly one grid.
                        query = @"SELECT PV_System.DataGrid.Name FROM PV_System.DataGrid WHERE PV_System.DataGrid.FormId = @FormId AND PV_System.DataGrid.DomainId = @LanlavikDomainId;";
                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@FormId", formId));
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                if (rdr.Read())
                                {
                                    extendedDataGridFormatState.Name = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "Name");
                                }
                            }
                        }
                        query = @"SELECT    PV.Format_DataGridColumn.Width, 
													PV.Format_DataGridColumn.IsVisible, 
													PV.Format_DataGridColumn.FormatDataGridColumnOrder, 
													PV.Format_DataGridColumn.OrderSort, 
													PV.Format_DataGridColumn.IsSort,
                                                    PV.Format_DataGridColumn.IsGroup,
                                                    PV.Format_DataGridColumn.OrderGroup,
													PV_System.DataGridColumn.Name,
                                                    PV_System.DataGridColumn.GroupProperty
						FROM PV.Format_DataGridColumn
						INNER JOIN PV_System.DataGridColumn ON (PV_System.DataGridColumn.Id = PV.Format_DataGridColumn.DataGridColumnId)
						WHERE ((PV.Format_DataGridColumn.DomainId = @LanlavikDomainId) OR (PV.Format_DataGridColumn.DomainId = @DomainId))
                                        AND PV.Format_DataGridColumn.FormatId = @FormatId;";
                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                // GroupDescriptions starts with four null placeholders, so Insert
                                // accepts OrderGroup values up to the current count (4 plus the
                                // groups already inserted). The placeholders are removed
                                // afterwards. Example: rows B (OrderGroup 1) then A (OrderGroup 0)
                                // give [null,B,null,null,null], then [A,null,B,null,null,null],
                                // and finally [A,B] after the cleanup.
                                extendedDataGridFormatState.GroupDescriptions =new List<String>(4) { null, null, null, null};
                                while (rdr.Read())
                                {
                                    // Width is stored as a decimal and read back as a double.
                                    // IsVisible is true for any non-zero stored value.
                                    ExtendedDataGridColumnFormatState dataGridColumn = new ExtendedDataGridColumnFormatState()
                                    {
                                        Name = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "Name"),
                                        Width = (Double)DalTools.SqlQueryService.GetDecimalFromDataReader(rdr, "Width"),
                                        Order = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "FormatDataGridColumnOrder"),
                                        IsVisible = (DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsVisible") != 0) ? true : false,
                                        SortOrder = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "OrderSort")
                                    };
                                    // Reverse of the @IsSort mapping in
                                    // ExecuteFormatDataGridColumnQuery. NoSort and any unknown
                                    // code give a null direction.
                                    switch (DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsSort"))
                                    {
                                        case (Int32)FormatSortDirections.Ascending:
                                            {
                                                dataGridColumn.SortDirection = ListSortDirection.Ascending;
                                                break;
                                            }
                                        case (Int32)FormatSortDirections.Descending:
                                            {
                                                dataGridColumn.SortDirection = ListSortDirection.Descending;
                                                break;
                                            }
                                        default:
                                            {
                                                dataGridColumn.SortDirection = null;
                                                break;
                                            }
                                    }
                                    // A grouped column contributes its GroupProperty, not its
                                    // Name, to GroupDescriptions. On save,
                                    // MergeFormatDataGridColumns maps back from name to property
                                    // through GetGroupPropertyColumns.
                                    if (DalTools.SqlQueryService.GetShortAsBoolFromDataReader(rdr, "IsGroup"))
                                    {
                                        String groupProperty = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "GroupProperty");
                                        Int32 orderGroup = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "OrderGroup");
                                        extendedDataGridFormatState.GroupDescriptions.Insert(orderGroup, groupProperty);
                                    }
                                    extendedDataGridFormatState.ColumnFormatStates.Add(dataGridColumn);
                                }
                                // Drops the placeholders and any entry IsNullOrEmpty reports,
                                // leaving only the group properties in OrderGroup order.
                                extendedDataGridFormatState.GroupDescriptions.RemoveAll(item => { return EnumerableHelper.IsNullOrEmpty(item); });
                            }
                        }

                        // Characteristic columns are stored in PV.Format_Characteristic, joined to
                        // PV.Characteristic on VariableId. They carry no grouping columns.
                        query = @"SELECT    PV.Format_Characteristic.Width, 
													PV.Format_Characteristic.IsVisible, 
													PV.Format_Characteristic.FormatDataGridColumnOrder, 
													PV.Format_Characteristic.OrderSort, 
													PV.Format_Characteristic.IsSort,
													PV.Characteristic.VariableId
						FROM PV.Format_Characteristic
						INNER JOIN PV.Characteristic ON (PV.Characteristic.VariableId = PV.Format_Characteristic.CharacteristicId)
						WHERE ((PV.Format_Characteristic.DomainId = @LanlavikDomainId) OR (PV.Format_Characteristic.DomainId = @DomainId))
                                        AND PV.Format_Characteristic.FormatId = @FormatId;";
                        using (SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    Guid characteristicId = DalTools.SqlQueryService.GetGuidFromDataReader(rdr, "VariableId");
                                    // The column name is built so MergeFormatDataGridColumns can
                                    // recover the id from it. Example: the "N" format prints the
                                    // id as 32 hex digits with no separators, giving
                                    // xCharacteristic_<32 digits>_CharacteristicValuesToDisplay.
                                    // Splitting that name on '_' puts the id at index 1.
                                    ExtendedDataGridColumnFormatState dataGridColumn = new ExtendedDataGridColumnFormatState()
                                    {
                                        Name = String.Format(CultureInfo.CurrentCulture, "xCharacteristic_{0}_{1}", characteristicId.ToString("N"), "CharacteristicValuesToDisplay"),
                                        Width = (Double)DalTools.SqlQueryService.GetDecimalFromDataReader(rdr, "Width"),
                                        Order = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "FormatDataGridColumnOrder"),
                                        IsVisible = (DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsVisible") != 0) ? true : false,
                                        SortOrder = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "OrderSort")
                                    };
                                    // Same sort-code mapping as for the plain columns above.
                                    switch (DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsSort"))
                                    {
                                        case (Int32)FormatSortDirections.Ascending:
                                            {
                                                dataGridColumn.SortDirection = ListSortDirection.Ascending;
                                                break;
                                            }
                                        case (Int32)FormatSortDirections.Descending:
                                            {
                                                dataGridColumn.SortDirection = ListSortDirection.Descending;
                                                break;
                                            }
                                        default:
                                            {
                                                dataGridColumn.SortDirection = null;
                                                break;
                                            }
                                    }
                                    extendedDataGridFormatState.ColumnFormatStates.Add(dataGridColumn);
                                }
                            }
                            // Added once per load, even when neither column read returned a row.
                            returnValue.FormatStates.Add(extendedDataGridFormatState);
                        }
                        // A violation from any earlier step, including one recorded before this
                        // method, leaves the scope uncompleted, and the caller sees it on
                        // businessResult.
                        if (businessResult.HasViolations() == false)
                        {
							tran.Complete();
						}
					}
					catch (SqlException ex)
					{
						new SqlDataExceptionHandler<MainFormatState>().Analyze(ex, businessResult);
					}
				}
            }
            return returnValue;
        }
        #endregion

        #region DeleteFormat
        /// <summary>
        /// Deletes every format of the listed thirds in the current domain, together with their
        /// column, display-mode and characteristic rows. The ids arrive as a table-valued
        /// parameter, so an empty list deletes nothing. The format ids are first collected into a
        /// table variable, so the four DELETEs act on one fixed set and remove the child rows
        /// before the PV.Format rows they point to. The work runs in a DataAccessSession on the
        /// caller's connection, which is completed only on success.
        /// </summary>
        public void DeleteFormat(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));

			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			String queryDelete = @"
DECLARE @FormatIds PV_System.guidlist;

INSERT INTO @FormatIds
SELECT Id 
FROM PV.Format F
WHERE DomainId = @DomainId AND ThirdId IN (SELECT Id FROM @ThirdIds);

DELETE FROM PV.Format_DataGridColumn WHERE FormatId IN (SELECT Id FROM @FormatIds) AND DomainId = @DomainId;
DELETE FROM PV.Format_DisplayMode WHERE FormatId IN (SELECT Id FROM @FormatIds) AND DomainId = @DomainId;
DELETE FROM PV.Format_Characteristic WHERE FormatId IN (SELECT Id FROM @FormatIds) AND DomainId = @DomainId;
DELETE FROM PV.Format WHERE Id IN (SELECT Id FROM @FormatIds) AND DomainId = @DomainId;
";
			using (DataAccessSession<SqlDataExceptionHandler<MainFormatState>> session = new DataAccessSession<SqlDataExceptionHandler<MainFormatState>>(connect, businessResult))
			{
				using (DataAccessCommand cmdDelete = session.CreateSqlCommand(queryDelete))
				{
					cmdDelete.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
					cmdDelete.Parameters.Add(DalTools.SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
					cmdDelete.ExecuteNonQuery();
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}
		#endregion

		#region LoadFormat
		/// <summary>
		/// Finds the most specific format for the form and loads it. At Third level the order is:
		/// the third's own format, then the domain default, then the vendor default. Domain level
		/// starts at the domain default, and Lanlavik level looks at the vendor only.
		/// </summary>
		public MainFormatState LoadFormat(FormatFilter formatFilter, out BusinessResult businessResult)
        {
            Guid formatId = Guid.Empty;
            Int32 formId = 0;

            // Created at the top, so the out parameter is set even if a later step throws.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(formatFilter.IdForm, "idForm");
            using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        BusinessResult<Int32> resultRequestFormId = GetFormId(formatFilter.IdForm, connect);
                        businessResult.Merge(resultRequestFormId);
                        formId = resultRequestFormId.Value;
                        // A form unknown in the Lanlavik domain ends the call with null. Returning
                        // inside the using blocks disposes the scope without completing it.
                        if (formId == 0)
                        {
                            return null;
                        }

                        // The current third is fetched with no connection before the level is
                        // looked at. Its errors go into businessResult, which blocks both the
                        // throw and the completion below.
                        Guid userId = PVContextService.GetCurrentThird(null, businessResult);
                        if (formatFilter.PVContextLevel == PVContextLevel.Third)
                        {
                            formatId = GetFormatId(formatFilter.IdForm, userId, ServiceContext.Current.DomainId, connect, businessResult);
                        }
                        // Each later lookup runs only while the previous one returned Guid.Empty.
                        // A context level outside the three listed here skips every lookup and
                        // reaches the exception below.
                        if (formatId == Guid.Empty)
                        {
                            if (formatFilter.PVContextLevel == PVContextLevel.Third || formatFilter.PVContextLevel == PVContextLevel.Domain)
                            {
                                formatId = GetFormatId(formatFilter.IdForm, Guid.Empty, ServiceContext.Current.DomainId, connect, businessResult);
                            }
                            if (formatId == Guid.Empty)
                            {
                                if (formatFilter.PVContextLevel == PVContextLevel.Third || formatFilter.PVContextLevel == PVContextLevel.Domain || formatFilter.PVContextLevel == PVContextLevel.Lanlavik)
                                {
                                    formatId = GetFormatId(formatFilter.IdForm, Guid.Empty, SqlQueryService.GetLanlavikDomainId(), connect, businessResult);
                                }
                                // When no violation was recorded and no format exists at any
                                // level, the call throws a plain Exception. Only SqlException is
                                // caught below, so it leaves the method. When a violation was
                                // recorded instead, the call falls through and returns null.
                                if (businessResult.HasViolations() == false && formatId == Guid.Empty)
                                {
                                    throw new Exception("FormatService.LoadFormat : any format corresponding to current user.");
                                }
                            }
                        }
                        if (businessResult.HasViolations() == false)
                        {
                            tran.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<MainFormatState>().Analyze(ex, businessResult);
                    }
                }
            }

            // The state is read after this scope is disposed, by LoadMainFormatState in its own
            // RequiresNew scope and connection, using the same businessResult.
            if (formatId != Guid.Empty)
            {
                return LoadMainFormatState(formatFilter.IdForm, formId, formatId, businessResult);
            }
            else
            {
                return null;
            }
        }
		#endregion

        #region SaveFormat
        /// <summary>
        /// Saves a client MainFormatState for the form it names, at the given context level. In
        /// order, it splits the state list, resolves the form id, finds or inserts the PV.Format
        /// row, and writes grid columns when the form has exactly one data grid. It then writes the
        /// current mode's row with its sidebar, flags that mode as current, and writes the split
        /// layout of every mode. formatId is used only as the id of a newly inserted format; an
        /// existing format at this level keeps its own id.
        /// </summary>
        public void SaveFormat(PVContextLevel infoLevel, MainFormatState mainFormatState, Guid formatId, out BusinessResult businessResult)
        {
            DisplayDataItemsControlFormatState displayDataItemsControlFormatState = null;
            UIFormFormatState uiFormFormatState = null;
            SidebarControlFormatState mapSidebarControlFormatState = null;
     		SidebarControlFormatState textSidebarControlFormatState = null;
            MapPositioningControlFormatState mapPositioningControlFormatState = null;

            BusinessResult<Guid> resultFormatId = null;
            BusinessResult<Int32> resultFormId = null;
            BusinessResult<HashSet<Int32>> resultDataGridId = null;

            businessResult = new BusinessResult();

            Dictionary<String, DisplayDataControlFormatState> displayDataControlFormatStates = new Dictionary<String, DisplayDataControlFormatState>();
            GetComponentsFormatToSave(mainFormatState, ref displayDataItemsControlFormatState, ref uiFormFormatState, ref mapSidebarControlFormatState, ref textSidebarControlFormatState, ref mapPositioningControlFormatState, displayDataControlFormatStates);

            using (Connect connect = new Connect())
            {
                connect.Open();

               resultFormId = GetFormId(mainFormatState.IdForm, connect);
               businessResult.Merge(resultFormId);
               Int32 formId = resultFormId.Value;
               if (formId == 0)
               {
                   // The violation carries a message key. For an unknown form nothing else is
                   // saved, since the block below is skipped.
                   businessResult.Violations.Add(BusinessErrorKindsPV.SQL.NobodyInserted, BusinessViolationLevel.Error, "Common.Message.NoFormFound");
               }
               if (formId != 0)
               {
                    Guid userId = PVContextService.GetCurrentThird(null, businessResult);
                    // LoadFormatId searches only the requested level, with no fallback. A format
                    // found at a broader level is never reused, so a save at Third level creates
                    // the third's own row.
                    resultFormatId = LoadFormatId(infoLevel, connect, formId, userId);
                    businessResult.Merge(resultFormatId);
                    Guid localFormatId = resultFormatId.Value;

                    if (localFormatId == Guid.Empty && businessResult.IsSuccess == true)
                    {
                        resultFormatId = InsertFormat(infoLevel, formatId, connect, formId, userId);
                        businessResult.Merge(resultFormatId);
                        localFormatId = resultFormatId.Value;
                    }

                    if (localFormatId != Guid.Empty && businessResult.IsSuccess == true)
                    {
                        resultDataGridId = LoadDataGridIds(connect, formId);
                        businessResult.Merge(resultDataGridId);
                        HashSet<Int32> dataGridIds = resultDataGridId.Value;
                        // Column settings are written only when the form has exactly one data
                        // grid; with none or several, columns are skipped and the rest is still
                        // saved. In that one-grid case displayDataItemsControlFormatState must be
                        // an ExtendedDataGridFormatState.
                        if (dataGridIds != null && dataGridIds.Count == 1)
                        {
                            Int32 dataGridId = dataGridIds.First();
                            businessResult.Merge(MergeFormatDataGridColumns(displayDataItemsControlFormatState, connect, localFormatId, dataGridId));
                        }

                        // uiFormFormatState must be present in the saved list. Its
                        // CurrentDisplayDataMode selects the mode, and a name that maps to 0 skips
                        // both the sidebar write and the current-mode flagging.
                        Int32 displayModeId = GetDisplayModeIdFromName(uiFormFormatState.CurrentDisplayDataMode);
                        if (displayModeId != 0 && businessResult.IsSuccess == true)
                        {
                            businessResult.Merge(SaveMapDisplayMode(uiFormFormatState, mapSidebarControlFormatState, textSidebarControlFormatState, mapPositioningControlFormatState, displayDataControlFormatStates, connect, localFormatId));

                            if (businessResult.IsSuccess == true)
                            {
                                businessResult.Merge(SaveFormatDisplayMode(connect, localFormatId, displayModeId));
                            }
                        }

                        if (businessResult.IsSuccess == true)
                        {
                            // Runs after the current-mode write, so its UPDATE finds the row just
                            // written for that mode and changes only the split layout columns.
                            businessResult.Merge(MergeDisplayMode(displayDataControlFormatStates, connect, localFormatId));
                        }
                    }
                }
            }
        }
        #endregion

        #region MergeDisplayMode
        /// <summary>
        /// For each mode in the saved states, updates its split layout and inserts the row when the
        /// update touched none. Modes whose name maps to 0 are skipped. Example: with keys Text and
        /// Map where only Text has a row, Text is updated and Map is inserted. Lock problems are
        /// collected in the returned result.
        /// </summary>
        private static BusinessResult MergeDisplayMode(Dictionary<String, DisplayDataControlFormatState> displayDataControlFormatStates, Connect connect, Guid localFormatId)
        {
        	BusinessResult businessResult = new BusinessResult();

			String updateDisplayModeQuery = @"UPDATE PV.Format_DisplayMode
                                                    SET IsDetailExpanded = @IsDetailExpanded, MasterSize = @MasterSize, DetailSize = @DetailSize, LayoutTypeId = @LayoutTypeId
                                                    WHERE DomainId = @DomainId AND FormatId = @FormatId AND DisplayModeId = @DisplayModeId;";
			String insertDisplayModeQuery = @"INSERT INTO PV.Format_DisplayMode (FormatId, DisplayModeId, DomainId, LayoutTypeId, IsDetailExpanded, MasterSize, DetailSize)
												VALUES (@FormatId, @DisplayModeId, @DomainId, @LayoutTypeId, @IsDetailExpanded, @MasterSize, @DetailSize);";

			foreach (String displayMode in displayDataControlFormatStates.Keys)
			{
				Int32 currentDisplayModeId = GetDisplayModeIdFromName(displayMode);
				if (currentDisplayModeId != 0)
				{
					if (ExecuteFormatDisplayModesQuery(connect, updateDisplayModeQuery, localFormatId, currentDisplayModeId, displayMode, displayDataControlFormatStates, businessResult) == 0)
					{
						ExecuteFormatDisplayModesQuery(connect, insertDisplayModeQuery, localFormatId, currentDisplayModeId, displayMode, displayDataControlFormatStates, businessResult);
					}
				}
			}

            return businessResult;
        }
        #endregion

        #region SaveMapDisplayMode
        /// <summary>
        /// Writes the sidebar and map camera part of the display-mode rows. It writes the Map row
        /// when a Map sidebar state exists, the Text row when a Text sidebar state exists, and the
        /// current mode's row when that mode is neither Text nor Map. Each write tries UPDATE
        /// first, then INSERT when no row changed. The current mode's entry must exist in
        /// displayDataControlFormatStates.
        /// </summary>
        private BusinessResult SaveMapDisplayMode(UIFormFormatState uiFormFormatState, SidebarControlFormatState mapSidebarControlFormatState, SidebarControlFormatState textSidebarControlFormatState, MapPositioningControlFormatState mapPositioningControlFormatState, Dictionary<String, DisplayDataControlFormatState> displayDataControlFormatStates, Connect connect, Guid localFormatId)
        {
            BusinessResult businessResult = new BusinessResult();

			String updateDisplayModeWithSidebarQuery;
			String insertDisplayModeWithSidebarQuery;

            // The Map statements also set the camera columns, so mapPositioningControlFormatState
            // must be non-null whenever a Map sidebar is saved.
            if (mapSidebarControlFormatState != null)
            {
				updateDisplayModeWithSidebarQuery = @"UPDATE PV.Format_DisplayMode SET IsDetailExpanded = @IsDetailExpanded,
															IsSidebarOpen = @IsSidebarOpen, SidebarWidth = @SidebarWidth, IndexCurrentSidebarItem = @IndexCurrentSidebarItem,
                                            X = @X, Y= @Y, AngleX = @AngleX, AngleZ = @AngleZ, Scale = @Scale
															WHERE DomainId = @DomainId AND FormatId = @FormatId AND DisplayModeId = @DisplayModeId;";
				insertDisplayModeWithSidebarQuery = @"INSERT INTO PV.Format_DisplayMode (FormatId, DisplayModeId, DomainId, LayoutTypeId, IsDetailExpanded, IsCurrentDisplayMode, IsSidebarOpen, SidebarWidth, IndexCurrentSidebarItem, X, Y, AngleX, AngleZ, Scale)
															VALUES (@FormatId, @DisplayModeId, @DomainId, @LayoutTypeId, @IsDetailExpanded, @IsCurrentDisplayMode, @IsSidebarOpen, @SidebarWidth, @IndexCurrentSidebarItem, @X, @Y, @AngleX, @AngleZ, @Scale);";

                // The Map row's expanded flag comes from the current mode's state, not from the
                // Map entry. The Text and other rows below use the same source.
                if (ExecuteFormatDisplayModeQuery(connect, updateDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName("Map"), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, mapSidebarControlFormatState, mapPositioningControlFormatState, businessResult) == 0)
				{
					ExecuteFormatDisplayModeQuery(connect, insertDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName("Map"), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, mapSidebarControlFormatState, mapPositioningControlFormatState, businessResult);
				}
			}

			// These shorter statements, without camera columns, serve both the Text row and the
			// current mode's row below.
			updateDisplayModeWithSidebarQuery = @"UPDATE PV.Format_DisplayMode SET IsDetailExpanded = @IsDetailExpanded,
															IsSidebarOpen = @IsSidebarOpen, SidebarWidth = @SidebarWidth, IndexCurrentSidebarItem = @IndexCurrentSidebarItem
															WHERE DomainId = @DomainId AND FormatId = @FormatId AND DisplayModeId = @DisplayModeId;";
			insertDisplayModeWithSidebarQuery = @"INSERT INTO PV.Format_DisplayMode (FormatId, DisplayModeId, DomainId, LayoutTypeId, IsDetailExpanded, IsCurrentDisplayMode, IsSidebarOpen, SidebarWidth, IndexCurrentSidebarItem)
															VALUES (@FormatId, @DisplayModeId, @DomainId, @LayoutTypeId, @IsDetailExpanded, @IsCurrentDisplayMode, @IsSidebarOpen, @SidebarWidth, @IndexCurrentSidebarItem);";
            if (textSidebarControlFormatState != null)
            {
				if(ExecuteFormatDisplayModeQuery(connect, updateDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName("Text"), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, textSidebarControlFormatState, mapPositioningControlFormatState, businessResult) == 0)
				{
					ExecuteFormatDisplayModeQuery(connect, insertDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName("Text"), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, textSidebarControlFormatState, mapPositioningControlFormatState, businessResult);
				}
			}

			// Any other current mode gets a row without a sidebar. Example: for current mode
			// TimeLineOneWeek, its row is updated or inserted with IsSidebarOpen 0, SidebarWidth
			// -1 and item index 1. The Map and Text rows are still written above when their
			// sidebar states were sent.
			if (!uiFormFormatState.CurrentDisplayDataMode.Equals("Text") && !uiFormFormatState.CurrentDisplayDataMode.Equals("Map"))
			{
				if (ExecuteFormatDisplayModeQuery(connect, updateDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName(uiFormFormatState.CurrentDisplayDataMode), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, null, mapPositioningControlFormatState, businessResult) == 0)
				{
					ExecuteFormatDisplayModeQuery(connect, insertDisplayModeWithSidebarQuery, localFormatId, GetDisplayModeIdFromName(uiFormFormatState.CurrentDisplayDataMode), displayDataControlFormatStates[uiFormFormatState.CurrentDisplayDataMode].IsSlaveExpanded, null, mapPositioningControlFormatState, businessResult);
				}
			}

            return businessResult;
        }
        #endregion

        #region SaveFormatDisplayMode
        /// <summary>
        /// Makes displayModeId the only current mode of the format within the current domain. The
        /// first UPDATE clears the flag on every other mode, and the second sets it on this one.
        /// Example: with rows Text (1) and Map (0) and the Map id given, the result is Text 0 and
        /// Map 1. If no row exists for displayModeId, the format ends with no current mode.
        /// </summary>
        private static BusinessResult SaveFormatDisplayMode(Connect connect, Guid localFormatId, Int32 displayModeId)
        {
            BusinessResult businessResult = new BusinessResult();

			String query1 = "UPDATE PV.Format_DisplayMode SET IscurrentDisplayMode = 0 WHERE DomainId = @DomainId AND FormatId = @FormatId and DisplayModeId <> @DisplayModeId";
			String query2 = "UPDATE PV.Format_DisplayMode SET IscurrentDisplayMode = 1 WHERE DomainId = @DomainId AND FormatId = @FormatId and DisplayModeId = @DisplayModeId";
			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(query1))
				{
                    cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", localFormatId));
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DisplayModeId", displayModeId));
                    // Each of the two statements locks the PV.Format row first, on the caller's
                    // connection. The session is completed only when neither statement recorded an
                    // error.
                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Format", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = localFormatId.ToString() } }, connect, businessResult);
                    cmd.ExecuteNonQuery();
				}

				using (DataAccessCommand cmd = session.CreateSqlCommand(query2))
				{
                    cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", localFormatId));
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DisplayModeId", displayModeId));
                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Format", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = localFormatId.ToString() } }, connect, businessResult);
                    cmd.ExecuteNonQuery();
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

            return businessResult;
        }
        #endregion

        #region MergeFormatDataGridColumns
        /// <summary>
        /// Writes one row per grid column: PV.Format_DataGridColumn for plain columns, and
        /// PV.Format_Characteristic for columns whose name starts with xCharacteristic. Each column
        /// tries its UPDATE and falls back to its INSERT when no row was affected. Grouping is
        /// derived by mapping the column name to its GroupProperty and finding that property in
        /// GroupDescriptions.
        /// </summary>
        private BusinessResult MergeFormatDataGridColumns(DisplayDataItemsControlFormatState displayDataItemsControlFormatState, Connect connect, Guid localFormatId, Int32 dataGridId)
        {
            BusinessResult returnValue = new BusinessResult();

            String queryUpdateColumn = @"UPDATE PV.Format_DataGridColumn
                                                            SET Width = @Width, IsVisible = @IsVisible, IsGroup = @IsGroup, IsSort = @IsSort, 
                                                                FormatDataGridColumnOrder = @FormatDataGridColumnOrder, OrderSort = @OrderSort, OrderGroup = @OrderGroup
                                                            FROM PV.Format_DataGridColumn
                                                            INNER JOIN PV_System.DatagridColumn on PV.Format_DataGridColumn.DataGridColumnId = PV_System.DatagridColumn.Id
							WHERE PV.Format_DataGridColumn.FormatId = @FormatId AND PV.Format_DataGridColumn.DomainId = @DomainId
                                                                AND PV_System.DatagridColumn.Name = @Name and PV_System.DatagridColumn.DataGridId = @DataGridId;";
            // The plain-column insert resolves DataGridColumnId through a subquery on the column
            // name within the grid.
            String queryInsertColumn = @"INSERT INTO PV.Format_DataGridColumn (FormatId, DomainId, DataGridColumnId, Width, IsVisible, IsGroup, IsSort, 
                                                                FormatDataGridColumnOrder, OrderSort, OrderGroup)
							VALUES (@FormatId, @DomainId, (Select Id from PV_System.DataGridColumn where Name = @Name and DataGridId = @DataGridId), 
                                                                @Width, @IsVisible, @IsGroup, @IsSort, @FormatDataGridColumnOrder, @OrderSort, @OrderGroup);";
            String queryUpdateCDGColumn = @"UPDATE PV.Format_Characteristic
                                                            SET Width = @Width, IsVisible = @IsVisible, IsSort = @IsSort, 
                                                                FormatDataGridColumnOrder = @FormatDataGridColumnOrder, OrderSort = @OrderSort
                                                            FROM PV.Format_Characteristic
                                                            INNER JOIN PV.Characteristic ON PV.Characteristic.VariableId = PV.Format_Characteristic.CharacteristicId
							WHERE PV.Format_Characteristic.FormatId = @FormatId AND PV.Format_Characteristic.DomainId = @DomainId
                                                                AND PV.Format_Characteristic.CharacteristicId = @CharacteristicId";
            // The characteristic insert is skipped inside SQL when the characteristic does not
            // exist in the current domain. Such a column then writes nothing and reports 0 rows.
            String queryInsertCDGColumn = @"IF EXISTS(SELECT 1 FROM PV.Characteristic WHERE VariableId= @CharacteristicId AND DomainId = @DomainId)
                                                            INSERT INTO PV.Format_Characteristic (FormatId, DomainId, CharacteristicId, Width, IsVisible, IsSort, 
                                                                FormatDataGridColumnOrder, OrderSort)
							VALUES (@FormatId, @DomainId, @CharacteristicId, 
                                                                @Width, @IsVisible, @IsSort, @FormatDataGridColumnOrder, @OrderSort);";

            // Column name to GroupProperty map for the grid. Its Value is null when the read
            // failed, and the lookup below uses it whenever GroupDescriptions is non-empty.
            BusinessResult<Dictionary<String, String>> groupPorpertyColumnsResult = GetGroupPropertyColumns(dataGridId, connect);
            returnValue.Merge(groupPorpertyColumnsResult);
            Dictionary<String, String> groupPorpertyColumns = groupPorpertyColumnsResult.Value;

            // One parameter object is reused for every column, so each field that differs between
            // columns is reassigned on every pass.
            FormatDataGridParameters formatDataGridParameters = new FormatDataGridParameters () { FormatId = localFormatId, DataGridId = dataGridId };
            String groupProeprety;

            foreach (ExtendedDataGridColumnFormatState dataGridColumnFormatState in ((ExtendedDataGridFormatState)displayDataItemsControlFormatState).ColumnFormatStates)
            {
                String queryUpdate;
                String queryInsert;
                BusinessResult<Int32> resultUpdate;

                if (dataGridColumnFormatState.Name.StartsWith("xCharacteristic"))
                {
                    queryUpdate = queryUpdateCDGColumn;
                    queryInsert = queryInsertCDGColumn;
                    // Example: "xCharacteristic_<32 hex digits>_CharacteristicValuesToDisplay"
                    // splits into three parts, and the middle part parses as the Guid. A name of
                    // another shape makes the Guid constructor throw.
                    String[] columnName = dataGridColumnFormatState.Name.Split(new Char[] { '_' });
                    formatDataGridParameters.CharacteristicId = new Guid(columnName[1]);
                }
                else
                {
                    queryUpdate = queryUpdateColumn;
                    queryInsert = queryInsertColumn;
                    formatDataGridParameters.CharacteristicId = null;
                }
                formatDataGridParameters.FormatQuery = queryUpdate;
                formatDataGridParameters.DataGridColumn = dataGridColumnFormatState;
                formatDataGridParameters.IsGroup = false;
                formatDataGridParameters.OrderGroup = 0;
                // Example: with GroupDescriptions ["Category","Status"], a column whose
                // GroupProperty is "Status" gets OrderGroup 1 and IsGroup true. A column whose
                // property is absent gets -1 from IndexOf, which is reset to OrderGroup 0 with
                // IsGroup false.
                if(!EnumerableHelper.IsNullOrEmpty(((ExtendedDataGridFormatState)displayDataItemsControlFormatState).GroupDescriptions))
                {
                    groupPorpertyColumns.TryGetValue(formatDataGridParameters.DataGridColumn.Name, out groupProeprety);
                    formatDataGridParameters.OrderGroup = ((ExtendedDataGridFormatState)displayDataItemsControlFormatState).GroupDescriptions.IndexOf(groupProeprety);
                    if (formatDataGridParameters.OrderGroup != -1)
                    {
                        formatDataGridParameters.IsGroup = true;
                    }
                    else
                    {
                        formatDataGridParameters.OrderGroup = 0;
                    }
                }

                // Only the insert's result is merged into returnValue, not the update's. A
                // SqlException traced during the update also reads as 0 rows and leads to the
                // insert.
                BusinessResult<Int32> rowCount = ExecuteFormatDataGridColumnQuery(connect, formatDataGridParameters);
                if (rowCount.Value == 0)
                {
                    formatDataGridParameters.FormatQuery = queryInsert;
                    resultUpdate = ExecuteFormatDataGridColumnQuery(connect, formatDataGridParameters);
                    returnValue.Merge(resultUpdate);
                }
            }

            return returnValue;
        }
        #endregion

        #region LoadDataGridIds
        /// <summary>
        /// Returns the set of PV_System.DataGrid ids for the form in the Lanlavik domain.
        /// SaveFormat uses the set's count to decide whether columns are saved.
        /// </summary>
        private static BusinessResult<HashSet<Int32>> LoadDataGridIds(Connect connect, Int32 formId)
		{
			BusinessResult<HashSet<Int32>> businessResult = new BusinessResult<HashSet<int>>();
			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
			{
				// Recherche des id de liste correspondant à une vue.
				String query = "SELECT Id FROM PV_System.DataGrid WHERE PV_System.DataGrid.FormId = @FormId AND PV_System.DataGrid.DomainId = @DomainId;";
				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter());
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@FormId", formId));
					using (DataAccessReaderResult rdr = cmd.ExecuteReader())
					{
						// Created before the read, so a form with no grid yields an empty set
						// rather than null.
						businessResult.Value = new HashSet<Int32>();
						while (rdr.Read())
						{
							businessResult.Value.Add(DalTools.SqlQueryService.GetInt32FromDataReader(rdr, "Id"));
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}
        #endregion

        #region InsertFormat
        /// <summary>
        /// Inserts the PV.Format row for the form in the current domain and returns its id, reusing
        /// formatId when it is not Guid.Empty. Value is set before the insert, so it holds the id
        /// even when the insert fails; SaveFormat checks IsSuccess before using it.
        /// </summary>
        private static BusinessResult<Guid> InsertFormat(PVContextLevel infoLevel, Guid formatId, Connect connect, Int32 formId, Guid currentThirdId)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
            {
                Guid actualFormatId;

                if (formatId != Guid.Empty)
				{
					actualFormatId = formatId;
				}
				else
				{
					actualFormatId = Guid.NewGuid();
				}
				businessResult.Value = actualFormatId;
				String query = "INSERT INTO PV.Format (Id, ThirdId, FormId, DomainId) VALUES (@Id, @ThirdId, @FormId, @DomainId);";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {	
					cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@Id", actualFormatId));
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@FormId", formId));
                    // ThirdId is NULL at Domain and Lanlavik levels and the given third at Third
                    // level.
                    if (infoLevel == PVContextLevel.Domain || infoLevel == PVContextLevel.Lanlavik)
                    {
                        cmd.Parameters.Add(DalTools.SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }
                    if (infoLevel == PVContextLevel.Third)
                    {
                        cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));
                    }
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
        #endregion

        #region LoadFormatId
        /// <summary>
        /// Finds the existing PV.Format id for the form at exactly one context level. That is the
        /// Lanlavik domain with any ThirdId, the current domain with no third, or the current
        /// domain with the given third. Value stays Guid.Empty when nothing matches, which makes
        /// SaveFormat insert a new format. Only the first row is read.
        /// </summary>
        private static BusinessResult<Guid> LoadFormatId(PVContextLevel infoLevel, Connect connect, Int32 formId, Guid currentThirdId)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();

			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
			{
				// Recherche de l'identifiant du format à modifier
				String query = @"SELECT PV.Format.Id AS FormatId
						FROM PV.Format
						WHERE PV.Format.FormId = @FormId";
				switch (infoLevel)
				{
					case PVContextLevel.Lanlavik:
						// At Lanlavik level no ThirdId test is added, so the first format found
						// for the form in that domain is taken, whatever its third.
						query += " AND PV.Format.DomainId = @DomainId;";
						break;
					case PVContextLevel.Domain:
						query += @" AND PV.Format.DomainId = @DomainId
                                                AND PV.Format.ThirdId IS NULL;";
						break;
					case PVContextLevel.Third:
						query += @"   AND PV.Format.DomainId = @DomainId
									AND PV.Format.ThirdId = @ThirdId;";
						break;
				}
				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					cmd.Parameters.Clear();
					cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@FormId", formId));
					switch (infoLevel)
					{
						case PVContextLevel.Lanlavik:
                            // The Lanlavik domain id comes with its own result, which is merged so
                            // that a failure to resolve it shows up in this method's result.
                            cmd.Parameters.Add(DalTools.SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out BusinessResult businessResultLocal)));
                            businessResult.Merge(businessResultLocal);
							break;
						case PVContextLevel.Domain:
							cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
							break;
						case PVContextLevel.Third:
							cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
							cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));
							break;
					}
					using (DataAccessReaderResult rdr = cmd.ExecuteReader())
					{
						if (rdr.Read())
						{
							businessResult.Value = SqlQueryService.GetGuidFromDataReader(rdr, "FormatId");
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
        }
        #endregion

        #region GetComponentsFormatToSave
        /// <summary>
        /// Sorts the flat state list into the pieces SaveFormat writes. Each element goes to the
        /// first type test it passes. Later UIFormFormatState, grid, sidebar and positioning
        /// elements replace earlier ones, while display-data states keep the first one per Name.
        /// Sidebars whose DisplayDataMode is neither Map nor Text are not kept as sidebars.
        /// </summary>
        private static void GetComponentsFormatToSave(MainFormatState mainFormatState, ref DisplayDataItemsControlFormatState displayDataItemsControlFormatState, ref UIFormFormatState uiFormFormatState, 
                ref SidebarControlFormatState mapSidebarControlFormatState, ref SidebarControlFormatState textSidebarControlFormatState, ref MapPositioningControlFormatState mapPositioningControlFormatState,
                Dictionary<String, DisplayDataControlFormatState> displayDataControlFormatStates)
        {
            foreach (FormatStateElementBase state in mainFormatState.FormatStates)
            {
                if (state is UIFormFormatState)
                {
                    uiFormFormatState = (UIFormFormatState)state;
                    continue;
                }
                if (state is DisplayDataControlFormatState)
                {
                    // Keyed by Name, which for these states is the display-mode name such as Text,
                    // Map or Form. The display-mode writers look states up by that key.
                    if(!displayDataControlFormatStates.ContainsKey(state.Name))
                    {
                        displayDataControlFormatStates.Add(state.Name, (DisplayDataControlFormatState)state);
                    }
                    continue;
                }
                if (state is DisplayDataItemsControlFormatState)
                {
                    displayDataItemsControlFormatState = (DisplayDataItemsControlFormatState)state;
                    continue;
                }
                if (state is SidebarControlFormatState)
                {
                    if ((state as SidebarControlFormatState).DisplayDataMode == "Map")
                    {
                        mapSidebarControlFormatState = (SidebarControlFormatState)state;
                        continue;
                    }
                    if ((state as SidebarControlFormatState).DisplayDataMode == "Text")
                    {
                        textSidebarControlFormatState = (SidebarControlFormatState)state;
                        continue;
                    }
                }
                if (state is MapPositioningControlFormatState)
                {
                    mapPositioningControlFormatState = (MapPositioningControlFormatState)state;
                    continue;
                }
            }
        }
        #endregion

        #region ResetMapRepositioning
        /// <summary>
        /// Clears the stored map camera (X, Y, AngleX, AngleZ, Scale) on every display-mode row of
        /// the formats at the given level in the current domain. At Third level that means the
        /// current third's formats, and at Domain level the formats with no third. Only these two
        /// levels get a statement.
        /// </summary>
        public BusinessResult ResetMapRepositioning(PVContextLevel contextLevel)
        {
            BusinessResult businessResult = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(businessResult))
			{
                String updateMapPositioningControlFormatStateQuery = String.Empty;
                Guid currentThirdId = Guid.Empty;
                if(contextLevel == PVContextLevel.Third)
                {
                    updateMapPositioningControlFormatStateQuery = @"UPDATE PV.Format_DisplayMode SET X = NULL, Y = NULL, AngleX = NULL, AngleZ = NULL, Scale = NULL
											WHERE DomainId = @DomainId AND FormatId IN (SELECT Id From PV.Format where DomainId = @DomainId and ThirdId = @CurrentThirdId) ;";
                    // The third is resolved on the session's connection. A failure lands in
                    // businessResult and blocks the completion below.
                    currentThirdId = PVContextService.GetCurrentThird(session.Connection as Connect, businessResult);
                }
                else if(contextLevel == PVContextLevel.Domain)
                {
                    updateMapPositioningControlFormatStateQuery = @"UPDATE PV.Format_DisplayMode SET X = NULL, Y = NULL, AngleX = NULL, AngleZ = NULL, Scale = NULL
											WHERE DomainId = @DomainId AND FormatId IN (SELECT Id From PV.Format where DomainId = @DomainId and ThirdId is NULL) ;";
                }
				using (DataAccessCommand cmd = session.CreateSqlCommand(updateMapPositioningControlFormatStateQuery))
				{
                    cmd.ClearParams();
                    if (contextLevel == PVContextLevel.Third)
                    {
                        cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@CurrentThirdId", currentThirdId));
                    }
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					// ExecuteScalar runs the UPDATE, and its return value is not used.
					cmd.ExecuteScalar();
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }
        #endregion

        #region GetSortLookupFormat
        /// <summary>
        /// Returns the sorted columns of the form's effective format. The format is resolved with
        /// the same third, domain and Lanlavik fallback as LoadFormat, but the fallback stops at
        /// the first violation. Only PV.Format_DataGridColumn rows are read, so characteristic
        /// columns never appear, and rows come back in OrderSort order.
        /// </summary>
        public List<SortedColumn> GetSortLookupFormat(PVContextLevel infoLevel, String idForm, out BusinessResult businessResult)
        {
            Guid formatId = Guid.Empty;
            Int32 formId;
            List<SortedColumn> returnValue = new List<SortedColumn>();

            businessResult = new BusinessResult();
            // Collects errors from resolving the current third and the Lanlavik domain. They stop
            // the fallback but are never merged into businessResult.
            BusinessResult tempresult = new BusinessResult();
            ParameterHelper.CheckNullParameter(idForm, "idForm");
            using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        BusinessResult<Int32> resultRequestFormId = GetFormId(idForm, connect);
                        businessResult.Merge(resultRequestFormId);
                        formId = resultRequestFormId.Value;
                        // An unknown form (id 0) or any earlier violation skips the lookup and
                        // returns an empty list.
                        if (businessResult.HasViolations() == false && formId != 0)
                        {

                            if (infoLevel == PVContextLevel.Third)
                            {
                                formatId = GetFormatId(idForm, PVContextService.GetCurrentThird(null, tempresult), ServiceContext.Current.DomainId, connect, businessResult);
                            }
                            if (tempresult.HasViolations() == false && businessResult.HasViolations() == false && formatId == Guid.Empty)
                            {
                                if (infoLevel == PVContextLevel.Third || infoLevel == PVContextLevel.Domain)
                                {
                                    formatId = GetFormatId(idForm, Guid.Empty, ServiceContext.Current.DomainId, connect, businessResult);
                                }
                                if (businessResult.HasViolations() == false && formatId == Guid.Empty)
                                {
                                    if (infoLevel == PVContextLevel.Third || infoLevel == PVContextLevel.Domain || infoLevel == PVContextLevel.Lanlavik)
                                    {
                                        // Here the Lanlavik domain comes from GetLanlavikDomain,
                                        // whose result replaces tempresult; LoadFormat uses
                                        // SqlQueryService.GetLanlavikDomainId instead.
                                        formatId = GetFormatId(idForm, Guid.Empty, PVContextService.GetLanlavikDomain(out tempresult), connect, businessResult);
                                    }
                                    if (tempresult.HasViolations() == false && businessResult.HasViolations() == false && formatId == Guid.Empty)
                                    {
                                        // When no violation was recorded and no format exists at
                                        // any level, the call throws a plain Exception. Only
                                        // SqlException is caught, so it escapes the method.
                                        throw new Exception("FormatService.GetSortLookupFormat : any format corresponding to current user.");
                                    }
                                }
                            }

                            if (formatId != Guid.Empty)
                            {
                                // Rows with IsSort above 1 are excluded in SQL. The switch below
                                // sets Direction only for the Ascending and Descending codes and
                                // leaves it at its default otherwise.
                                String query = @"SELECT   PV.Format_DataGridColumn.IsSort,
													   PV_System.DataGridColumn.Name,
                                                       PV.Format_DataGridColumn.OrderSort,
													   PV.Format_DataGridColumn.FormatDataGridColumnOrder
								FROM
                                    PV.Format_DataGridColumn
								    INNER JOIN PV_System.DataGridColumn ON (PV_System.DataGridColumn.Id = PV.Format_DataGridColumn.DataGridColumnId)
								WHERE
                                    (PV.Format_DataGridColumn.DomainId = @DomainId OR PV.Format_DataGridColumn.DomainId = @LanlavikDomainId) 
                                    AND PV.Format_DataGridColumn.FormatId = @FormatId
								    AND PV.Format_DataGridColumn.IsSort<=1
								Order by OrderSort;";
                                using (SqlCommand cmd = connect.CreateSqlCommand(query))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(DalTools.SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    cmd.Parameters.Add(DalTools.SqlQueryService.CreateGuidParameter("@FormatId", formatId));
                                    using (SqlDataReader rdr = cmd.ExecuteReader())
                                    {
                                        while (rdr.Read())
                                        {
                                            SortedColumn sortedColumn = new SortedColumn();
                                            sortedColumn.Name = DalTools.SqlQueryService.GetStringFromDataReader(rdr, "Name");
                                            sortedColumn.SortOrder = DalTools.SqlQueryService.GetIntFromDataReader(rdr, "OrderSort");
                                            switch (DalTools.SqlQueryService.GetSmallIntFromDataReader(rdr, "IsSort"))
                                            {
                                                case (Int32)FormatSortDirections.Ascending:
                                                    {
                                                        sortedColumn.Direction = SortDirection.Ascending;
                                                        break;
                                                    }
                                                case (Int32)FormatSortDirections.Descending:
                                                    {
                                                        sortedColumn.Direction = SortDirection.Descending;
                                                        break;
                                                    }
                                            }
                                            returnValue.Add(sortedColumn);
                                        }
                                    }
                                }
                            }
                        }
                        if (businessResult.HasViolations() == false)
                        {
							tran.Complete();
						}
					}
					catch (SqlException ex)
					{
						new SqlDataExceptionHandler<MainFormatState>().Analyze(ex, businessResult);
					}
				}
            }
            return returnValue;
		}
		#endregion

        #region GetGroupPropertyColumns
		/// <summary>
		/// Maps each column name of the grid to its GroupProperty, over both the Lanlavik and the
		/// current domain. Names must be unique across both domains, since Dictionary.Add throws
		/// ArgumentException on a repeated key. Value is assigned only on success and stays null
		/// otherwise.
		/// </summary>
		private static BusinessResult<Dictionary<String, String>> GetGroupPropertyColumns(Int32 dataGridId, Connect connect)
		{
			Dictionary<String, String> groupPropertyNames = new Dictionary<String, String>();
			BusinessResult<Dictionary<string, string>> businessResult = new BusinessResult<Dictionary<string, string>>();
			using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, businessResult))
			{
				String query = @"SELECT PV_System.DatagridColumn.Name, PV_System.DatagridColumn.GroupProperty
                                    FROM PV_System.DatagridColumn
                                    WHERE PV_System.DatagridColumn.DataGridId = @DataGridId
                                    AND ((PV_System.DatagridColumn.DomainId = @LanlavikDomainId)
                                    OR (PV_System.DatagridColumn.DomainId = @DomainId));";
				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
					cmd.SetParam("@DataGridId", dataGridId);
					using (DataAccessReaderResult rdr = cmd.ExecuteReader())
					{
						while (rdr.Read())
						{
							groupPropertyNames.Add(rdr.GetStringValue("Name"), rdr.GetStringValue("GroupProperty"));
						}
					}
				}
				if (businessResult.IsSuccess)
				{
					session.Complete();
					businessResult.Value = groupPropertyNames;
				}
			}
			return businessResult;
		}
		#endregion

		#region FormatDataGridParameters
		/// <summary>
		/// Argument bundle for ExecuteFormatDataGridColumnQuery, filled by
		/// MergeFormatDataGridColumns and reused for every column of one save.
		/// </summary>
		private class FormatDataGridParameters
        {
            public Guid FormatId { get; set; }
            public String FormatQuery { get; set; }
            public Int32 DataGridId { get; set; }
            public Guid? CharacteristicId { get; set; }
            public ExtendedDataGridColumnFormatState DataGridColumn { get; set; }
            public bool IsGroup { get; set; }
            /// <summary>
            /// Index in GroupDescriptions when IsGroup is true, and 0 otherwise.
            /// </summary>
            public Int32 OrderGroup { get; set; }
        }
        #endregion
    }
    #endregion
}
