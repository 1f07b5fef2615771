/*
 * Reads every supply used by one action on one crop, with its quantities, unit, phytosanitary and
 * fertilizer details, burying settings and comments, as one SQL batch that returns an open data
 * reader. The batch first fills two table variables with per-supply totals. One covers all
 * supports of the action and the other only the supports whose plot carries the crop. The main
 * query then joins both. The CULT_INTERV_APPRO_ column aliases are the names readers of the result
 * look up. A SqlException is recorded in the caller's business result and rethrown; on success the
 * reader, and with it the connection, passes to the caller.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Rules;
namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Holds no state; everything the query needs comes from the method's arguments and the
    /// parameter helpers.
    /// </summary>
    public static class CropActionSupplyDalService
    {
      
            /// <summary>
            /// Builds the SQL text, binds the parameters, executes the batch and returns the reader
            /// positioned before the first row. The filter supplies only ActionId and CropId, and
            /// the domain values come from the SqlQueryService helpers. Result rows are distinct
            /// combinations of the selected columns, ordered by supply name. businessResult is
            /// touched only on a SqlException.
            /// </summary>
            public static IDataReader LoadCropActionSupplies(CropActionSupplyFilter filter, Connect connect, Lanlavik.Data.BusinessResult businessResult)
            {
                // Built with += so the two resource-string fragments for the kind and category
                // names can be spliced into the middle of the SELECT list, each passed the alias
                // its column carries in the reader. The same text computes
                // CULT_INTERV_APPRO_IDT_TRI_METIER from the category id: 2 gives 1, 4 gives 2, 1
                // gives 3, 8 gives 4 and any other id gives 0. The query itself orders only by
                // supply name. The last three columns repeat the treatment origin, effluent
                // treatment and treatment date values under shorter aliases.
                string commandText = string.Empty;
                SqlCommand command = default(SqlCommand);
                // Set only when ExecuteReader returns. Every exception leaves the method by
                // throwing, so a null reader is never handed back through the catch path.
                SqlDataReader sqlDataReader = default(SqlDataReader);
                // The connection that creates the command. CloseConnection below binds its
                // lifetime to the returned reader.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                // Only SqlException is caught below. Other exceptions pass through without being
                // analysed into businessResult.
                try
                {


            // The first table variable sums each supply's quantity over every support of the
            // action whatever the crop. The second sums quantity and worked surface only over
            // supports whose plot has @CropId. Example: supply S on support X (crop C, quantity
            // 10, surface 2) and support Y (crop D, quantity 5, surface 1) gives 15 in the first
            // table and 10 with surface 2 in the second when @CropId is C. The row then shows QTE
            // 10, QTE_TOTALE_INTERV 15 and SURFTRAV 2. Both tables are inner-joined, so a supply
            // with no quantity on the crop's supports produces no row.
            commandText += @"DECLARE @TableTotalQuantity TABLE(
                                ActionId uniqueidentifier,
                                SupplyId uniqueidentifier,
                                Quantity decimal(18,7)
                             )   

                            INSERT INTO @TableTotalQuantity(ActionId, SupplyId, Quantity)
                            (
                                SELECT PV.ActionSupport.ActionId, PV.ActionSupport_Supply.SupplyId,SUM(PV.ActionSupport_Supply.Quantity)
                                FROM PV.ActionSupport 
                                INNER JOIN PV.ActionSupport_Supply ON PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId
                                WHERE   PV.ActionSupport.ActionId = @ActionId
                                        AND PV.ActionSupport.DomainId = @DomainId
                                GROUP BY PV.ActionSupport.ActionId, PV.ActionSupport_Supply.SupplyId
                            )

                            DECLARE @TableSupplyQuantity TABLE(
                                ActionId uniqueidentifier,
                                SupplyId uniqueidentifier,
                                Quantity decimal(18,7),
                                WorkedSurface decimal(18,7)
                            )

                            INSERT INTO @TableSupplyQuantity(ActionId, SupplyId, Quantity, WorkedSurface)
                            (
                                SELECT PV.ActionSupport.ActionId, PV.ActionSupport_Supply.SupplyId,SUM(PV.ActionSupport_Supply.Quantity), SUM(PV.ActionSupport.WorkedSurface)
                                FROM PV.ActionSupport
                                INNER JOIN PV.Support ON PV.Support.Id = PV.ActionSupport.SupportId AND PV.Support.DomainId = PV.ActionSupport.DomainId
                                INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId
                                INNER JOIN PV.ActionSupport_Supply ON PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Supply.SupportId = PV.Support.Id AND PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId
                                WHERE PV.ActionSupport.ActionId = @ActionId
                                AND PV.Plot.CropId = @CropId
                                AND PV.ActionSupport.DomainId = @DomainId
                                GROUP BY PV.ActionSupport.ActionId, PV.ActionSupport_Supply.SupplyId
                            )

                            SELECT DISTINCT PV.Supply.Id                                                    AS CULT_INTERV_APPRO_IDAPPRO,
                                    PV.Action.Id                                                            AS CULT_INTERV_APPRO_IDINTERV,
                                    PV.Supply.Name                                                          AS CULT_INTERV_APPRO_NOMAPPRO,
                                    PV.Supply.Code                                                          AS CULT_INTERV_APPRO_CODEAPPRO,"
								+ SqlQueryService.GetResourceString("PV_System.SupplyKind.NameResourceId", "CULT_INTERV_APPRO_NOMFAMILLEAPPRO") + ", "
								+ SqlQueryService.GetResourceString("PV_System.SupplyCategory.NameResourceId", "CULT_INTERV_APPRO_NOMCATEGORIEAPPRO") + @",
                                    PV_System.SupplyKind.Id                                                 AS CULT_INTERV_APPRO_IDFAMILLEAPPRO,
                                    PV_System.SupplyCategory.Id                                             AS CULT_INTERV_APPRO_IDCATEGORIEAPPRO,
                                    TableSupplyQuantity.Quantity                                            AS CULT_INTERV_APPRO_QTE,
                                    PV.Unit.Symbol                                                          AS CULT_INTERV_APPRO_UNITE,
                                    PV.Unit.Conversion                                                      AS CULT_INTERV_APPRO_COEFFUNITE,
                                    PV.Unit.UnitKindCode                                                    AS CULT_INTERV_APPRO_CODETYPEUNITE,
                                    PV.Target.Name                                                          AS CULT_INTERV_APPRO_CIBLE,
                                    PV.Phyto.LastDateForUse                                                 AS CULT_INTERV_APPRO_CIBLE_DATE_EXPIRATION,
                                    PV.Phyto.IsForSeedTreatment                                             AS CULT_INTERV_APPRO_TRAITEMENT_SEMENCE,
                                    PV.Phyto.IsForBioTreatment                                              AS CULT_INTERV_APPRO_TRAITEMENT_BIOLOGIQUE,
                                    PV.Phyto.OutdoorReentryDelay                                            AS CULT_INTERV_APPRO_DELAI_RENTREE_PLEIN_CHAMPS,
                                    PV.Action.ActionStatusId                                                AS CULT_INTERV_APPRO_INTERVTYPE,
                                    TableSupplyQuantity.WorkedSurface                                       AS CULT_INTERV_APPRO_SURFTRAV,
                                    (CASE PV_System.SupplyCategory.Id
                                                                                WHEN 1 THEN 3
                                                                                WHEN 2 THEN 1
                                                                                WHEN 4 THEN 2
                                                                                WHEN 8 THEN 4
                                                                                ELSE 0
                                                                            END)                            AS CULT_INTERV_APPRO_IDT_TRI_METIER,
                                    PV.ActionSupply.Comment                                                 AS CULT_INTERV_APPRO_COMMENTAIRE,
                                    REPLACE(PV.ActionSupply.Comment,CHAR(13)+CHAR(10),';')                  AS CULT_INTERV_APPRO_COMMENTAIRE_SANS_RETOUR_CHARIOT,
                                    PV.ActionSupport_Supply.FertilizerNContent                              AS CULT_INTERV_APPRO_TENEUR_N,
                                    PV.ActionSupport_Supply.FertilizerPContent                              AS CULT_INTERV_APPRO_TENEUR_P,
                                    PV.ActionSupport_Supply.FertilizerKContent                              AS CULT_INTERV_APPRO_TENEUR_K,
                                    PV.ActionSupport_Supply.FertilizerCaContent                             AS CULT_INTERV_APPRO_TENEUR_CaO,
                                    PV.ActionSupport_Supply.FertilizerMGContent                             AS CULT_INTERV_APPRO_TENEUR_MgO,
                                    PV.ActionSupport_Supply.FertilizerSContent                              AS CULT_INTERV_APPRO_TENEUR_SO3,
                                    PV.Action.StartingDate                                                  AS CULT_INTERV_APPRO_DATE_DEBUT,
                                    PV_System.SupplyKind.SupplyFertilizerKindId                             AS CULT_INTERV_APPRO_TYPE_APPRO,
                                    PV.BurryingDelay.Name                                                   AS CULT_INTERV_APPRO_DELAI_ENFOUIS,
                                    PV.BurryingMode.Name                                                    AS CULT_INTERV_APPRO_MODE_ENFOUIS,
                                    BurryingDelay_Ref.Code                                                  AS CULT_INTERV_APPRO_CODE_DELAI_ENFOUIS_REF,
                                    BurryingMode_Ref.Code                                                   AS CULT_INTERV_APPRO_CODE_MODE_ENFOUIS_REF,
                                    BurryingDelay_Ref.Name                                                  AS CULT_INTERV_APPRO_DELAI_ENFOUIS_REF,
                                    BurryingMode_Ref.Name                                                   AS CULT_INTERV_APPRO_MODE_ENFOUIS_REF,
                                    PV.Operation.Name                                                       AS CULT_INTERV_APPRO_OPERATION,
                                    PV.ActionSupportSupplyTfi.ReferentialDose                               AS CULT_INTERV_APPRO_DOSE_REFERENCE,
                                    PV.ActionSupportSupplyTfi.UnitCode                                      AS CULT_INTERV_APPRO_UNITE_DOSE_REFERENCE,
                                    TableTotalQuantity.Quantity                                             AS CULT_INTERV_APPRO_QTE_TOTALE_INTERV,
                                    PV_System.CuadernoFertilizerMaterial.Name                                AS CULT_INTERV_APPRO_NOM_MAT_FERT_APPRO,
                                    PV.CuadernoFertilizerDataSet.OrganicN                                   AS CULT_INTERV_APPRO_TENEUR_N_ORGANIQUE ,
                                    PV.CuadernoFertilizerDataSet.NitricN                                    AS CULT_INTERV_APPRO_TENEUR_N_NITRIQUE ,
                                    PV.CuadernoFertilizerDataSet.UreaN                                      AS CULT_INTERV_APPRO_TENEUR_N_URIQUE ,
                                    PV.CuadernoFertilizerDataSet.SolubleP2O5                                AS CULT_INTERV_APPRO_TENEUR_P2O5_SOLUBLE,
                                    PV_System.FertilizerApplicationMethod.Name                              AS CULT_INTERV_APPRO_NOM_METHODE_APPLICATION_FERTILISANT,
                                    PV.ActionSupply.SludgeApplication                                       AS CULT_INTERV_APPRO_APPLICATION_BOUES,
                                    ThirdProducerEffluent.Name                                              AS CULT_INTERV_APPRO_NOM_PRODUCTEUR_EFFLUENT,
                                    ThirdProducerEffluent.NationalIdentification                            AS CULT_INTERV_APPRO_IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT,
                                    PV_System.TreatmentOrigin.Name                                          AS CULT_INTERV_APPRO_ORIGINE_TRAITEMENT_SEMENCE,
                                    PV_System.EffluentTreatment.Name                                        AS CULT_INTERV_APPRO_NOM_TRAITEMENT_EFFLUENT,
                                    PV.ActionSupply.TreatmentDate                                           AS CULT_INTERV_APPRO_DATE_TRAITEMENT_SEMENCE_OU_ACHAT,
                                    PV_System.TreatmentOrigin.Name                                          AS NOM_ORIGINE_TRAITEMENT_SEMENCE,
                                    PV_System.EffluentTreatment.Name                                        AS NOM_TRAITEMENT_EFFLUENT,
                                    PV.ActionSupply.TreatmentDate                                           AS DATE_TRAITEMENT_SEMENCE_OU_ACHAT

                            FROM PV.Action
                            INNER JOIN PV.ActionSupport ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId
                            INNER JOIN PV.Support ON PV.Support.Id = PV.ActionSupport.SupportId AND PV.Support.DomainId = PV.ActionSupport.DomainId
                            INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId
                            INNER JOIN PV.ActionSupport_Supply ON PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.SupportId = PV.Support.Id AND PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId
                            INNER JOIN PV.Supply ON PV.Supply.Id = PV.ActionSupport_Supply.SupplyId AND PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId
                            INNER JOIN PV.ActionSupply ON PV.ActionSupply.ActionId = PV.Action.Id AND PV.ActionSupply.DomainId = PV.Action.DomainId AND PV.ActionSupply.SupplyId = PV.Supply.Id
                            INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                            INNER JOIN PV_System.SupplyCategory ON PV_System.SupplyCategory.Id = PV_System.SupplyKind.SupplyCategoryId
                            INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId AND PV.Unit.DomainId IN (PV.Supply.DomainId, @LanlavikDomainId)
                            INNER JOIN PV_System.ActionStatus ON PV_System.ActionStatus.Id = PV.Action.ActionStatusId

                            INNER JOIN @TableTotalQuantity TableTotalQuantity ON TableTotalQuantity.ActionId = PV.Action.Id AND TableTotalQuantity.SupplyId = PV.ActionSupply.SupplyId
                            INNER JOIN @TableSupplyQuantity TableSupplyQuantity ON TableSupplyQuantity.ActionId = PV.Action.Id AND TableSupplyQuantity.SupplyId = PV.ActionSupply.SupplyId

                            LEFT OUTER JOIN PV.CuadernoAction ON (PV.Action.DomainId = PV.CuadernoAction.DomainId AND PV.Action.Id = PV.CuadernoAction.ActionId )
                            LEFT OUTER JOIN PV_System.EffluentTreatment ON (PV.ActionSupply.EffluentTreatmentId = PV_System.EffluentTreatment.Id)
                            LEFT OUTER JOIN PV_System.TreatmentOrigin ON (PV.ActionSupply.TreatmentOriginId = PV_System.TreatmentOrigin.Id)
                            LEFT OUTER JOIN PV.Third AS ThirdProducerEffluent ON (PV.ActionSupply.DomainId = ThirdProducerEffluent.DomainId AND PV.ActionSupply.ProducerId = ThirdProducerEffluent.Id)
                            LEFT OUTER JOIN PV_System.FertilizerApplicationMethod ON ( PV.ActionSupply.FertilizerApplicationMethodId = PV_System.FertilizerApplicationMethod.Id )
                            LEFT OUTER JOIN PV.Target ON PV.Target.Id = PV.ActionSupply.TargetId AND PV.Target.DomainId = PV.ActionSupply.DomainId
                            LEFT OUTER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id ANd PV.Phyto.DomainId = PV.Supply.DomainId 
                            LEFT OUTER JOIN PV.BurryingDelay ON PV.BurryingDelay.Id = PV.Action.BurryingDelayId AND PV.BurryingDelay.DomainId = PV.Action.DomainId
                            LEFT OUTER JOIN PV.BurryingMode ON PV.BurryingMode.Id = PV.Action.BurryingModeId AND PV.BurryingMode.DomainId = PV.Action.DomainId
                            LEFT OUTER JOIN PV.BurryingDelay BurryingDelay_Ref ON PV.BurryingDelay.NationalId = BurryingDelay_Ref.Id AND BurryingDelay_Ref.DomainId = @LanlavikDomainId
                            LEFT OUTER JOIN PV.BurryingMode BurryingMode_Ref ON PV.BurryingMode.NationalId = BurryingMode_Ref.Id  AND BurryingMode_Ref.DomainId = @LanlavikDomainId
                            LEFT OUTER JOIN PV.Operation ON PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId
                            LEFT OUTER JOIN PV.ActionSupportSupplyTfi ON (PV.ActionSupportSupplyTfi.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupportSupplyTfi.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupportSupplyTfi.SupplyId = PV.ActionSupport_Supply.SupplyId AND PV.ActionSupportSupplyTfi.ActionId = PV.ActionSupport_Supply.ActionId)
                            LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
                            LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
                            LEFT OUTER JOIN PV.CuadernoFertilizerDataSet ON (PV.CuadernoFertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId= PV.Supply.Id)

                            WHERE PV.Action.Id = @ActionId
                            AND PV.Plot.CropId = @CropId
                            AND PV.Action.DomainId = @DomainId
                            ORDER BY PV.Supply.Name";

				// The main query inner-joins the core tables: action, supports, plot, supply,
				// action supply, kind, category, unit and status. A supply missing any of these
				// links is dropped. Target, phyto, TFI dose, fertilizer material and data set,
				// effluent producer and treatment, application method, operation and burying rows
				// are outer-joined. Their columns are null when absent and do not remove the
				// supply. The burying reference columns come from the rows that the local delay
				// and mode point to through NationalId.
				using (command = connectLocal.CreateSqlCommand(commandText))
				{
					// SqlClient binds parameters by name, not position, so the order in which
					// these four are added does not affect the query.
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// Needed by the unit join and the reference joins for burying delay and mode, which compare
					// against this domain id rather than @DomainId.
					command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
					// If ActionId or CropId is sent as a database null, the equality tests in all
					// three statements match nothing under the default ANSI_NULLS setting. The
					// reader is then empty, not unfiltered. @ActionId is used in both table
					// variables and the final WHERE. @CropId is used in the crop-limited table and
					// the final WHERE but not in the total-quantity table.
					command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", filter.ActionId));     
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", filter.CropId)); 
				}
				// With CloseConnection, closing or disposing the returned reader also closes the
				// connection. The caller therefore owns that cleanup, and nothing here closes the
				// connection on success.
				sqlDataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException ex)
			{
				SqlDataExceptionHandler<object> repositoryExceptionHandler = new SqlDataExceptionHandler<object>();
				// Analyze writes the failure into businessResult. The bare throw that follows
				// rethrows the same exception with its original stack, so the caller gets both the
				// recorded result and the exception.
				repositoryExceptionHandler.Analyze(ex, businessResult);
				throw;
			}

			// DISTINCT spans per-support columns such as the nutrient contents and the TFI
			// reference dose. A supply can still yield several rows when those values differ
			// between its supports on the crop. Code reading the rows by CULT_INTERV_APPRO_IDAPPRO
			// should not assume one row per supply.
			return sqlDataReader;
		}
    }
}
