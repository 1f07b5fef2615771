/*
 * Builds and runs the read queries that list, for the action supports of the current domain, the
 * equipment and the third parties linked to them, and returns each result as a live IDataReader.
 * Both methods take the same path: check the filter, default the BusinessResult, get a local
 * connection, build the SQL text from fragments chosen by filter flags, append the optional
 * SupportId and ActionId conditions and the caller's orderBy text, add parameters that match the
 * placeholders used, then execute with CommandBehavior.CloseConnection. IsExport chooses between
 * two different column sets and join styles. Permission flags on the third filter decide which
 * optional tables are joined. SqlExceptions go to SqlDataExceptionHandler along with the
 * BusinessResult and are then rethrown unchanged.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Linq;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Transactions;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region EquipmentLinkage

        /// <summary>
        /// Returns equipment rows for the action supports of the current domain. In export mode,
        /// ActionSupport_Equipment, Equipment and EquipmentKind are INNER joins, so supports
        /// without equipment drop out, and price columns appear only with NeedEcoDatas. Otherwise
        /// the query is DISTINCT and uses LEFT joins, so each matching support gives at least one
        /// row, with null equipment columns when none is linked. orderBy is raw SQL added after the
        /// WHERE clause, so it must be empty or a valid trailing clause such as " ORDER BY NOM".
        /// The caller must dispose the returned reader.
        /// </summary>
        public IDataReader LoadPlotActionSupportEquipment(PlotActionSupportEquipmentFilter filter, string orderBy, Progiciel.Data.Connect connect = null, BusinessResult businessResult = null)
        {
            // A null filter stops the call here, before any connection is taken.
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // Defaulting means the price loader and the exception handler always get a non-null
            // result object, but the caller never sees one that is created here.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // This connection is tied to the returned reader through
            // CommandBehavior.CloseConnection at the end of the method.
            Progiciel.Data.Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                string h = "";

                if (filter.IsExport)
                {
                    // Export column list. The EquipmentKind name column is the fragment
                    // GetResourceString returns for the given resource column and the alias
                    // FAMILLE. The string ends without a trailing comma, so the optional price
                    // columns are added with a leading comma.
                    h = $@"SELECT PV.Equipment.Id as IDT,
                                            PV.Equipment.Name as NOM,
                                            PV.Equipment.HorsePower as PUISSANCE,
                                            PV.Equipment.Registration as IMMATRICULATION,
                                            PV.Equipment.Capacity as CAPACITE,
                                            PV.Equipment.Property as PROPERTY,
                                            PV.Unit.Symbol as UNITE_CAPACITE,
                                            PV.Unit.Conversion as CONV_UNITE_CAPACITE,
                                            PV.Equipment.IsSelfPropelled    as AUTOMOTEUR,
                                            PV.Equipment.PurchaseDate as DATE_ACHAT,
                                            PV.Equipment.LastControlDate as DATE_DERNIER_CTRL_TECH,
                                            PV.Equipment.ControlReference as REFERENCE_CONTROLE,
                                            PV.Equipment.Comment as COMMENTAIRE,
                                            PV.Equipment.ROMANumber as NUM_ROMA,
                                            PV.Equipment.EquipmentOrder as NUM_ORDRE_MATERIEL,
                                            PV.Equipment.EquipmentKindId AS ID_FAMILLE,
                                            PV.Equipment.FarmGroupId AS ID_GROUPE_EXPLOIT,
                                            PV.Equipment.Property       AS PROPRIETE,
                                            PV.ActionSupport.RecognitionId AS ACTIONSUPPORTID,
                                            PV.ActionSupport_Equipment.Duration as DUREE,
                                            PV.ActionSupport_Equipment.SupportOrder as NUM_ORDRE,
                                            PV.Equipment.REGANINumber as NUM_REGANI,
                                            PV.Equipment.ManualApplication AS MANUAL_APPLICATION,
                                            {SqlQueryService.GetResourceString("PV_System.EquipmentKind.NameResourceId", "FAMILLE")}";

                    if (filter.NeedEcoDatas)
                    {
                        h += $@" , Eq.Price as COUT_UNITAIRE,
                                            Eq.IsHourUnit as EST_TAUX_HORAIRE";
                    }

                    // The INNER joins give one row per linked equipment and never a support
                    // without equipment. Unit stays a LEFT join, so equipment with no capacity
                    // unit is kept with null UNITE_CAPACITE and CONV_UNITE_CAPACITE.
                    h += $@" FROM
										PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
										INNER JOIN PV.ActionSupport_Equipment  ON (PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId)
										INNER JOIN PV.Equipment  ON (PV.Equipment.DomainId = PV.ActionSupport.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)                                            
                                            INNER JOIN PV_System.EquipmentKind ON PV_System.EquipmentKind.Id = PV.Equipment.EquipmentKindId
                                            LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = PV.Equipment.CapacityUnitId";

                    if (filter.NeedEcoDatas)
                    {
                        // Prices are matched on domain, equipment and the harvest year of the
                        // action. The same equipment can therefore show a different COUT_UNITAIRE
                        // on actions of different years.
                        h += " LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = PV.Action.HarvestYearId)";
                    }

                    // Both branches start the WHERE clause with the domain condition, so the
                    // optional conditions below can always be added as plain AND clauses.
                    h += @" WHERE
							        PV.ActionSupport.DomainId = @DomainId ";
                }
                else
                {

                    // Non-export list. The price columns and the @EquipmentPrices join are always
                    // present here, which is why the parameter block below runs whenever IsExport
                    // is false. DISTINCT merges rows that are identical in every selected column,
                    // including IDT_ACTION and IDT_SUPPORT.
                    h = $@"SELECT DISTINCT
											PV.Equipment.Id as IDT,
                                            PV.Equipment.Name as NOM,
                                            PV.Equipment.Capacity as CAPACITE,
                                            PV.Equipment.ROMANumber as NUM_ROMA,
                                            PV.Equipment.EquipmentOrder as NUM_ORDRE_MATERIEL,
                                            PV.Equipment.ControlReference as REFERENCE_CONTROLE,
                                            PV.ActionSupport_Equipment.Duration as DUREE,
                                            PV.ActionSupport_Equipment.SupportOrder as NUM_ORDRE,
                                            PV.ActionSupport.ActionId as IDT_ACTION,
                                            PV.ActionSupport.SupportId as IDT_SUPPORT,
                                            PV.Equipment.Property       AS PROPRIETE,
                                            PV.Equipment.Registration as IMMATRICULATION,                                     
                                            PV.Unit.Symbol as UNITE_CAPACITE,
                                            PV.Unit.Conversion as CONV_UNITE_CAPACITE,
                                            PV.Equipment.Comment as COMMENTAIRE,
                                            PV.Equipment.PurchaseDate as DATE_ACHAT,
                                            PV.Equipment.LastControlDate as DATE_DERNIER_CTRL_TECH,
                                            {SqlQueryService.GetResourceString("PV_System.EquipmentKind.NameResourceId", "FAMILLE")},
                                            PV.Equipment.IsSelfPropelled    as AUTOMOTEUR,
                                            PV.Equipment.HorsePower as PUISSANCE,
                                            Eq.Price as COUT_UNITAIRE,
                                            Eq.IsHourUnit as EST_TAUX_HORAIRE,
                                            PV.Equipment.REGANINumber         AS NUM_REGANI
										FROM
											PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
											LEFT OUTER JOIN PV.ActionSupport_Equipment  ON (PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId)
											LEFT OUTER JOIN PV.Equipment  ON (PV.Equipment.DomainId = PV.ActionSupport.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)
                                            LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = PV.Equipment.CapacityUnitId
                                            LEFT OUTER JOIN PV_System.EquipmentKind ON PV_System.EquipmentKind.Id = PV.Equipment.EquipmentKindId
                                            LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = PV.Action.HarvestYearId)
                                    WHERE
											PV.ActionSupport.DomainId = @DomainId ";
                }

                if (filter.SupportId.HasValue)
                {
                    h += " AND PV.ActionSupport.SupportId = @SupportId ";
                }

                if (filter.ActionId.HasValue)
                {
                    h += " AND PV.ActionSupport.ActionId = @ActionId ";
                }

                // Appended last, after every WHERE condition. In C#, adding a null string adds
                // nothing, so a null orderBy leaves the query unsorted.
                h += orderBy;

                SqlCommand sqlCommand = localConnect.CreateSqlCommand(h);
                // Clearing ensures the command carries only the parameters added below.
                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // True exactly when the SQL uses @EquipmentPrices: always outside export mode, and
                // in export mode only with NeedEcoDatas. The condition is equivalent to !IsExport
                // || NeedEcoDatas.
                if (!filter.IsExport || (filter.IsExport && filter.NeedEcoDatas))
                {
                    SqlParameter option;
                    // With a support or action filter, prices are loaded through
                    // EquipmentPriceLoader for those identifiers only. With neither,
                    // EquipmentPriceParameter.Create builds the parameter from the same result
                    // object and connection.
                    if (filter.SupportId.HasValue || filter.ActionId.HasValue)
                    {
                        EquipmentPriceLoader equipmentPriceLoader = new EquipmentPriceLoader(businessResult, localConnect);

                        List<Guid> farmYearIdsByActionId = null;

                        if (filter.SupportId.HasValue)
                        {
                            // Despite its name, this list holds the filter's SupportId as its only
                            // element, and it stays null when no SupportId is given.
                            farmYearIdsByActionId = filter.SupportId.GetValueOrDefault().Yield().ToList();
                        }

                        List<Guid> farmYearIdsByActionId2 = null;

                        if (filter.ActionId.HasValue)
                        {
                            // One-element list holding the filter's ActionId, or null when there
                            // is none.
                            farmYearIdsByActionId2 = filter.ActionId.GetValueOrDefault().Yield().ToList();
                        }

                        // The ActionId list is passed as the first argument and the SupportId list
                        // as the second; either can be null when its filter value is missing. The
                        // last two arguments are always null on this path.
                        var harvestYearIdsEquipmentIds = equipmentPriceLoader.GetHarvestYearIdsEquipmentIds(farmYearIdsByActionId2, farmYearIdsByActionId, null, null);

                        // The tuple items are passed in reverse order, Item2 before Item1. Only
                        // the Content of the load result is turned into the table parameter.
                        option = EquipmentPriceParameter.GetPrices(equipmentPriceLoader.Load(harvestYearIdsEquipmentIds.Item2, harvestYearIdsEquipmentIds.Item1, null).Content);
                    }
                    else
                    {
                        option = EquipmentPriceParameter.Create(businessResult, localConnect);
                    }
                    sqlCommand.Parameters.Add(option);
                }

                if (filter.SupportId.HasValue)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", filter.SupportId.Value));
                }

                if (filter.ActionId.HasValue)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId.Value));
                }

                // With CommandBehavior.CloseConnection, closing the reader also closes its
                // SqlConnection, so the caller's disposal of the reader ends the connection's use.
                return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // The handler receives the exception and businessResult. throw; then rethrows the
                // same exception with its original stack trace, so callers get both.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }
        #endregion
        #region ThirdLinkage

        /// <summary>
        /// Returns the third parties linked to the action supports of the current domain, with
        /// hourly price, piece-work price and labor details. Export mode uses INNER joins to
        /// ActionSupport_Third and Third, one column per third kind, and optional FarmLabor and
        /// ExternalThird data controlled by HasFarmLaborRight and HasExternalThirdRight. Otherwise
        /// the query is DISTINCT with LEFT joins and always adds FarmLabor, FarmGroup, City and
        /// Location data. The orderBy and disposal rules are the same as for the equipment query.
        /// </summary>
        public IDataReader LoadPlotActionSupportThird(PlotActionSupportThirdFilter filter, string orderBy, Progiciel.Data.Connect connect = null, BusinessResult businessResult = null)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Progiciel.Data.Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                string h = "";

                if (filter.IsExport)
                {
                    h = $@"SELECT 
											PV.Third.Id                         as  IDT,
                                            PV.Third.Name                       as  NOM_MO,      
                                            PV.Third.FirstName                  as  PRENOM_MO,                                      
                                            PV.ActionSupport_Third.Duration     as  DUREE,
                                            PV.ActionSupport_Third.SupportOrder as  NUM_ORDRE,
                                            PV.ActionSupport.RecognitionId      as  RECOGNITIONID,
                                            PV.ActionSupport_Third.Quantity     as  MO_WORK_QUANTITE,                                            
                                            PV.ThirdPrice.Price                 as  COUT_HORAIRE_MO,
                                            PV.OperationPrice.PieceWorkUnit     as  MO_WORK_QUANTITE_UNIT,
                                            PV.OperationPrice.PieceWorkPrice    as  MO_PIECEWORKPRICE, 
                                            PV.Third.NationalIdentification     as  NATIONAL_IDENTIFICATION_CODE, ";
                    if (filter.HasFarmLaborRight)
                    {
                        h += $@"       
                                            PV.FarmLabor.Identification         as  NATIONALIDENTIFICATIONCODE_MO,
                                            PV.FarmLabor.StartingDate           as  STARTINGDATE_MO,
                                            PV.FarmLabor.EndingDate             as  ENDINGDATE_MO,
                                            PV.FarmLabor.FarmLaborOrder         as  ORDER_MO,
                                            PV.FarmLabor.ROPONumber             as  SPECIFICNUMBER_MO,
                                            PV.FarmLabor.ExpirationDate         as  EXPIRATIONDATE_MO,
                                            PV.FarmLabor.DeliveryDate           as  DELIVERYDATE_MO,
                                            PV.FarmLabor.DeliveryName           as  DELIVERYNAME_MO,
                                            PV.FarmLabor.FarmLaborId            as  IDT_MO, 
                                            PV.FarmLabor.FarmLaborKindId        as  IDT_TYPE_MAIN_OEUVRE, ";
                    }
                    else
                    {
                        h += $@"           NULL        as  IDT_TYPE_MAIN_OEUVRE,
                                            NULL        as  NATIONALIDENTIFICATIONCODE_MO,
                                            NULL        as  STARTINGDATE_MO,
                                            NULL        as  ENDINGDATE_MO,
                                            NULL        as  TYPEID_MO,
                                            NULL        as  ORDER_MO,
                                            NULL        as  SPECIFICNUMBER_MO,
                                            NULL        as  EXPIRATIONDATE_MO,
                                            NULL        as  DELIVERYDATE_MO,
                                            NULL        as  DELIVERYNAME_MO,
                                            NULL        as  IDT_MO, ";
                    }

                    // Each TTK alias is its own LEFT join bound to one fixed ThirdKindId. Its
                    // column therefore holds that id when the third has the kind and NULL when it
                    // does not, which spreads kind membership over one column per kind on a single
                    // row.
                    h += $@"               TTK_CLIENT.ThirdKindId              as  TYPE_CLIENT,
                                            TTK_INPUTSUPPLIER.ThirdKindId       as  TYPE_INPUT_SUPPLIER,
                                            TTK_EQUIPMENTDEALER.ThirdKindId     as  TYPE_EQUIPMENT_DEALER,
                                            TTK_LABORATORY.ThirdKindId          as  TYPE_LABORATORY,
                                            TTK_SERVICEPROVIDER.ThirdKindId     as  TYPE_SERVICE_PROVIDER,
                                            TTK_CONTRACTOR.ThirdKindId          as  TYPE_CONTRACTOR,
                                            TTK_OWNER.ThirdKindId               as  TYPE_OWNER,
                                            TTK_MANUREPRODUCERRECIPIENT.ThirdKindId as  TYPE_MANURE_PRODUCER_RECIPIENT, ";
                    if (filter.HasExternalThirdRight)
                    {
                        h += $@"           ET.JuridicalStatusId                as  STATUT_JURIDIQUE,
                                            ET.PoliceNumber                     as  NUM_ASSURANCE,
                                            ET.ApprovalNumber                   as  NUM_AGREMENT,
                                            ET.ExternalThirdId                  as  IDT_EXTERNALTHIRD, ";
                    }
                    else
                    {
                        h += $@"       NULL                                as  STATUT_JURIDIQUE,
                                            NULL                                as  NUM_ASSURANCE,
                                            NULL                                as  NUM_AGREMENT,
                                            NULL                                as  IDT_EXTERNALTHIRD,";
                    }
                    // Closes the column list. The INNER joins that follow mean only supports with
                    // at least one linked third appear in an export.
                    h += $@" PV.Third.Comment                    as  COMMENT 

									FROM
										PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
										INNER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.DomainId = PV.ActionSupport.DomainId
                                                                                        AND PV.ActionSupport_Third.SupportId = PV.ActionSupport.SupportId
                                                                                        AND PV.ActionSupport_Third.ActionId = PV.ActionSupport.ActionId)
										INNER JOIN PV.Third ON (PV.Third.DomainId = PV.ActionSupport.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId) ";

                    if (filter.HasFarmLaborRight)
                    {
                        // FarmLabor is matched by sharing the third's Id through FarmLaborId, so
                        // thirds without a FarmLabor row keep null labor columns.
                        h += $@"               LEFT OUTER JOIN PV.FarmLabor ON (PV.Third.DomainId = PV.FarmLabor.DomainId AND PV.Third.Id = PV.FarmLabor.FarmLaborId)  ";
                    }
                    // ThirdPrice matches the price whose validity window contains the action's
                    // EndingDate, a NULL bound being open. Example: window from day 5 to day 20
                    // with the action ending on day 10 matches; ending on day 25 does not, and
                    // COUT_HORAIRE_MO is NULL. Overlapping windows each add a row. OperationPrice
                    // is matched on the action's domain, farm group, harvest year and operation.
                    h += $@"                         LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId 
                                                                                        AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId 
                                                                                        AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) 
                                                                                                    AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
                                            LEFT OUTER JOIN PV.OperationPrice ON (PV.OperationPrice.DomainId = PV.Action.DomainId 
                                                                                        AND PV.OperationPrice.FarmGroupId = PV.Action.FarmGroupId 
                                                                                        AND PV.OperationPrice.HarvestYearId = PV.Action.HarvestYearId 
                                                                                        AND PV.OperationPrice.OperationId = PV.Action.OperationId)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_CLIENT ON (PV.Third.DomainId = TTK_CLIENT.DomainId AND PV.Third.Id = TTK_CLIENT.ThirdId AND TTK_CLIENT.ThirdKindId = 1)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_INPUTSUPPLIER ON (PV.Third.DomainId = TTK_INPUTSUPPLIER.DomainId  AND PV.Third.Id = TTK_INPUTSUPPLIER.ThirdId  AND TTK_INPUTSUPPLIER.ThirdKindId = 2)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_EQUIPMENTDEALER ON (PV.Third.DomainId = TTK_EQUIPMENTDEALER.DomainId  AND PV.Third.Id = TTK_EQUIPMENTDEALER.ThirdId  AND TTK_EQUIPMENTDEALER.ThirdKindId = 5)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_LABORATORY ON (PV.Third.DomainId = TTK_LABORATORY.DomainId  AND PV.Third.Id = TTK_LABORATORY.ThirdId  AND TTK_LABORATORY.ThirdKindId = 6)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_SERVICEPROVIDER ON (PV.Third.DomainId = TTK_SERVICEPROVIDER.DomainId  AND PV.Third.Id = TTK_SERVICEPROVIDER.ThirdId  AND TTK_SERVICEPROVIDER.ThirdKindId = 4)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_CONTRACTOR ON (PV.Third.DomainId = TTK_CONTRACTOR.DomainId  AND PV.Third.Id = TTK_CONTRACTOR.ThirdId  AND TTK_CONTRACTOR.ThirdKindId = 3)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_OWNER ON (PV.Third.DomainId = TTK_OWNER.DomainId  AND PV.Third.Id = TTK_OWNER.ThirdId  AND TTK_OWNER.ThirdKindId = 7)
                                            LEFT OUTER JOIN PV.Third_ThirdKind AS TTK_MANUREPRODUCERRECIPIENT ON (PV.Third.DomainId = TTK_MANUREPRODUCERRECIPIENT.DomainId  AND PV.Third.Id = TTK_MANUREPRODUCERRECIPIENT.ThirdId  AND TTK_MANUREPRODUCERRECIPIENT.ThirdKindId = 8) ";
                    if (filter.HasExternalThirdRight)
                    {
                        h += $@" LEFT OUTER JOIN PV.ExternalThird AS ET ON (PV.Third.DomainId = ET.DomainId AND PV.Third.Id = ET.ExternalThirdId) ";
                    }
                    h += $@" WHERE
											PV.ActionSupport.DomainId = @DomainId ";
                    if (filter.HasExternalThirdRight)
                    {
                        // Because ET is LEFT joined, this keeps thirds with no ExternalThird row,
                        // whose ET columns are all null, as well as those whose row has a null
                        // CompanyId. Rows with a CompanyId are dropped.
                        h += " AND ET.CompanyId IS NULL ";
                    }

                }
                else
                {
                    // Non-export list. LEFT joins keep every matching support, even one with no
                    // linked third. It adds contact, city and farm-group columns. The Location
                    // name is spliced in through GetResourceString under the alias DEPARTEMENT,
                    // and PieceWorkPayement is cast to int for PAIEMENT_TACHE.
                    h = $@"SELECT DISTINCT
											PV.Third.Id         as IDT,
                                            PV.Third.Name       as NOM_MO,      
                                            PV.Third.FirstName  as PRENOM_MO,                                      
                                            PV.ActionSupport_Third.Duration     as DUREE,
                                            PV.ActionSupport_Third.SupportOrder as NUM_ORDRE,
                                            PV.FarmLabor.FarmLaborOrder as NUM_ORDRE_MAIN_OEUVRE,
                                            PV.FarmLabor.ROPONumber as NUM_ROPO,
                                            PV.FarmLabor.ExpirationDate as DATE_FIN_VALIDITE,
                                            PV.FarmLabor.DeliveryDate   as DATE_DELIVRANCE,
                                            PV.FarmLabor.DeliveryName   as NOM_DELIVRANCE,
                                            PV.Third.Comment as COMMENTAIRE,
                                            PV.FarmLabor.FarmLaborKindId as IDT_TYPE_MAIN_OEUVRE,
                                            PV.FarmLabor.StartingDate as DATE_ENTREE,
                                            PV.FarmLabor.EndingDate as DATE_SORTIE,
                                            PV.FarmLabor.Identification as NUM_INSEE,
                                            PV.FarmGroup.Name           as GROUPE_EXPLOITATION,
                                            PV.Third.Address            as ADRESSE,
                                            PV.Third.AddressComplement  as COMPLEMENT_ADRESSE,
                                            PV.City.Name            as COMMUNE,
                                            PV.City.Code            as COMMUNE_NUM_INSEE,
                                            PV.Third.PostalCode     as CODE_POSTAL,{SqlQueryService.GetResourceString("PV.Location.NameResourceId", "DEPARTEMENT")},
                                            PV.Third.Telephone      as TELEPHONE,
                                            PV.Third.MobilePhone    as TELEPHONE_PORTABLE,
                                            PV.Third.EmailAddress   as EMAIL,
                                            PV.ThirdPrice.Price     as COUT_HORAIRE_MO,
                                            PV.ActionSupport_Third.Quantity AS QUANTITE,
                                            PV.OperationPrice.PieceWorkPrice AS PRIX_TACHE,
                                            PV.OperationPrice.PieceWorkUnit AS UNITE_TACHE,
                                            Cast(PV.OperationPrice.PieceWorkPayement as int) AS PAIEMENT_TACHE
									FROM
										PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
										LEFT OUTER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.DomainId = PV.ActionSupport.DomainId
                                                                                        AND PV.ActionSupport_Third.SupportId = PV.ActionSupport.SupportId
                                                                                        AND PV.ActionSupport_Third.ActionId = PV.ActionSupport.ActionId)
										LEFT OUTER JOIN PV.Third ON (PV.Third.DomainId = PV.ActionSupport.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId)
                                            LEFT OUTER JOIN PV.FarmLabor ON (PV.Third.DomainId = PV.FarmLabor.DomainId AND PV.Third.Id = PV.FarmLabor.FarmLaborId)
                                            LEFT OUTER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId)
                                            LEFT OUTER JOIN PV.City ON (PV.Third.DomainId = PV.City.DomainId AND PV.Third.CityId = PV.City.Id)
                                            LEFT OUTER JOIN PV.Location ON PV.Location.Id = PV.Third.RegionLevel2LocationId
                                            LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
                                            LEFT OUTER JOIN PV.OperationPrice ON (PV.Action.OperationId = PV.OperationPrice.OperationId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.DomainId = PV.OperationPrice.DomainId)

                                    WHERE
											PV.ActionSupport.DomainId = @DomainId ";
                }
                if (filter.SupportId.HasValue)
                {
                    h += " AND PV.ActionSupport.SupportId = @SupportId ";
                }

                if (filter.ActionId.HasValue)
                {
                    h += " AND PV.ActionSupport.ActionId = @ActionId ";
                }

                // Added after all conditions, so it must be empty or a valid trailing clause.
                h += orderBy;

                SqlCommand sqlCommand = localConnect.CreateSqlCommand(h);
                // Ensures only the parameters added below are sent.
                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (filter.SupportId.HasValue)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", filter.SupportId.Value));
                }

                if (filter.ActionId.HasValue)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", filter.ActionId.Value));
                }

                // Closing the reader closes the connection, so the caller owns both through the
                // reader.
                return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // Same handling as the equipment query: analyse into businessResult, then rethrow
                // the original exception.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }
        #endregion
    }
}
