/*
 * Builds the SQL text that loads supplies for a lookup, as a template method. A subclass supplies
 * the opening SELECT, the referential fragment and optional approved, farm group, variety and
 * declare fragments. InternalLoad appends domain, key, kind, unit, usage, name and selected-key
 * filters around them in a fixed order. All pieces are plain strings joined onto one query, so
 * each step depends on the parenthesis left open after WHERE by earlier steps. Parameters such as
 * @DomainId, @Ids or @SelectedIds appear only as text and must be bound by whoever runs the query.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Rights;
using System;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Supply
{
    public abstract class LoadSupplyBaseService
    {
        /// <summary>
        /// Returns the start of the statement; InternalLoad appends a WHERE clause directly after
        /// it, so the text must end where WHERE can follow.
        /// </summary>
        protected abstract string GetBeforeSelectQuery(LookupSupplyFilter lookupSupplyFilter);

        /// <summary>
        /// Called only for referential loading with CanCreateUserDataFromReferential set; its Value
        /// is appended inside the open WHERE parenthesis, so it should begin with a connector such
        /// as AND.
        /// </summary>
        protected abstract BusinessResult<string> GetReferentialDataQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager);

        /// <summary>
        /// The default null is read by the private overload as "no filter"; an override's non-null
        /// Value is appended after the domain clause.
        /// </summary>
        protected virtual BusinessResult<string> GetApprovedSupplyQuery(LookupSupplyFilter lookupSupplyFilter)
        {
            return null;
        }

        /// <summary>
        /// Same contract as the approved-supply hook: null or a null Value adds nothing, otherwise
        /// the fragment is appended inside the WHERE group.
        /// </summary>
        protected virtual BusinessResult<string> GetFarmGroupQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            return null;
        }

        /// <summary>
        /// Closes the WHERE parenthesis. When keys are selected, it wraps the query in a UNION
        /// whose second branch uses genericQuery (domain test only), so selected supplies come back
        /// even when the other filters reject them. With null or empty SelectedKeys the query is
        /// only closed.
        /// </summary>
        private static string GetSelectedKeysQuery(LookupSupplyFilter lookupSupplyFilter, string query, string genericQuery)
        {
            query += ")";

            if (lookupSupplyFilter.SelectedKeys != null && lookupSupplyFilter.SelectedKeys.Any())
            {
                // Example: with @SelectedIds holding 5 and a kind filter that supply 5 fails, the
                // first branch excludes 5 by NOT IN and the second branch returns it, so it
                // appears once.
                query = FormattableString.Invariant($@"
(
{query}
    AND (PV.Supply.Id NOT IN (SELECT Id FROM @SelectedIds))
)
UNION 
(
{genericQuery} 
    AND (PV.Supply.Id IN (SELECT Id FROM @SelectedIds)) 
)");
            }
            return query;
        }

        /// <summary>
        /// Appends the kind test only when SupplyKinds is not None and EnumHelperPV counts at least
        /// one value in it. Otherwise Value is an empty string, which the caller appends without
        /// effect.
        /// </summary>
        protected virtual BusinessResult<string> GetSupplyKindsQuery(LookupSupplyFilter lookupSupplyFilter)
        {
            //Gère les filtres spécifiques à SUPPLYKINDS
            BusinessResult<string> resultNextSelect = new BusinessResult<string>();
            string nextSelect = string.Empty;

            if (lookupSupplyFilter.SupplyKinds != SupplyKinds.None && EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKinds) > 0)
                nextSelect += (" AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)");

            resultNextSelect.Value = nextSelect;

            return resultNextSelect;
        }

        /// <summary>
        /// Receives the finished query; a non-null Value replaces it entirely in InternalLoad.
        /// Unlike the other hooks, it runs after every loading-level branch.
        /// </summary>
        protected virtual BusinessResult<string> GetVarietyQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager, string query)
        {
            return null;
        }

        /// <summary>
        /// Its text is returned as the second element of InternalLoad's result, separate from the
        /// query rather than joined to it.
        /// </summary>
        protected virtual string GetDeclareQuery(LookupSupplyFilter filter)
        {
            return string.Empty;
        }

        /// <summary>
        /// Checks the filter for null, then returns a two-element array: the built query and the
        /// declare text.
        /// </summary>
        public BusinessResult<string[]> InternalLoad(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            ParameterHelper.CheckNullParameter(lookupSupplyFilter, $"{nameof(LookupSupplyFilter)}");

            BusinessResult<string[]> result = new BusinessResult<string[]>();
            var resultDeclare = string.Empty;

            //Récupère la requête metier au début spécifiques à chaque metier
            string query = GetBeforeSelectQuery(lookupSupplyFilter);


            //filtre les appro selon le domaine de l'utilisateur (tous, uniquement de son groupe ou uniquement référentiel)
            if (lookupSupplyFilter.DataKinds == DataKinds.Referential)
            {
                // Referential loading accepts rows from the user's domain and from the shared
                // @LanlavikDomainId domain. The parenthesis opened after WHERE stays open so that
                // later filters land inside it.
                query += " \r\nWHERE ((PV.Supply.DomainId IN (@DomainId, @LanlavikDomainId))\r\n";
            }
            else
            {
                // Only the user's domain is accepted, with one parenthesis left open for the
                // filters. The genericQuery snapshot taken just after closes it and holds only
                // this domain test, for reuse by the selected-keys union.
                query += "\r\nWHERE (PV.Supply.DomainId = @DomainId\r\n";
            }
            //requete originale de la méthode
            var genericQuery = query + ")";

            //Si c'est une requete du niveau maximum on ne doit récupérer que les appros ayant pour id ceux présents dans la liste
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.AllKeys || lookupSupplyFilter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                // At AllKeys and SelectedKeys only @Ids narrows the rows; an empty IdsToLoad loads
                // every supply of the domain. The paren closed next ends the group, and no other
                // filter applies at these levels.
                if (lookupSupplyFilter.IdsToLoad.Count > 0)
                {
                    query += (" AND PV.Supply.Id IN (SELECT Id FROM @Ids)");
                }
                query += ")";
            }
            //Si ce n'est pas une requete du niveau max on doit chercher les appro selon les filtres entrés
            else
            {
                //récupère la requete ne prenant en compte que les appro homologuées et tracées
                query = GetApprovedSupplyQuery(lookupSupplyFilter, query);
                //Récupère la requete prennant en compte tous les filtres spécifiques aux supplykinds
                query = GetSupplyKindsQuery(lookupSupplyFilter, query);
                //Récupère la requete prennant en compte tous les filtres spécifiques aux unités
                query = GetUnitKindCodeQuery(lookupSupplyFilter, query);
                //Ajoute les filtres pour rechercher seulement les appro utilisées
                query = GetFarmGroupQuery(lookupSupplyFilter, functionManager, query);

                // Every filter up to here is ANDed inside the open parenthesis. The two following
                // steps close it: the selected-keys step does so for
                // AllKeysWithSelectedValueSupport, and the name step does so for ActionFilter.
                query = GetUsedActionOnlyQuery(lookupSupplyFilter, query);

                //Ajoute les filtres de données référentielles
                query = GetReferentialDataQuery(lookupSupplyFilter, functionManager, query);

                // Runs after all filters so the first UNION branch carries them, while
                // genericQuery does not.
                query = GetSelectedKeysOnLoadingLevelAllQuery(lookupSupplyFilter, query, genericQuery);

                query = GetNameFilterQuery(lookupSupplyFilter, query);
            }

            //Récupère la requete prennant en compte tous les filtres spécifiques aux variétés
            BusinessResult<string> varietyQuery = GetVarietyQuery(lookupSupplyFilter, functionManager, query);
            // A null result or a null Value keeps the query built above.
            if (varietyQuery != null && varietyQuery.Value != null)
            {
                query = varietyQuery.Value;
            }

            resultDeclare = GetDeclareQuery(lookupSupplyFilter);

            // Callers read element 0 as the query and element 1 as the declare text.
            string[] value = new string[] { query, resultDeclare };
            result.Value = value;

            return result;
        }

        private static string GetNameFilterQuery(LookupSupplyFilter lookupSupplyFilter, string query)
        {
            //Ajoute le filtre sur le nom si filtre sur le nom
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.ActionFilter)
            {
                query += " ) AND PV.Supply.Name LIKE @FilterValue ";
                query += SqlQueryService.GetCollate();
            }

            return query;
        }

        /// <summary>
        /// Delegates to GetSelectedKeysQuery only at AllKeysWithSelectedValueSupport; at any other
        /// level the query is returned untouched.
        /// </summary>
        private static string GetSelectedKeysOnLoadingLevelAllQuery(LookupSupplyFilter lookupSupplyFilter, string query, string genericQuery)
        {

            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.AllKeysWithSelectedValueSupport)
            {
                query = GetSelectedKeysQuery(lookupSupplyFilter, query, genericQuery);
            }

            return query;
        }

        private string GetReferentialDataQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager, string query)
        {
            // Both conditions are required; referential loading without
            // CanCreateUserDataFromReferential adds nothing here.
            if (lookupSupplyFilter.DataKinds == DataKinds.Referential && lookupSupplyFilter.CanCreateUserDataFromReferential)
            {
                BusinessResult<string> queryResult = GetReferentialDataQuery(lookupSupplyFilter, functionManager);
                query += queryResult.Value;
            }

            return query;
        }

        private static string GetUsedActionOnlyQuery(LookupSupplyFilter lookupSupplyFilter, string query)
        {
            // Restricts to ids supplied in @UsedInActionSupplyIds.
            if (lookupSupplyFilter.UsedActionOnly)
            {
                query += " AND PV.Supply.Id IN (SELECT Id FROM @UsedInActionSupplyIds) ";
            }

            return query;
        }

        private string GetFarmGroupQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager, string query)
        {
            // Calls the virtual hook; the default null leaves the query unchanged.
            BusinessResult<string> queryFarmGroupResult = GetFarmGroupQuery(lookupSupplyFilter, functionManager);
            if (queryFarmGroupResult != null && queryFarmGroupResult.Value != null)
            {
                query += queryFarmGroupResult.Value;
            }

            return query;
        }

        private string GetSupplyKindsQuery(LookupSupplyFilter lookupSupplyFilter, string query)
        {
            // Calls the virtual kind hook and appends its Value unless the result or its Value is
            // null.
            BusinessResult<string> queryResult = GetSupplyKindsQuery(lookupSupplyFilter);
            if (queryResult != null && queryResult.Value != null)
            {
                query += queryResult.Value;
            }
            return query;
        }

        private static string GetUnitKindCodeQuery(LookupSupplyFilter lookupSupplyFilter, string query)
        {
            // A UnitKindId of 0 means no unit filter. Otherwise the id is cast to UnitKinds, and
            // EnumHelperPV's string for it is inlined as a quoted literal. The unqualified
            // UnitKindCode column must resolve in the SELECT from GetBeforeSelectQuery.
            if (lookupSupplyFilter.UnitKindId != 0)
            {
                query += " AND UnitKindCode =  '" + EnumHelperPV.StringValueOf((UnitKinds)lookupSupplyFilter.UnitKindId) + "'";
            }

            return query;
        }

        private string GetApprovedSupplyQuery(LookupSupplyFilter lookupSupplyFilter, string query)
        {
            // Calls the virtual approved-supply hook; the default null leaves the query unchanged.
            BusinessResult<string> queryResult = GetApprovedSupplyQuery(lookupSupplyFilter);
            if (queryResult != null && queryResult.Value != null)
            {
                query += queryResult.Value;
            }

            return query;
        }

        public static string GetOnlyUsedSupplies(bool doGetUsedColumns, SupplyCategories supplyCategories)
        {
            if (!doGetUsedColumns)
            {
                return string.Empty;
            }

            // The EXISTS tests are ORed, so one match in actions, supply entries, source-side
            // transfer invoices or harvest invoice destinations is enough to keep a supply.
            StringBuilder query = new StringBuilder();
            //get only used Supplies
            query.Append(@"
    AND ( 
        EXISTS (
            -- Est-ce que l'appro est utilisé dans une intervention ?
            SELECT TOP 1 1
            FROM PV.ActionSupply
                INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupply.ActionId AND PV.Action.DomainId = PV.ActionSupply.DomainId
            WHERE PV.ActionSupply.SupplyId = PV.Supply.Id
                AND PV.Action.FarmGroupId = @FarmGroupId
                AND PV.ActionSupply.DomainId = @DomainId
        ) 
        OR EXISTS (
            -- Est-ce que l'appro est utilisé dans une facture ?
            SELECT TOP 1 1
            FROM PV.ItemSupplyEntry
                INNER JOIN PV.SupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
                    INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.SupplyEntry.FarmId AND PV.Farm.DomainId = PV.ItemSupplyEntry.DomainId
            WHERE PV.ItemSupplyEntry.SupplyId = PV.Supply.Id
                AND PV.Farm.FarmGroupId = @FarmGroupId
                AND PV.ItemSupplyEntry.DomainId = @DomainId
        )
        OR EXISTS (
            -- Est-ce que l'appro est utilisé dans une facture de cession côté source ?
            -- NB : pour trouver les appros utilisés dans un groupe on n'a pas besoin de regarder aussi sur l'exploit destination car elles sont dans le même groupe
            SELECT TOP 1 1
            FROM PV.TransferInvoiceItem TII
                INNER JOIN PV.TransferInvoice TI ON TII.TransferInvoiceId = TI.Id AND TII.DomainId = TI.DomainId
                    INNER JOIN PV.Farm SF ON TI.SourceFarmId = SF.FarmId AND TI.DomainId = SF.DomainId
            WHERE TII.SupplyId = PV.Supply.Id
                AND SF.FarmGroupId = @FarmGroupId
                AND TII.DomainId = @DomainId
        )        
        OR EXISTS (
            -- Est-ce que l'appro est utilisé dans un prélèvement ?
            SELECT TOP 1 1
            FROM PV.HarvestInvoiceLineDestination HILD
                INNER JOIN PV.Farm F ON HILD.FarmId = F.FarmId AND HILD.DomainId = F.DomainId
            WHERE HILD.DomainId = @DomainId
                AND HILD.SupplyId = PV.Supply.Id
                AND F.FarmGroupId = @FarmGroupId
        )");

            // Only the Fertilizer flag adds the effluent stock and delivery note checks; other
            // categories use just the four base tests.
            if (supplyCategories.HasFlag(SupplyCategories.Fertilizer))
            {
                query.Append(@" 
        OR EXISTS( 
            -- Est-ce que l'appro est utilisé dans un stock d'effluent ?
            SELECT TOP 1 1
            FROM PV.EffluentStock
            INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.EffluentStock.FarmId AND PV.Farm.DomainId = PV.EffluentStock.DomainId
            WHERE PV.EffluentStock.FertilizerId = PV.Supply.Id
                AND PV.Farm.FarmGroupId = @FarmGroupId
                AND PV.EffluentStock.DomainId = @DomainId 
        )");


                query.Append(@" 
        OR EXISTS( 
            -- Est-ce que l'appro est utilisé dans un bordereau de livraison ?
            SELECT TOP 1 PV.FertilizerDeliveryNote.FertilizerId
            FROM PV.FertilizerDeliveryNote
            WHERE PV.FertilizerDeliveryNote.FertilizerId = PV.Supply.Id
            AND PV.FertilizerDeliveryNote.FarmGroupId = @FarmGroupId
            AND PV.FertilizerDeliveryNote.DomainId = @DomainId
        )");
            }

            // Closes the parenthesis opened after AND, keeping the OR chain grouped so it cannot
            // loosen the outer conditions.
            query.Append(@"
    ) ");

            return query.ToString();
        }
    }
}
