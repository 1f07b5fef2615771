/*
 * Builds one SQL batch that lists the supplies used on a single intervention and runs it. Each row
 * is one supply with its summed quantity, worked surface and plot surface. The rows are copied
 * into an in-memory DataTable, and a reader over that table is returned. UsedFields in the filter
 * decides which optional parts go into the text: the three equipment tables, prices, fertilizer
 * contents and burying data. Each part adds a SELECT expression, joins, GROUP BY entries and
 * parameters, all under the same condition, and a null UsedFields turns every part on. When price
 * columns are wanted, VelreTo.ComputeSupplyPrices is called first and its result is merged into
 * businessResult. Toxicity ids are turned into acronyms in C# while the rows are copied.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Economic;
using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Charge les produits utilisés lors de l'intervention après le filtrage des champs
        /// </summary>
        /// <param name="filter">Indique les filtres à utiliser pour le filtrage des donnée</param>
        /// <param name="orderBy">Indique le tri à appliquer sur les résultats</param>
        /// <param name="connect">Indique les informations de connexion à la base de données</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>un IDataReader contenant les produits utilisés lors de l'intervention</returns>
        public IDataReader LoadActionTotalSupply(ActionTotalSupplyFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // filter is required, because its members are read without null checks below.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // The batch text is built by appending fragments in a fixed order: optional
            // table-variable declarations, the SELECT list, the fixed FROM joins, the optional
            // joins, the WHERE filters, the GROUP BY list and finally orderBy. The table variables
            // must be declared before the SELECT that joins them, so the equipment blocks have to
            // come first.
            string sqlRequest = "";
            // The command is created only once the whole text exists, because the parameters added
            // later must match the placeholders in the final text.
            SqlCommand command;
            // Récupération des données sous la forme d'un datareader par accès à la base de données SQL
            SqlDataReader dataReader;
            // The same actionId is used both for the @ActionId parameter and for the
            // VelreTo.ComputeSupplyPrices call, so both work on the same intervention.
            Guid actionId = Guid.Empty;
            // blockNumber keeps the empty string unless the filter has a non-empty value. An empty
            // value later chooses the IS NULL branch of the block number filter and skips the
            // @BlockNumber parameter.
            string blockNumber = string.Empty;

            // A caller may pass no result holder. One is created here so that SQL errors can still
            // be analyzed.
            if (businessResult == null) { businessResult = new BusinessResult(); }
            // The nullable ActionId is copied into a plain Guid because CreateGuidParameter is
            // called with a non-nullable value.
            if (filter.ActionId.HasValue)
            {
                actionId = filter.ActionId.Value;
            }
            // IsNullOrEmpty treats null and "" alike, so both leave blockNumber empty and both
            // lead to the same SQL.
            if (!string.IsNullOrEmpty(filter.BlockNumber))
            {
                blockNumber = filter.BlockNumber;
            }



            // Prepare la connexion
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // Création de la datatable pour mise en cache
            DataTable dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            // Column order here sets the positional order used by dataTable.Rows.Add below.
            dataTable.Columns.Add("NOM", typeof(string));
            // FAMILLE receives the supply kind name, produced by a resource expression in the
            // SELECT. The alias passed to GetResourceStringFromTarget has to match this column
            // name for the reader call to find it.
            dataTable.Columns.Add("FAMILLE", typeof(string));
            // QUANTITE and SURF_TRAV hold SUM values over all support rows of the grouped supply.
            // Example: a supply spread at 2 on one support and 3 on another gives QUANTITE 5.
            dataTable.Columns.Add("QUANTITE", typeof(decimal));
            dataTable.Columns.Add("SURF_TRAV", typeof(decimal));
            dataTable.Columns.Add("UNITE", typeof(string));
            dataTable.Columns.Add("CONVERSION", typeof(decimal));
            // NUM_ORDRE is the smallest SupportOrder among the grouped rows, so a supply used on
            // supports ordered 4 and 2 gets 2.
            dataTable.Columns.Add("NUM_ORDRE", typeof(int));
            dataTable.Columns.Add("COMMENTAIRE", typeof(string));
            dataTable.Columns.Add("NOM_MAT_FERT", typeof(string));
            dataTable.Columns.Add("NOM_METHODE_APPLICATION_FERTILISANT", typeof(string));
            dataTable.Columns.Add("APPLICATION_BOUES", typeof(short));
            dataTable.Columns.Add("NOM_PRODUCTEUR_EFFLUENT", typeof(string));
            dataTable.Columns.Add("IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT", typeof(string));
            dataTable.Columns.Add("NOM_ORIGINE_TRAITEMENT_SEMENCE", typeof(string));
            dataTable.Columns.Add("DATE_TRAITEMENT_SEMENCE_OU_ACHAT", typeof(DateTime));
            dataTable.Columns.Add("NOM_TRAITEMENT_EFFLUENT", typeof(string));
            // PU_APPRO and PMP_APPRO hold the quantity-weighted prices when a price field is
            // requested. Otherwise the query selects NULL for them, and the reader helper's result
            // for a null column goes into the cell.
            dataTable.Columns.Add("PU_APPRO", typeof(decimal));
            dataTable.Columns.Add("PMP_APPRO", typeof(decimal));
            dataTable.Columns.Add("IDAPPRO", typeof(Guid));
            // IDAPPRO_REF is read with the nullable helper, because NationalSupplyId can be absent
            // while IDAPPRO always comes from the inner-joined supply.
            dataTable.Columns.Add("IDAPPRO_REF", typeof(Guid));
            dataTable.Columns.Add("CODEAPPRO", typeof(string));
            dataTable.Columns.Add("NOMCATEGORIEAPPRO", typeof(string));
            dataTable.Columns.Add("IDCATEGORIEAPPRO", typeof(int));
            dataTable.Columns.Add("IDFAMILLEAPPRO", typeof(int));
            // IDT_TRI_METIER_APPRO is a rank computed in SQL from the category id: 2 gives 1, 4
            // gives 2, 1 gives 3, 8 gives 4, and any other category gives 0. A caller can sort on
            // it without knowing the ids.
            dataTable.Columns.Add("IDT_TRI_METIER_APPRO", typeof(int));
            dataTable.Columns.Add("TYPE_APPRO", typeof(int));
            dataTable.Columns.Add("CIBLE_DATE_EXPIRATION", typeof(DateTime));
            dataTable.Columns.Add("TRAITEMENT_SEMENCE", typeof(short));
            dataTable.Columns.Add("TRAITEMENT_BIOLOGIQUE", typeof(short));
            dataTable.Columns.Add("DELAI_RENTREE_PLEIN_CHAMPS", typeof(int));
            dataTable.Columns.Add("COMMENTAIRE_SANS_RETOUR_CHARIOT", typeof(string));
            // CIBLE is the target name of the intervention's supply line, and it is NULL when no
            // target id is set.
            dataTable.Columns.Add("CIBLE", typeof(string));
            dataTable.Columns.Add("CODETYPEUNITE", typeof(string));
            // TENEUR_UNITE and TENEUR_COEFFUNITE come from the supply kind's component data unit
            // (alias Unit_2), not from the supply's own unit. That is why they can differ from
            // UNITE and CONVERSION.
            dataTable.Columns.Add("TENEUR_UNITE", typeof(string));
            dataTable.Columns.Add("TENEUR_COEFFUNITE", typeof(decimal));
            // SURFACE_PARC sums PV.Plot.Surface once per joined support row. Example: a supply
            // used on plots of 3 and 2 gives 5.
            dataTable.Columns.Add("SURFACE_PARC", typeof(decimal));
            dataTable.Columns.Add("TENEUR_N", typeof(decimal));
            dataTable.Columns.Add("TENEUR_P", typeof(decimal));
            dataTable.Columns.Add("TENEUR_K", typeof(decimal));
            dataTable.Columns.Add("DELAI_ENFOUIS", typeof(string));
            dataTable.Columns.Add("MODE_ENFOUIS", typeof(string));
            dataTable.Columns.Add("DATE_DEBUT", typeof(DateTime));
            // MENTIONS_DANGER_CMR holds the matching risk codes joined with ", ", or NULL when the
            // supply has none.
            dataTable.Columns.Add("MENTIONS_DANGER_CMR", typeof(string));
            dataTable.Columns.Add("CLASSES_TOXICOLOGIQUE", typeof(string));
            // The three equipment columns hold "" when the field is requested but no equipment
            // matches, because the SELECT wraps them in ISNULL. When the field is not requested
            // they hold the reader helper's result for NULL.
            dataTable.Columns.Add("INTERV_PREMIER_MAT_PULVE", typeof(string));
            dataTable.Columns.Add("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE", typeof(string));
            dataTable.Columns.Add("INTERV_PREMIER_MAT", typeof(string));

            //Calcul du PU et du PMP pour les appros
            if (filter.UsedFields == null || filter.UsedFields.Contains("PU_APPRO") || filter.UsedFields.Contains("PMP_APPRO"))
                businessResult.Merge(VelreTo.ComputeSupplyPrices(actionId, connectLocal));


            // Only SqlException is caught below. Other exceptions, such as an enum parse failure
            // while copying rows, leave the method without touching businessResult.
            try
            {
                // The three equipment blocks build tables of the same shape under different names,
                // so all three can be declared in one batch. They differ only in their
                // EquipmentKindId filter: spraying kind only, spraying or spreading, or no kind
                // filter.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE"))
                {
                    // TOP(1) ordered by the smallest SupportOrder keeps, for each equipment name,
                    // the one first used on the intervention's supports. The table therefore holds
                    // at most one row, and the later LEFT JOIN on ActionId cannot multiply the
                    // supply rows.
                    sqlRequest += @" DECLARE @TableActionFirstSprayingEquipmentTemp TABLE 
							        (ActionId uniqueidentifier, EquipmentName nvarchar(200), SupportOrder int) 
						         INSERT INTO @TableActionFirstSprayingEquipmentTemp (ActionId, EquipmentName, SupportOrder ) 
		                            
                                        SELECT TOP(1)
    	                                    PV.ActionSupport_Equipment.ActionId, 
	                                        PV.Equipment.Name,
	                                        MIN(PV.ActionSupport_Equipment.SupportOrder) AS MinimumOrder
                                        FROM
                                            PV.ActionSupport_Equipment
                                            INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId AND PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId
		                                WHERE
                                        PV.ActionSupport_Equipment.ActionId = @ActionId   AND
                                        PV.Equipment.EquipmentKindId = @SprayingEquipmentKindId
                                    GROUP BY
                                        PV.ActionSupport_Equipment.ActionId, 
	                                    PV.Equipment.Name
                                    ORDER BY
                                        MinimumOrder  ";
                }

                // The spraying-or-spreading table filters with an IN list on both kind parameters.
                // Its condition therefore also drives the @SpreadingEquipmentKindId parameter
                // further down.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    // Grouping by name and ordering by the smallest SupportOrder picks the single
                    // equipment seen first. Example: a sprayer at order 3 and a spreader at order
                    // 1 give the spreader. When two names share the same minimum order, the ORDER
                    // BY does not decide which one TOP(1) keeps.
                    sqlRequest += @" DECLARE @TableActionFirstSprayingSpreadingEquipmentTemp TABLE 
							        (ActionId uniqueidentifier, EquipmentName nvarchar(200), SupportOrder int) 
						         INSERT INTO @TableActionFirstSprayingSpreadingEquipmentTemp (ActionId, EquipmentName, SupportOrder) 
		                            
                                        SELECT TOP(1)
    	                                    PV.ActionSupport_Equipment.ActionId, 
	                                        PV.Equipment.Name,
	                                        MIN(PV.ActionSupport_Equipment.SupportOrder) AS MinimumOrder
                                        FROM
                                            PV.ActionSupport_Equipment
                                            INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId AND PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId
		                                WHERE 
                                            PV.ActionSupport_Equipment.ActionId = @ActionId    AND
                                            PV.Equipment.EquipmentKindId IN (@SprayingEquipmentKindId, @SpreadingEquipmentKindId)
                                    GROUP BY
                                        PV.ActionSupport_Equipment.ActionId, 
	                                    PV.Equipment.Name
                                    ORDER BY
                                        MinimumOrder  ";
                }

                // The any-equipment table has no kind filter, so it needs no kind parameter and
                // only depends on @ActionId.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT"))
                {
                    // Example: a tractor at order 1 and a sprayer at order 2 give "tractor" here,
                    // while the spraying-only table gives "sprayer".
                    sqlRequest += @" DECLARE @TableActionFirstEquipmentTemp TABLE 
							        (ActionId uniqueidentifier, EquipmentName nvarchar(200), SupportOrder int) 
						         INSERT INTO @TableActionFirstEquipmentTemp (ActionId, EquipmentName, SupportOrder) 
		                            
                                        SELECT TOP(1)
    	                                    PV.ActionSupport_Equipment.ActionId, 
	                                        PV.Equipment.Name,
	                                        MIN(PV.ActionSupport_Equipment.SupportOrder) AS MinimumOrder
                                        FROM
                                            PV.ActionSupport_Equipment
                                            INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId AND PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId
		                                WHERE 
                                            PV.ActionSupport_Equipment.ActionId = @ActionId    
                                    GROUP BY
                                        PV.ActionSupport_Equipment.ActionId, 
	                                    PV.Equipment.Name
                                    ORDER BY
                                        MinimumOrder  ";
                }

                // Each requested equipment field needs the same key in three places: the table
                // declared above, a join below and a GROUP BY entry. Without the GROUP BY entry
                // the grouped SELECT fails, and without the table the join references an
                // undeclared variable.
                sqlRequest += @" SELECT
	                                    PV.Supply.Name AS NOM," + SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "FAMILLE") +
                                        @",
	                                    SUM(PV.ActionSupport_Supply.Quantity) AS QUANTITE,
                                        SUM(PV.ActionSupport.WorkedSurface) AS SURF_TRAV,
                                        ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNITE,
                                        PV.Unit.Conversion AS CONVERSION,
                                        MIN(PV.ActionSupport_Supply.SupportOrder) AS NUM_ORDRE,
                                        PV.ActionSupply.Comment AS COMMENTAIRE,
                                        PV_System.CuadernoFertilizerMaterial.Name       AS NOM_MAT_FERT,
                                        PV_System.FertilizerApplicationMethod.Name      AS NOM_METHODE_APPLICATION_FERTILISANT,
                                        PV.ActionSupply.SludgeApplication               AS APPLICATION_BOUES,
                                        ThirdProducerEffluent.Name                      AS NOM_PRODUCTEUR_EFFLUENT,
                                        ThirdProducerEffluent.NationalIdentification    AS IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT,
                                        PV_System.TreatmentOrigin.Name                  AS NOM_ORIGINE_TRAITEMENT_SEMENCE,
                                        PV_System.EffluentTreatment.Name                AS NOM_TRAITEMENT_EFFLUENT,
                                        PV.ActionSupply.TreatmentDate                   AS DATE_TRAITEMENT_SEMENCE_OU_ACHAT,
                                       ";
                // Each equipment expression ends with a comma because the price expressions and
                // the fixed supply columns always follow in the SELECT list.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE"))
                {
                    // Fields that were not requested are still selected, as NULL, so the result
                    // shape stays the same whatever UsedFields holds.
                    sqlRequest += @"  ISNULL(TableActionFirstSprayingEquipmentTemp.EquipmentName,'') as INTERV_PREMIER_MAT_PULVE ,";
                }
                else { sqlRequest += @" NULL  AS INTERV_PREMIER_MAT_PULVE , "; }
                // Same pattern as the spraying field: the alias used here exists only when its
                // table was declared and joined under the same condition.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    sqlRequest += @"  ISNULL(TableActionFirstSprayingSpreadingEquipmentTemp.EquipmentName,'') as INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE ,";
                }
                else { sqlRequest += @" NULL  AS INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE , "; }
                // The any-equipment name joins the same way. Its GROUP BY entry further down is
                // required because the column is not aggregated.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT"))
                {
                    sqlRequest += @"  ISNULL(TableActionFirstEquipmentTemp.EquipmentName,'') as INTERV_PREMIER_MAT ,";
                }
                else { sqlRequest += @" NULL  AS INTERV_PREMIER_MAT , "; }
                // This condition is the one used for the ComputeSupplyPrices call and for the
                // price join block. The three have to stay in step, or SP_Purchase and
                // PV.SupplyPrice would be unknown names.
                if (filter.UsedFields == null || filter.UsedFields.Contains("PU_APPRO") || filter.UsedFields.Contains("PMP_APPRO"))
                {
                    // Quantity-weighted average price over the grouped rows. The price bought by
                    // the farm's purchase farm (SP_Purchase) wins over the plot farm's own price.
                    // Example: 2 units at 10 and 3 units at 15 give (20 + 45) / 5 = 13. When the
                    // quantity total is 0 or less the divisor falls back to 1, so there is no
                    // division by zero, and a row with no price gives 0 through the outer ISNULL.
                    sqlRequest += @" ISNULL(SUM(PV.ActionSupport_Supply.Quantity * ISNULL(SP_Purchase.Price, PV.SupplyPrice.Price)) /  
                                        CASE WHEN SUM(PV.ActionSupport_Supply.Quantity) > 0 THEN SUM(PV.ActionSupport_Supply.Quantity) ELSE 1 END, 0)        AS PU_APPRO,
                                        ISNULL(SUM(PV.ActionSupport_Supply.Quantity * ISNULL(SP_Purchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice)) /
                                        CASE WHEN SUM(PV.ActionSupport_Supply.Quantity) > 0 THEN SUM(PV.ActionSupport_Supply.Quantity) ELSE 1 END, 0)                        AS PMP_APPRO, ";
                }
                else
                {
                    // NULL placeholders keep the PU_APPRO and PMP_APPRO columns in the result, so
                    // the reader calls by name still find them.
                    sqlRequest += @"   NULL AS PU_APPRO,
                                    NULL AS PMP_APPRO, ";
                }
                // COMMENTAIRE_SANS_RETOUR_CHARIOT replaces only CHAR(13) with ';'. A comment with
                // CR LF breaks keeps its line feeds, so "a" CR LF "b" becomes "a;" LF "b".
                sqlRequest += @"           PV.Supply.Id                                        AS IDAPPRO,
                                        PV.Supply.NationalSupplyId                          AS IDAPPRO_REF,
                                        PV.Supply.Code                                      AS CODEAPPRO," + SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "NOMCATEGORIEAPPRO") + @",
                                        PV_System.SupplyCategory.Id                         AS IDCATEGORIEAPPRO,
                                        PV_System.SupplyKind.Id                             AS IDFAMILLEAPPRO,
                                        (CASE PV_System.SupplyCategory.Id
	                                            WHEN 1 THEN 3
	                                            WHEN 2 THEN 1
	                                            WHEN 4 THEN 2
	                                            WHEN 8 THEN 4
	                                            ELSE 0
                                        END)                                                AS IDT_TRI_METIER_APPRO,
                                        PV_System.SupplyKind.SupplyFertilizerKindId         AS TYPE_APPRO,								
                                        PV.Phyto.LastDateForUse                             AS CIBLE_DATE_EXPIRATION,
                                        PV.Phyto.IsForSeedTreatment                         AS TRAITEMENT_SEMENCE,
                                        PV.Phyto.IsForBioTreatment                          AS TRAITEMENT_BIOLOGIQUE, 
                                        PV.Phyto.OutdoorReentryDelay                        AS DELAI_RENTREE_PLEIN_CHAMPS,										
                                        REPLACE(PV.ActionSupply.Comment,CHAR(13),';')       AS COMMENTAIRE_SANS_RETOUR_CHARIOT,
                                        PV.Target.Name                                      AS CIBLE,
                                        PV.Unit.UnitKindCode                                AS CODETYPEUNITE,
                                        ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol ) AS TENEUR_UNITE,
                                        Unit_2.Conversion                                   AS TENEUR_COEFFUNITE,                                           
                                        SUM(PV.Plot.Surface)                                AS SURFACE_PARC, ";

                // The N, P2O5 and K2O contents are fetched only if at least one of the three
                // content fields is requested. The join and the GROUP BY entries follow the same
                // condition.
                if (filter.UsedFields == null || filter.UsedFields.Contains("TENEUR_N") || filter.UsedFields.Contains("TENEUR_P") || filter.UsedFields.Contains("TENEUR_K"))
                {
                    // The three contents are copied as stored: TENEUR_P receives the P2O5 value
                    // and TENEUR_K the K2O value.
                    sqlRequest += @"
                                        PV.FertilizerDataSet.N                              AS TENEUR_N,
                                        PV.FertilizerDataSet.P2O5                           AS TENEUR_P,
                                        PV.FertilizerDataSet.K2O                            AS TENEUR_K, ";
                }
                else
                {
                    // Selecting NULL keeps the column names present, so the reader lookups for
                    // TENEUR_N, TENEUR_P and TENEUR_K succeed whatever UsedFields holds.
                    sqlRequest += @"
                                        NULL                                AS TENEUR_N,
                                        NULL                                AS TENEUR_P,
                                        NULL                                AS TENEUR_K, ";
                }

                // The burying delay and burying mode are fetched together. Their joins and GROUP
                // BY entries use the same condition.
                if (filter.UsedFields == null || filter.UsedFields.Contains("DELAI_ENFOUIS") || filter.UsedFields.Contains("MODE_ENFOUIS"))
                {
                    // Both names come from tables joined on the action's burying ids, so an action
                    // without those ids gives NULL names.
                    sqlRequest += @"
                                        PV.BurryingDelay.Name                               AS DELAI_ENFOUIS,
                                        PV.BurryingMode.Name                                AS MODE_ENFOUIS, ";
                }
                else
                {
                    // The NULL placeholders keep the two burying columns in the result when
                    // neither field is requested.
                    sqlRequest += @"
                                        NULL                               AS DELAI_ENFOUIS,
                                        NULL                                AS MODE_ENFOUIS, ";
                }

                // Concatenates the supply's risk phrase codes whose code starts with one of the
                // listed prefixes, using FOR XML PATH. The outer STUFF removes the leading ", ",
                // so "A" and "B" become "A, B". The result is NULL when no code matches.
                sqlRequest += @"           PV.Action.StartingDate                              AS DATE_DEBUT,
                                        STUFF((
                                            SELECT STUFF(', '+PV_System.RiskPhrase.Code, 1, 0, '') 
                                            FROM PV.Supply_RiskPhrase AS SRP 
                                                INNER JOIN PV_System.RiskPhrase ON SRP.RiskPhraseId = PV_System.RiskPhrase.Id 
                                            WHERE SRP.DomainId = PV.ActionSupport_Supply.DomainId AND SRP.SupplyId = PV.ActionSupport_Supply.SupplyId AND (
                                                PV_System.RiskPhrase.Code LIKE 'H350%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'H351%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'H340%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'H341%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'H360%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'H361%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R40%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R45%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R46%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R49%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R60%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R61%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R62%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R63%' OR 
                                                PV_System.RiskPhrase.Code LIKE 'R68%')
                                            FOR XML PATH('')),1,2,'') AS MENTIONS_DANGER_CMR,
                                        STUFF((
                                            SELECT STUFF(','+CAST(SRT.ToxicityId AS nvarchar(max)), 1, 0, '') 
                                            FROM PV.Supply_Toxicity AS SRT
                                            WHERE SRT.DomainId = PV.ActionSupport_Supply.DomainId AND SRT.SupplyId = PV.ActionSupport_Supply.SupplyId 
                                            FOR XML PATH('')),1,1,'') AS CLASSES_TOXICOLOGIQUE
							    FROM
                                        PV.ActionSupport
	                                    LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId)
	                                    LEFT OUTER JOIN PV.ActionSupply ON (PV.ActionSupply.SupplyId = PV.ActionSupport_Supply.SupplyId AND PV.ActionSupply.ActionId = PV.ActionSupport_Supply.ActionId AND PV.ActionSupply.DomainId = PV.ActionSupport_Supply.DomainId)
                                        LEFT OUTER JOIN PV_System.EffluentTreatment ON (PV.ActionSupply.EffluentTreatmentId = PV_System.EffluentTreatment.Id)
                                        LEFT OUTER JOIN PV_System.TreatmentOrigin ON (PV.ActionSupply.TreatmentOriginId = PV_System.TreatmentOrigin.Id)
                                        LEFT OUTER JOIN PV.Third AS ThirdProducerEffluent ON (PV.ActionSupply.DomainId = ThirdProducerEffluent.DomainId AND PV.ActionSupply.ProducerId = ThirdProducerEffluent.Id)
                                        LEFT OUTER JOIN PV_System.FertilizerApplicationMethod ON (PV_System.FertilizerApplicationMethod.Id = PV.ActionSupply.FertilizerApplicationMethodId)
								        INNER JOIN PV.Supply ON PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.Supply.Id
                                        LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
                                        LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
								        INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                        LEFT OUTER JOIN PV.Phyto  ON (PV.Phyto.DomainId = PV.Supply.DomainId AND PV.Phyto.PhytoId = PV.Supply.Id)
                                        LEFT OUTER JOIN PV.Target  ON (PV.Target.DomainId = PV.ActionSupport.DomainId AND PV.Target.Id = PV.ActionSupply.TargetId)
                                        LEFT OUTER JOIN PV.Unit as Unit_2  ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
                                        INNER JOIN PV.Action on (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId) ";

                // The fixed part of FROM inner-joins PV.Supply, PV.Unit, SupplyKind, PV.Plot,
                // SupplyCategory and PV.Action. A support row missing any of these drops out, so
                // supports without a plot or supplies without a unit are never listed. The
                // optional joins below are LEFT joins so that a supply still appears when no
                // equipment or price matches.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE"))
                {
                    // The alias repeats the table-variable name without the @, and the SELECT and
                    // GROUP BY refer to that alias.
                    sqlRequest += @" LEFT OUTER JOIN @TableActionFirstSprayingEquipmentTemp TableActionFirstSprayingEquipmentTemp ON (TableActionFirstSprayingEquipmentTemp.ActionId = PV.Action.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    // The join is on ActionId only. Since the table holds at most one row, for the
                    // single action in @ActionId, every supply row gets the same equipment name.
                    sqlRequest += @" LEFT OUTER JOIN @TableActionFirstSprayingSpreadingEquipmentTemp TableActionFirstSprayingSpreadingEquipmentTemp ON (TableActionFirstSprayingSpreadingEquipmentTemp.ActionId = PV.Action.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT"))
                {
                    // The any-equipment name is joined the same way, and its table is declared
                    // under the same condition at the top of the batch.
                    sqlRequest += @" LEFT OUTER JOIN @TableActionFirstEquipmentTemp TableActionFirstEquipmentTemp ON (TableActionFirstEquipmentTemp.ActionId = PV.Action.Id) ";
                }

                // This join feeds TENEUR_N, TENEUR_P and TENEUR_K and follows the condition that
                // chose those expressions in the SELECT.
                if (filter.UsedFields == null || filter.UsedFields.Contains("TENEUR_N") || filter.UsedFields.Contains("TENEUR_P") || filter.UsedFields.Contains("TENEUR_K"))
                {
                    // The fertilizer content row applies when it has no harvest year or when its
                    // year matches the intervention's year. If both rows exist, each one yields
                    // its own grouped result row.
                    sqlRequest += @"
                                        LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND ( PV.FertilizerDataSet.HarvestYearId IS NULL OR PV.FertilizerDataSet.HarvestYearId = PV.Action.HarvestYearId))  ";
                }
                // Both burying tables are matched on the action's domain and ids. The delay name
                // and mode name come from these joins.
                if (filter.UsedFields == null || filter.UsedFields.Contains("DELAI_ENFOUIS") || filter.UsedFields.Contains("MODE_ENFOUIS"))
                {
                    sqlRequest += @"
                                        LEFT OUTER JOIN PV.BurryingDelay ON (PV.BurryingDelay.DomainId = PV.Action.DomainId AND PV.BurryingDelay.Id = PV.Action.BurryingDelayId)
                                        LEFT OUTER JOIN PV.BurryingMode ON (PV.BurryingMode.DomainId = PV.Action.DomainId AND PV.BurryingMode.Id = PV.Action.BurryingModeId)
                                        LEFT OUTER JOIN PV.BurryingDelay as BurryingDelay_Ref ON BurryingDelay_Ref.Id = PV.BurryingDelay.NationalId ";
                }
                // These joins feed PU_APPRO and PMP_APPRO and must be added under the same
                // condition as those SELECT expressions, or the query references unknown aliases.
                // The SP_Purchase join depends on PV.Farm, so PV.Farm has to come before it.
                if (filter.UsedFields == null || filter.UsedFields.Contains("PU_APPRO") || filter.UsedFields.Contains("PMP_APPRO"))
                {
                    // PV.SupplyPrice is the price of the plot's own farm and SP_Purchase is the
                    // price of that farm's PurchaseFarmId. Both are taken for @HarvestYearId from
                    // the filter, not for the action's own year. When the farm has no purchase
                    // farm or that farm has no price, SP_Purchase stays NULL and the plot farm's
                    // price applies.
                    sqlRequest += @"
                                        LEFT OUTER JOIN PV.SupplyPrice ON (PV.Supply.DomainId = PV.SupplyPrice.DomainId AND PV.Supply.Id = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = @HarvestYearId AND PV.Plot.FarmId = PV.SupplyPrice.FarmId) 
                                        LEFT OUTER JOIN PV.Farm ON (PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId)
                                        LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON (SP_Purchase.DomainId = PV.Supply.DomainId AND SP_Purchase.SupplyId = PV.Supply.Id AND SP_Purchase.HarvestYearId = @HarvestYearId AND SP_Purchase.FarmId = PV.Farm.PurchaseFarmId) ";
                }
                // Every query is limited to one domain and one intervention. When filter.ActionId
                // is absent, actionId stays Guid.Empty.
                sqlRequest += @" WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                                AND PV.ActionSupport_Supply.ActionId = @ActionId ";

                // GuidHelper.IsNullOrEmpty makes both a null SupplyId and Guid.Empty skip this
                // filter. The same test guards the @SupplyId parameter, so placeholder and
                // parameter stay paired.
                if (!GuidHelper.IsNullOrEmpty(filter.SupplyId))
                {
                    sqlRequest += @" AND PV.Supply.Id = @SupplyId ";
                }
                // The crop filter always travels with a supply filter. A null crop id selects
                // plots with no crop rather than all plots. The @CropId parameter is added only
                // when the crop id has a value, which matches the branch here.
                if (filter.SupplyIdAndCropId != null)
                {
                    // Item2 is the crop id and Item1 the supply id. Only Item2 decides between the
                    // equality test and the IS NULL test.
                    if (filter.SupplyIdAndCropId.Item2.HasValue)
                    {
                        sqlRequest += " AND PV.Plot.CropId = @CropId ";
                    }
                    else
                    {
                        sqlRequest += " AND PV.Plot.CropId IS NULL ";
                    }
                    // This supply test repeats the supply restriction on the link table rather
                    // than on PV.Supply. Both refer to the same joined supply.
                    sqlRequest += " AND PV.ActionSupport_Supply.SupplyId = @SupplyId ";
                }
                // The block number filter applies only when AllExportFields is false. An empty block
                // number selects plots with no block number, and in that case no @BlockNumber
                // parameter is sent.
                if (!filter.AllExportFields && filter.IsBlockNumberFilter)
                {
                    // Example: block "B1" adds the equality test and sends @BlockNumber = "B1". An
                    // empty block keeps only plots whose BlockNumber is NULL, not plots with an
                    // empty string.
                    if (!string.IsNullOrEmpty(blockNumber))
                    {
                        sqlRequest += " AND PV.Plot.BlockNumber = @BlockNumber ";
                    }
                    else
                    {
                        sqlRequest += " AND PV.Plot.BlockNumber IS NULL ";
                    }
                }
                // The farm filter tests the plot's farm. That is also the farm the PV.SupplyPrice
                // join uses, so a filtered list prices supplies with that farm's prices.
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    sqlRequest += " AND PV.Plot.FarmId = @FarmId ";
                }


                // The results are grouped per supply and per related descriptive column, whatever
                // AllExportFields holds, because the SELECT list always sums. Every non-aggregated
                // SELECT column needs a matching entry here.
                sqlRequest += @" GROUP BY ";
                // Grouping by crop keeps the rows of each crop apart when the supply and crop
                // filter is used.
                if (filter.SupplyIdAndCropId != null)
                {
                    // PV.Plot.CropId may appear in GROUP BY without being selected. It splits a
                    // supply's totals per crop when the crop filter is used.
                    sqlRequest += " PV.Plot.CropId, ";
                }
                // A descriptive column that differs between joined rows splits a supply into
                // separate result rows, each with its own sums. Example: two support rows with
                // different targets give two rows. The unit symbol resource ids are listed here
                // because the resource expressions in the SELECT read them.
                sqlRequest += @" PV.Supply.Name,
                                    PV_System.SupplyKind.NameResourceId,
	                                PV.Unit.SymbolResourceId,
	                                PV.Unit.Symbol,
	                                PV.Unit.Conversion,
                                    PV.ActionSupply.Comment,
								    PV.Supply.Id,
                                    PV.Supply.NationalSupplyId,
                                    PV.Supply.Code,
                                    PV_System.SupplyCategory.NameResourceId,
                                    PV_System.SupplyCategory.Id,
								    PV_System.SupplyKind.Id,
                                    PV_System.SupplyKind.SupplyFertilizerKindId,								
                                    PV.Phyto.LastDateForUse,
								    PV.Phyto.IsForSeedTreatment,
								    PV.Phyto.IsForBioTreatment, 
                                    PV.Phyto.OutdoorReentryDelay,										
                                    PV.ActionSupply.Comment,
								    PV.Target.Name,
                                    PV.Unit.UnitKindCode,
                                    Unit_2.SymbolResourceId,
                                    Unit_2.Symbol,
								    Unit_2.Conversion,
                                    PV_System.CuadernoFertilizerMaterial.Name,
									PV_System.FertilizerApplicationMethod.Name ,
									PV.ActionSupply.SludgeApplication ,
									ThirdProducerEffluent.Name ,
									ThirdProducerEffluent.NationalIdentification,
									PV_System.TreatmentOrigin.Name,
									PV_System.EffluentTreatment.Name,
									PV.ActionSupply.TreatmentDate ,  ";

                // Each equipment GROUP BY entry is required because its column appears ungrouped
                // in the SELECT. The entry must be added under the same condition as its table and
                // join.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE"))
                {
                    sqlRequest += @"  TableActionFirstSprayingEquipmentTemp.EquipmentName , ";
                }
                // Same rule for the spraying-or-spreading name: it is grouped only when its table
                // was declared.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    sqlRequest += @" TableActionFirstSprayingSpreadingEquipmentTemp.EquipmentName , ";
                }
                // Same rule for the any-equipment name.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT"))
                {
                    sqlRequest += @" TableActionFirstEquipmentTemp.EquipmentName , ";
                }
                // The three content columns are grouped only when the fertilizer join was added,
                // since otherwise PV.FertilizerDataSet is not in the FROM clause.
                if (filter.UsedFields == null || filter.UsedFields.Contains("TENEUR_N") || filter.UsedFields.Contains("TENEUR_P") || filter.UsedFields.Contains("TENEUR_K"))
                {
                    sqlRequest += @"
								    PV.FertilizerDataSet.N,
                                    PV.FertilizerDataSet.P2O5,
                                    PV.FertilizerDataSet.K2O, ";
                }

                // The burying names are grouped only under the condition that added their joins
                // and their SELECT expressions.
                if (filter.UsedFields == null || filter.UsedFields.Contains("DELAI_ENFOUIS") || filter.UsedFields.Contains("MODE_ENFOUIS"))
                {
                    sqlRequest += @"
								    PV.BurryingDelay.Name,
                                    PV.BurryingMode.Name, ";
                }

                // These columns close the GROUP BY list, so every optional block above must end
                // with a comma.
                sqlRequest += @" PV.ActionSupport_Supply.DomainId,
                                    PV.ActionSupport_Supply.SupplyId,
                                    PV.Action.StartingDate ";

                // orderBy is appended verbatim after the GROUP BY list. It must therefore be empty
                // or start with its own ORDER BY clause.
                sqlRequest += orderBy;

                // The batch runs the DECLARE and INSERT statements before the SELECT. The INSERT
                // statements return no result set, so the reader sees the SELECT rows as its first
                // result.
                command = (SqlCommand)connectLocal.CreateSqlCommand(sqlRequest);

                // Parameters are added only for the placeholders present in the text built above.
                // A placeholder left without a parameter, or a parameter added twice, makes the
                // command fail.
                command.Parameters.Clear();
                // The domain parameter is built by SqlQueryService without arguments, so the
                // domain scope is decided outside this method. Every domain test in the text,
                // including the subqueries, uses this one value.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @ActionId is sent even when the filter had no ActionId. The query then looks for
                // Guid.Empty and usually returns no rows.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                // @HarvestYearId is sent whatever UsedFields holds, though only the price joins
                // read it.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                if (!GuidHelper.IsNullOrEmpty(filter.SupplyId))
                {
                    // @SupplyId may also come from SupplyIdAndCropId further down. Setting both
                    // SupplyId and SupplyIdAndCropId adds the same parameter name twice.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", filter.SupplyId.Value));
                }
                // The spraying kind parameter is needed by two tables, so its condition is the
                // union of the two equipment fields. Leaving either field out would leave a
                // placeholder without a value.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE") || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    // The spraying kind is needed by both the spraying-only query and the
                    // spraying-or-spreading query.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SprayingEquipmentKindId", (int)EquipmentKind.PlantProtectionProductsSpreading));
                }
                // The spreading kind is only used by the spraying-or-spreading table, so it
                // follows that field alone.
                if (filter.UsedFields == null || filter.UsedFields.Contains("INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpreadingEquipmentKindId", (int)EquipmentKind.Spreading));
                }
                // This mirrors the block number branch. The parameter is sent only when a
                // non-empty number is set and the block filter is on.
                if (!string.IsNullOrEmpty(blockNumber) && filter.IsBlockNumberFilter)
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", blockNumber, false));
                }
                // The farm parameter follows the same GuidHelper test as the farm placeholder in
                // the WHERE clause.
                if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId.Value));
                }
                // The crop parameter is added only when Item2 has a value, matching the equality
                // branch. The IS NULL branch has no placeholder to fill.
                if (filter.SupplyIdAndCropId != null)
                {
                    if (filter.SupplyIdAndCropId.Item2.HasValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.SupplyIdAndCropId.Item2.Value));
                    }
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", filter.SupplyIdAndCropId.Item1));
                }
                // The reader stays open while all rows are copied. The connection therefore has to
                // allow the read to finish before anything else uses it.
                dataReader = command.ExecuteReader();

                // One DataTable row is added per SQL row, so the table keeps the order set by
                // orderBy. With an empty orderBy that order is whatever the server returns.
                while (dataReader.Read())
                {
                    // CLASSES_TOXICOLOGIQUE arrives as comma-separated ids with the leading comma
                    // removed by STUFF(..., 1, 1, ''), for example "2,5". Each id becomes an
                    // acronym, and the acronyms are joined here with ", ".
                    StringBuilder groupedToxicities = new StringBuilder();
                    // The toxicity column is read once per row and split on commas. When it is
                    // NULL, the CLASSES_TOXICOLOGIQUE cell gets an empty string.
                    string[] GroupedToxicitiesIds = SqlQueryService.GetStringFromDataReader(dataReader, "CLASSES_TOXICOLOGIQUE") != null ? SqlQueryService.GetStringFromDataReader(dataReader, "CLASSES_TOXICOLOGIQUE").Split(',') : null;
                    // An empty array and a null array both skip the loop, leaving
                    // groupedToxicities empty.
                    if (EnumerableHelper.IsNotNullOrEmpty(GroupedToxicitiesIds))
                    {
                        foreach (string toxicityIdString in GroupedToxicitiesIds)
                        {
                            // A separator is added before every acronym except the first, so the
                            // cell reads "a, b".
                            if (!string.IsNullOrEmpty(groupedToxicities.ToString()))
                            {
                                groupedToxicities.Append(", ");
                            }
                            // Each id string is parsed into Common.Supply.Toxicities before
                            // SupplyHelper.GetToxicityAcronym maps it to its acronym. An id that
                            // does not parse raises an error outside the SqlException handler.
                            groupedToxicities.Append(SupplyHelper.GetToxicityAcronym(EnumHelper.GetValueOfEnum<Common.Supply.Toxicities>(toxicityIdString)));
                        }
                    }
                    // Values are passed by position. Their order must match the order of the
                    // dataTable.Columns.Add calls.
                    dataTable.Rows.Add(SqlQueryService.GetStringFromDataReader(dataReader, "NOM"),                              //NOM
                        SqlQueryService.GetStringFromDataReader(dataReader, "FAMILLE"),                                         //FAMILLE
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "QUANTITE"),                                       //QUANTITE
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "SURF_TRAV"),                                      //SURF_TRAV
                        SqlQueryService.GetStringFromDataReader(dataReader, "UNITE"),                                           //UNITE
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "CONVERSION"),                                     //CONVERSION
                        SqlQueryService.GetIntFromDataReader(dataReader, "NUM_ORDRE"),                                           //NUM_ORDRE
                        SqlQueryService.GetStringFromDataReader(dataReader, "COMMENTAIRE"),                                     //COMMENTAIRE
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOM_MAT_FERT"),                                    //NOM_MAT_FERT
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOM_METHODE_APPLICATION_FERTILISANT"),             //NOM_METHODE_APPLICATION_FERTILISANT
                        SqlQueryService.GetBoolFromDataReader(dataReader, "APPLICATION_BOUES"),                                 //APPLICATION_BOUES
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOM_PRODUCTEUR_EFFLUENT"),                         //NOM_PRODUCTEUR_EFFLUENT
                        SqlQueryService.GetStringFromDataReader(dataReader, "IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT"),        //IDENTIFIANT_NATIONAL_PRODUCTEUR_EFFLUENT
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOM_ORIGINE_TRAITEMENT_SEMENCE"),                  //NOM_ORIGINE_TRAITEMENT_SEMENCE
                        SqlQueryService.GetDateFromDataReader(dataReader, "DATE_TRAITEMENT_SEMENCE_OU_ACHAT"),                  //DATE_TRAITEMENT_SEMENCE_OU_ACHAT
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOM_TRAITEMENT_EFFLUENT"),                         //NOM_TRAITEMENT_EFFLUENT
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "PU_APPRO"),                                       //PU_APPRO
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "PMP_APPRO"),                                      //PMP_APPRO
                        SqlQueryService.GetGuidFromDataReader(dataReader, "IDAPPRO"),                                           //IDAPPRO
                        SqlQueryService.GetNullableGuidFromDataReader(dataReader, "IDAPPRO_REF"),                               //IDAPPRO_REF
                        SqlQueryService.GetStringFromDataReader(dataReader, "CODEAPPRO"),                                       //CODEAPPRO
                        SqlQueryService.GetStringFromDataReader(dataReader, "NOMCATEGORIEAPPRO"),                               //NOMCATEGORIEAPPRO
                        SqlQueryService.GetIntFromDataReader(dataReader, "IDCATEGORIEAPPRO"),                                   //IDCATEGORIEAPPRO
                        SqlQueryService.GetIntFromDataReader(dataReader, "IDFAMILLEAPPRO"),                                     //IDFAMILLEAPPRO
                        SqlQueryService.GetIntFromDataReader(dataReader, "IDT_TRI_METIER_APPRO"),                               //IDT_TRI_METIER_APPRO
                        SqlQueryService.GetIntFromDataReader(dataReader, "TYPE_APPRO"),                                         //TYPE_APPRO
                        SqlQueryService.GetDateFromDataReader(dataReader, "CIBLE_DATE_EXPIRATION"),                             //CIBLE_DATE_EXPIRATION
                        SqlQueryService.GetSmallIntFromDataReader(dataReader, "TRAITEMENT_SEMENCE"),                            //TRAITEMENT_SEMENCE
                        SqlQueryService.GetSmallIntFromDataReader(dataReader, "TRAITEMENT_BIOLOGIQUE"),                         //TRAITEMENT_BIOLOGIQUE
                        SqlQueryService.GetIntFromDataReader(dataReader, "DELAI_RENTREE_PLEIN_CHAMPS"),                         //DELAI_RENTREE_PLEIN_CHAMPS
                        SqlQueryService.GetStringFromDataReader(dataReader, "COMMENTAIRE_SANS_RETOUR_CHARIOT"),                 //COMMENTAIRE_SANS_RETOUR_CHARIOT
                        SqlQueryService.GetStringFromDataReader(dataReader, "CIBLE"),                                           //CIBLE
                        SqlQueryService.GetStringFromDataReader(dataReader, "CODETYPEUNITE"),                                   //CODETYPEUNITE
                        SqlQueryService.GetStringFromDataReader(dataReader, "TENEUR_UNITE"),                                    //TENEUR_UNITE
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "TENEUR_COEFFUNITE"),                              //TENEUR_COEFFUNITE
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "SURFACE_PARC"),                                   //SURFACE_PARC
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "TENEUR_N"),                                       //TENEUR_N
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "TENEUR_P"),                                       //TENEUR_P
                        SqlQueryService.GetDecimalFromDataReader(dataReader, "TENEUR_K"),                                       //TENEUR_K
                        SqlQueryService.GetStringFromDataReader(dataReader, "DELAI_ENFOUIS"),                                   //DELAI_ENFOUIS
                        SqlQueryService.GetStringFromDataReader(dataReader, "MODE_ENFOUIS"),                                     //MODE_ENFOUIS
                        SqlQueryService.GetDateFromDataReader(dataReader, "DATE_DEBUT"),                                       //DATE_DEBUT
                        SqlQueryService.GetStringFromDataReader(dataReader, "MENTIONS_DANGER_CMR"),                             //MENTIONS_DANGER_CMR
                        groupedToxicities.ToString(),                                                                           //CLASSES_TOXICOLOGIQUE
                        SqlQueryService.GetStringFromDataReader(dataReader, "INTERV_PREMIER_MAT_PULVE"),                        //INTERV_PREMIER_MAT_PULVE
                        SqlQueryService.GetStringFromDataReader(dataReader, "INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE"),           //INTERV_PREMIER_MAT_PULVE_OU_EPANDAGE
                        SqlQueryService.GetStringFromDataReader(dataReader, "INTERV_PREMIER_MAT")
                        );
                }
                // Rows are copied into the in-memory table so the SQL reader can be closed. The
                // caller gets a reader over the DataTable, not over the connection.
                dataReader.Close();
            }
            catch (SqlException exception)
            {
                // The SQL error is recorded in businessResult and then rethrown, so callers see
                // both the recorded error and the exception.
                new SqlDataExceptionHandler<object>().Analyze(exception, businessResult);
                // A bare throw keeps the original stack trace. The partly filled dataTable is
                // discarded and no reader is returned.
                throw;
            }

            // CreateDataReader returns a reader over the rows in the order they were added. It
            // needs no open connection, so connectLocal is no longer needed by the caller.
            return dataTable.CreateDataReader();
        }
    }



}
