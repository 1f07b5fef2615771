/*
 * Reads, inserts and updates rows of PV.DocumentVisibility, each keyed by DocumentTaskPVId and the
 * current domain id. Every method checks its arguments, opens a DataAccessSession that records
 * database errors into its BusinessResult, and calls Complete on the session only while that
 * result reports success. Writes take the domain from SqlQueryService.GetCurrentDomainId and
 * attach a sync context to each command.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;


namespace Lanlavik.PV.Core.Printing.Document
{
	//----------------------------------------------------------------------------------
	/// <summary>
	/// Classe de service DAL.
	/// DocumentVisibilityDalService.
	/// </summary>
	public class DocumentVisibilityDalService
	{
		#region Méthodes publiques
		
		//------------------------------------------------------------------------------
		/// <summary>
		/// Charger plusieurs objets.
		/// </summary>
		/// <param name="documentVisibilityFilter"></param>
		/// <param name="connect">ConnectBase.</param>
		/// <returns>BusinessResult&lt;DocumentVisibilityCollection&gt;.</returns>
		public BusinessResult<DocumentVisibilityCollection> LoadDocumentVisibilities(DocumentVisibilityFilter documentVisibilityFilter
			                                                                           , ConnectBase connect = null)
		{
			// Only the presence of the SyncAll flag is passed to the sync check, and the filter
			// must be non-null before FilterInfoLevels is read.
			ParameterHelper.CheckNullParameter(documentVisibilityFilter, "documentVisibilityFilter");
			SyncSqlQueryService.CheckSyncNullParameter(documentVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncAll));

			var businessResult = new BusinessResult<DocumentVisibilityCollection>();

			DocumentVisibilityCollection documentVisibilities = null;
			DocumentVisibility documentVisibility;

			// This is read once before the query; when it is Deletion, rows are built with only
			// their id.
			SyncAction currentAction = SyncSqlQueryService.GetSyncAction();

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<DocumentVisibility>>(connect, businessResult))
			{
				string columnsToSelect = @"@SELECT 
                                        PV.DocumentVisibility.DocumentTaskPVId,
                                        PV.DocumentVisibility.IsVisible
                                    @FROM
                                        PV.DocumentVisibility ";

				// This is an exact comparison, unlike the HasFlag check above: a value that
				// combines SyncAll with other flags still filters by domain, and only plain
				// SyncAll switches to the id list.
				if (documentVisibilityFilter.FilterInfoLevels != FilterInfoLevels.SyncAll)
				{
					columnsToSelect += " @WHERE PV.DocumentVisibility.DomainId = @DomainId";
				}
				else if (documentVisibilityFilter.SyncFilter.IdsToLoad != null && documentVisibilityFilter.SyncFilter.IdsToLoad.Count > 0)
				{
					// SyncAll with a null or empty IdsToLoad adds no WHERE clause here, so this
					// text does not restrict the domain.
					columnsToSelect += " @WHERE PV.DocumentVisibility.DocumentTaskPVId IN (SELECT Id FROM @IdsToLoad) ";
				}

				using (DataAccessCommand dataCommand = dataAccessSession.CreateSqlCommand(columnsToSelect))
				{
					// This parameter is set in every case, including the branches whose text has
					// no @DomainId.
					dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					SqlQueryService.CompleteMultiKeyQuery(dataCommand, "PV.DocumentVisibility", new[] { "DocumentTaskPVId", "DomainId" }, documentVisibilityFilter);

					using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
					{
						// If opening the reader recorded an error, the collection is never created
						// and Value ends as null.
						if (businessResult.IsSuccess)
						{
							documentVisibilities = new DocumentVisibilityCollection();
							while (dataReader.Read())
							{
								documentVisibility = new DocumentVisibility();

								documentVisibility.DocumentTaskPVId = SyncSqlQueryService.GetEntityId(dataReader, "DocumentTaskPVId");
								if (currentAction != SyncAction.Deletion)
								{
									// The value is stored as a short and widened to int; during
									// deletion sync it keeps its default.
									documentVisibility.IsVisible = (int)dataReader.GetValue<short>("IsVisible");
								}

								documentVisibilities.Add(documentVisibility);
							}
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}

			businessResult.Value = documentVisibilities;

			return businessResult;
		}

		/// <summary>
		/// Inserts one row per non-null item, in collection order, each with its own command; the
		/// filter is used only for the parameter checks. An empty collection runs no command and
		/// still completes the session.
		/// </summary>
		public BusinessResult AddDocumentVisibilities(DocumentVisibilityCollection documentVisibilities
																							  , DocumentVisibilityFilter documentVisibilityFilter
																							  , ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(documentVisibilities, "documentVisibilities");
			ParameterHelper.CheckNullParameter(documentVisibilityFilter, "documentVisibilityFilter");
			SyncSqlQueryService.CheckSyncNullParameter(documentVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncAll));

			BusinessResult result = new BusinessResult();

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<DocumentVisibility>>(connect, result))
			{
				string columnsToSelect = @"INSERT INTO PV.DocumentVisibility
                                        (DocumentTaskPVId, DomainId, IsVisible)
                                    VALUES
                                        (@DocumentTaskPVId, @DomainId, @IsVisible);";

				foreach (var documentVisibility in documentVisibilities)
				{
					if (documentVisibility != null)
					{
						using (DataAccessCommand dataCommand = dataAccessSession.CreateSqlCommand(columnsToSelect))
						{
							dataCommand.SetParam("@DocumentTaskPVId", documentVisibility.DocumentTaskPVId);
							// The domain comes from the current context, not from the item, so
							// every inserted row is in the current domain.
							dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
							dataCommand.SetParam("@IsVisible", documentVisibility.IsVisible);

							SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentVisibility, dataCommand);

							dataCommand.ExecuteNonQuery();
						}

						// Stops at the first violation and returns before Complete, so earlier
						// inserts of this call are left in an uncompleted session.
						if (result.HasViolations()) return result;
					}
				}

				if (result.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// Sets IsVisible on the row matching each non-null item's DocumentTaskPVId in the current
		/// domain; an item that matches no row is not detected here, since the affected count is
		/// not read.
		/// </summary>
		public BusinessResult UpdateDocumentVisibilities(DocumentVisibilityCollection documentVisibilities, DocumentVisibilityFilter documentVisibilityFilter
					                                             , ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(documentVisibilities, "documentVisibilities");
			ParameterHelper.CheckNullParameter(documentVisibilityFilter, "documentVisibilityFilter");
			SyncSqlQueryService.CheckSyncNullParameter(documentVisibilityFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.SyncAll));

			BusinessResult result = new BusinessResult();

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<DocumentVisibility>>(connect, result))
			{
				string columnsToSelect = @"UPDATE
                                            PV.DocumentVisibility
                                        SET
                                            PV.DocumentVisibility.IsVisible = @IsVisible
                                        WHERE
                                            PV.DocumentVisibility.DocumentTaskPVId = @DocumentTaskPVId
                                            AND PV.DocumentVisibility.DomainId = @DomainId ;";
				foreach (var documentVisibility in documentVisibilities)
				{
					if (documentVisibility != null)
					{
						using (DataAccessCommand dataCommand = dataAccessSession.CreateSqlCommand(columnsToSelect))
						{
							dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
							dataCommand.SetParam("@DocumentTaskPVId", documentVisibility.DocumentTaskPVId);
							dataCommand.SetParam("@IsVisible", documentVisibility.IsVisible);

							SyncSqlQueryService.UseContextInQuery(SyncConcept.DocumentVisibility, dataCommand);

							dataCommand.ExecuteNonQuery();
						}

						// This is the same early return as in AddDocumentVisibilities: the session
						// is disposed without Complete.
						if (result.HasViolations()) return result;
					}
				}

				if (result.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}

			return result;
        }
        #endregion
    }

}
