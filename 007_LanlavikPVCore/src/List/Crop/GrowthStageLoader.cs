/*
 * Loads growth stages into Result, either for one botanical species outside synchronization, or
 * during synchronization by a list of ids and/or a species. The constructor stores the filter,
 * connection and BusinessResult, and Process then builds the query, binds parameters along the
 * same filter branches as BuildQuery, reads a threshold tag value when synchronizing, runs the
 * command and maps each row through Read. BR collects errors and gates each later step: execution,
 * session completion and the final save of the last entity id, which happens only after the data
 * session is closed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Chargeur de stade de développement
	/// </summary>
	public class GrowthStageLoader
	{
		/// <summary>
		/// Accès aux données
		/// </summary>
		public BusinessResult BR { get; private set; }
		/// <summary>
		/// Connection
		/// </summary>
		public ConnectBase Connect { get; set; }
		/// <summary>
		/// Filtre
		/// </summary>
		public GrowthStageFilter Filter { get; set; }
		/// <summary>
		/// Résultat
		/// </summary>
		public List<GrowthStage> Result { get; private set; }
		/// <summary>
		/// Constructeur
		/// </summary>
		public GrowthStageLoader() : this(new GrowthStageFilter(), null, new BusinessResult())
		{
		}
		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="filter">Filtre</param>
		/// <param name="connect">Connexion</param>
		/// <param name="br">Accès aux données</param>
		public GrowthStageLoader(GrowthStageFilter filter, ConnectBase connect, BusinessResult br)
		{
			this.Filter = filter;
			this.Connect = connect;
			this.BR = br;
			Result = new List<GrowthStage>();
		}
		/// <summary>
		/// Traitement
		/// </summary>
		public void Process()
		{
			// Stays null outside synchronization, and is passed as null to CompleteQuery in that
			// case.
			int? tagValue = null;

			using (var dataSession = new DataAccessSession<SqlDataExceptionHandlerGrowthStage>(Connect, BR))
			{
				var query = new StringBuilder();
				BuildQuery(query);
				using (var command = dataSession.CreateSqlCommand(query.ToString()))
				{
					AddParameters(command);

					// The threshold lookup writes its errors into BR, so the IsSuccess check below
					// also stops execution when this lookup fails.
					if (Filter.IsSynchronizing())
						tagValue = ThresholdService.GetThresholdValue(Common.Threshold.ThresholdConcept.TagValueForGrowthStageSync, (ConnectBase)dataSession.Connection, BR);

					if (BR.IsSuccess)
					{
						// The text built by BuildQuery still carries @-prefixed keywords such as
						// @SELECT and @WHERE; CompleteQuery is handed the command with the table
						// name, the key column and the tag value before the command runs.
						SqlQueryService.CompleteQuery(command, "PV.GrowthStage", "Id", tagValue);
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
								Result.Add(Read(reader));
						}
					}
				}
				if (BR.IsSuccess)
				{
					dataSession.Complete();
				}
			}
			// Runs after the session is disposed, only on success and only in synchronization, and
			// records the Id of each loaded stage together with the tag value, 0 when the tag is
			// null.
			if(BR.IsSuccess && Filter.IsSynchronizing())
				SyncSqlQueryService.SaveLastEntityId<GrowthStage, Guid>(Result, (item) => item.Id, tagValue.GetValueOrDefault());
		}
		/// <summary>
		/// Lire les informations
		/// </summary>
		/// <param name="reader">Lecteur</param>
		/// <returns>Stade de développement</returns>
		static GrowthStage Read(Lanlavik.Data.SqlClient.DataAccessReaderResult reader)
		{
			var growthStage = new GrowthStage();
			// The Id is always read; for a Delete sync action every other member is left at its
			// default value.
			growthStage.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
			if (SyncSqlQueryService.GetSyncAction() != SyncAction.Delete)
			{
				growthStage.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
				growthStage.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
				growthStage.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");
				// The column is read as a 32-bit integer and narrowed to short with an explicit
				// cast.
				growthStage.Order = (short)SqlQueryService.GetInt32FromDataReader(reader, "GrowthStageOrder");
				growthStage.BotanicalSpeciesId = SqlQueryService.GetInt32FromDataReader(reader, "BotanicalSpeciesId");
				growthStage.CuadernoInfo = new GrowthStageCuadernoInfo();
				growthStage.CuadernoInfo.SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode");
			}
			return growthStage;
		}
		/// <summary>
		/// Ajouter les paramètres
		/// </summary>
		/// <param name="command">Commande</param>
		void AddParameters(DataAccessCommand command)
		{
			// These branches must mirror BuildQuery so every parameter referenced in the SQL is
			// bound, and no extra parameter is bound.
			if (!Filter.IsSynchronizing())
			{
				// Standard data is read under the Lanlavik domain id, other data under the current
				// domain id, both bound as @DomainId.
				if (Filter.DataKinds == DataKinds.StandardData)
					command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
				else
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

				// Bound even when BotanicalSpeciesId is 0, in which case only stages whose species
				// id is 0 are returned.
				command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", Filter.BotanicalSpeciesId));
			}
			else
			{
				// Same condition as in BuildQuery: the id table is bound only for a non-empty
				// list.
				if (Filter.SyncFilter != null && Filter.SyncFilter.IdsToLoad != null && Filter.SyncFilter.IdsToLoad.Count > 0)
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GrowthStageIds", Filter.SyncFilter.IdsToLoad));

				// In synchronization the species filter applies only to a non-zero id, and it uses
				// the current domain, not the Lanlavik domain.
				if (Filter.BotanicalSpeciesId != 0)
				{
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", Filter.BotanicalSpeciesId));
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				}
			}
		}
		/// <summary>
		/// Créer la requête
		/// </summary>
		/// <param name="sb">Type génerique de StringBuilder</param>
		void BuildQuery(StringBuilder sb)
		{
			// These column names must match those read in Read.
			sb.AppendLine(@" @SELECT 
												PV.GrowthStage.Id, 
												PV.GrowthStage.Code, 
												PV.GrowthStage.Name, 
												PV.GrowthStage.NationalId, 
												PV.GrowthStage.GrowthStageOrder,
												PV.GrowthStage.BotanicalSpeciesId,
                                                PV.GrowthStage.SiexCode
										 @FROM PV.GrowthStage ");

			// Outside synchronization the stages come back ordered by GrowthStageOrder.
			if (!Filter.IsSynchronizing())
				sb.AppendLine(@" @WHERE PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
														AND PV.GrowthStage.DomainId = @DomainId 
												@ORDER BY PV.GrowthStage.GrowthStageOrder ");
			else
			{
				if (Filter.SyncFilter != null && Filter.SyncFilter.IdsToLoad != null && Filter.SyncFilter.IdsToLoad.Count > 0)
					sb.AppendLine(@" @WHERE PV.GrowthStage.Id IN (SELECT id FROM @GrowthStageIds) ");

				if (Filter.BotanicalSpeciesId != 0)
					sb.AppendLine(@" @WHERE PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId AND PV.GrowthStage.DomainId = @DomainId ");
			}

			sb.AppendLine(@";");
		}
	}
}
