/*
 * Reads import and export variable definitions from the PV tables, queues the concepts whose key
 * must be rebuilt, flags concepts whose objects already exist for the current farms and harvest
 * year, and matches each queued concept's stored keys against the variables of an import.
 * AddNewRecoKey and AddNewAssoRecoKey fill a dictionary from concept to key variables and a list
 * of concepts to process, and both return the dictionary so callers must keep the returned
 * reference. CreateLinkedConcept walks such a list of concepts. It reads
 * tempImportConcept.ConceptAndKeyVariables and needs an entry there for every concept whose key it
 * finds. Every query runs through the Connect passed in, with domain parameters built by
 * SqlQueryService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Lanlavik;
using Lanlavik.Rights;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Globalization;
using WaitCursor = Lanlavik.Rights.WaitCursor;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Accéder aux données
    /// </summary>
    public partial class IEDalService
    {
        /// <summary>
        /// Initialiser les propriétés de ImportVariable
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="tempImportConcept"></param>
        /// <returns></returns>
        private static ImportVariable InitImportVariable(SqlDataReader dataReader, ImportConcept tempImportConcept)
        {
            // The concept's list is created when null so that it can be appended to later; the
            // variable built below is not added to it by this method.
            if (tempImportConcept.ImportVariables == null)
            {
                tempImportConcept.ImportVariables = new List<ImportVariable>();
            }

            // Identity, code and flag fields are read straight from the row; the MainVariableId
            // column feeds MainVariablePVId, and the integer VariableConcept column is turned into
            // a Concept through its invariant-culture string.
            var tempImportVariable = new ImportVariable
            {
                VariablePVId = SqlQueryService.GetGuidFromDataReader(dataReader, "VariablePVId"),
                MainVariablePVId = SqlQueryService.GetGuidFromDataReader(dataReader, "MainVariableId"),
                VariablePVCode = SqlQueryService.GetStringFromDataReader(dataReader, "VariablePVCode"),
                Concept = EnumHelperPV.EnumValueOf<Concept>(SqlQueryService.GetIntFromDataReader(dataReader, "VariableConcept").ToString(CultureInfo.InvariantCulture)),
                CanChooseColumn = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "CanChooseColumn"),
                IsAssociationLabel = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "IsAssociationLabel"),
                AssociationLabelOrder = SqlQueryService.GetNullableIntFromDataReader(dataReader, "AssociationLabelOrder")
            };

            // Column name rule: the translated name ColumnNameTrad wins and is trimmed; otherwise
            // ColumnName is trimmed when it has text. Example: ColumnNameTrad empty and ColumnName
            // " Code " gives "Code".
            var tempColumnName = SqlQueryService.GetStringFromDataReader(dataReader, "ColumnNameTrad");
            if (string.IsNullOrEmpty(tempColumnName))
            {
                if (!string.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(dataReader, "ColumnName")))
                {
                    tempImportVariable.ColumnName = SqlQueryService.GetStringFromDataReader(dataReader, "ColumnName").Trim();
                }
                else
                {
                    // Here ColumnName is null or empty, so it is stored as read, which avoids
                    // calling Trim on null.
                    tempImportVariable.ColumnName = SqlQueryService.GetStringFromDataReader(dataReader, "ColumnName");
                }
            }
            else
            {
                tempImportVariable.ColumnName = tempColumnName.Trim();
            }
            tempImportVariable.ColumnResourceId = SqlQueryService.GetStringFromDataReader(dataReader, "ColumnResourceId");
            tempImportVariable.ColumnNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ColumnNumber");
            // These flags are stored as small integers and only the value 1 counts as true, so 0
            // or any other value gives false.
            tempImportVariable.IsAssociated = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsAssociated") == 1;
            tempImportVariable.IsNaming = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsNaming") == 1;
            tempImportVariable.IsRequired = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsRequired") == 1;
            tempImportVariable.IsKeptInTraceMode = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsKeptInTraceMode") == 1;
            // The integer type-kind column goes through its invariant-culture string to
            // EnumHelperPV to get the VariableTypeKind value.
            tempImportVariable.TypeKind = EnumHelperPV.EnumValueOf<VariableTypeKind>(SqlQueryService.GetIntFromDataReader(dataReader, "VariableTypeKindId").ToString(CultureInfo.InvariantCulture));
            tempImportVariable.MaxLength = SqlQueryService.GetNullableIntFromDataReader(dataReader, "MaxLength");

            tempImportVariable.IsReferential = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsReferential") == 1;

            // When the row has no usable UnitId but names a UnitVariableId, the unit is referenced
            // through a new ImportVariable carrying only that Id, with its other properties left
            // at their defaults.
            tempImportVariable.UnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UnitId");
            //Gestion d'unitID vide
            if(GuidHelper.IsNullOrEmpty(tempImportVariable.UnitId) && !GuidHelper.IsNullOrEmpty(SqlQueryService.GetGuidFromDataReader(dataReader, "UnitVariableId")))
            {
                tempImportVariable.UnitVariable = new ImportVariable();
                tempImportVariable.UnitVariable.VariablePVId = SqlQueryService.GetGuidFromDataReader(dataReader, "UnitVariableId");
            }

            tempImportVariable.TypeKind = EnumHelperPV.EnumValueOf<VariableTypeKind>(SqlQueryService.GetIntFromDataReader(dataReader, "VariableTypeKindId").ToString(CultureInfo.InvariantCulture));
            tempImportVariable.MaxLength = SqlQueryService.GetNullableIntFromDataReader(dataReader, "MaxLength");
            // The lookup key combines the variable Id, the concept's numeric string value parsed
            // back to an int, and the nullable VariableConceptId column of the row.
            tempImportVariable.VariableConceptId = EntityKey.Create(new LookupIEVariable
            {
                Id = tempImportVariable.VariablePVId,
                ConceptId = int.Parse(EnumHelperPV.StringValueOf(tempImportVariable.Concept), CultureInfo.CurrentCulture),
                VariableConceptId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetNullableIntFromDataReader(dataReader, "VariableConceptId")
            });

            // The variable is returned to the caller, which decides where to store it.
            return tempImportVariable;
        }

        #region Gestion des routes
        #region Détection des clés
        /// <summary>
        /// Ajouter dans la liste de pré-recontitution du concept passés en paramètre en fonction du travail déjà fait sur les variables
        /// </summary>
        /// <param name="tempImportVariable">Variable courante</param>
        /// <param name="tempImportVariables">Liste des variables du concept</param>
        /// <param name="conceptAndKeyVariable">Liste des concepts à pré-reconstituer (cf conceptsForFindingKeys)</param>
        /// <param name="conceptsForFindingKey">Liste des concepts pour lesquels une pré-reconstitution de leur clé doit être faite</param>
        /// <returns></returns>
        private static Dictionary<Concept, List<ImportVariable>> AddNewRecoKey(ImportVariable tempImportVariable, ref List<ImportVariable> tempImportVariables, Dictionary<Concept, List<ImportVariable>> conceptAndKeyVariable, ref List<Concept> conceptsForFindingKey)
        {
            // The ref argument is overwritten with the concept's existing key list, or with null,
            // so the caller sees which list the variable went into.
            if (conceptAndKeyVariable != null && conceptAndKeyVariable.ContainsKey(tempImportVariable.Concept))
            {
                tempImportVariables = conceptAndKeyVariable[tempImportVariable.Concept];
            }
            else
            {
                tempImportVariables = null;
            }
            // A new entry is only opened when the concept has no list yet or its list is empty; a
            // non-empty list means the concept is already queued.
            var addListed = true;
            if (tempImportVariables != null && tempImportVariables.Count > 0)
            {
                addListed = false;
            }

            // un concept peut avoir plusieurs clés mais on en reconstituera qu'une seule.

            if (addListed)
            {
                // A null dictionary is replaced by a new one that only the return value carries,
                // so callers must use what this method returns.
                if (conceptAndKeyVariable == null)
                {
                    conceptAndKeyVariable = new Dictionary<Concept, List<ImportVariable>>();
                }
                // The first variable of a concept starts its list and queues the concept once.
                // Example: variables A then B of concept Plot, starting from null, give {Plot:
                // [A]} and [Plot], then {Plot: [A, B]} with the queue unchanged.
                conceptAndKeyVariable.Add(tempImportVariable.Concept, new List<ImportVariable> { tempImportVariable });
                if (conceptsForFindingKey == null)
                {
                    conceptsForFindingKey = new List<Concept>();
                }
                conceptsForFindingKey.Add(tempImportVariable.Concept);
            }
            else
            {
                // Later variables of the same concept are appended; the ref list points to this
                // same list, so it shows the new item too.
                conceptAndKeyVariable[tempImportVariable.Concept].Add(tempImportVariable);
            }

            return conceptAndKeyVariable;
        }

        /// <summary>
        /// Ajoute les concepts associé dans la liste de pré-reconstitution  
        /// </summary>
        /// <param name="assoConcept">Concept associé</param>
        /// <param name="conceptAndKeyVariable"></param>
        /// <param name="conceptsForFindingKey"></param>
        /// <returns></returns>
        private static Dictionary<Concept, List<ImportVariable>> AddNewAssoRecoKey(Concept assoConcept, Dictionary<Concept, List<ImportVariable>> conceptAndKeyVariable, ref List<Concept> conceptsForFindingKey)
        {
            // The dictionary is created on demand and returned, as in AddNewRecoKey.
            if (conceptAndKeyVariable == null)
            {
                conceptAndKeyVariable = new Dictionary<Concept, List<ImportVariable>>();
            }
            // An associated concept is registered with an empty variable list; an existing entry
            // and its variables are left untouched, so repeated calls change nothing.
            if (!conceptAndKeyVariable.ContainsKey(assoConcept))
            {
                conceptAndKeyVariable.Add(assoConcept, new List<ImportVariable>());
            }
            if (conceptsForFindingKey == null)
            {
                conceptsForFindingKey = new List<Concept>();
            }
            // The Contains check keeps each associated concept in the queue once, however many
            // times it is passed in.
            if (!conceptsForFindingKey.Contains(assoConcept))
            {
                conceptsForFindingKey.Add(assoConcept);
            }
            return conceptAndKeyVariable;
        }
        #endregion
        #endregion



        /// <summary>
        /// Récupère les variables associées à un concept
        /// </summary>
        private static ExportConcept CreateExportVariables(Connect connect, Guid exportId, ExportConcept exportConcept, FunctionManagerBase functionManager)
        {
            // Rows come from both the common Lanlavik domain and the current domain, and both
            // tables are filtered that way. ORDER BY ColumnNumber makes ExportVariables follow
            // column order.
            string exportVariablesSql = @"SELECT PV.Variable.Id as VariablePVId,
                                            PV.Variable.AliasCode as VariablePVCode,
                                            PV.Variable.Code as VariableCode,
                                            PV.Variable.MaxLength as MaxLength,
                                            PV.Variable.VariableTypeKindId as VariableTypeKindId,                                        
                                            PV.IE_Variable.ConceptId as ExportConcept,
                                            PV.IE_Variable.ColumnName as ColumnName,
                                            " + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV.IE_Variable.ColumnResourceId", "ColumnNameTrad") + @",
                                            PV.IE_Variable.ColumnNumber as ColumnNumber
                                        FROM PV.Variable
                                            INNER JOIN PV.IE_Variable ON PV.IE_Variable.VariableId = PV.Variable.Id
                                        WHERE (PV.Variable.DomainId = @LanlavikDomainId OR PV.Variable.DomainId = @DomainId)
                                            AND (PV.IE_Variable.DomainId = @LanlavikDomainId OR PV.IE_Variable.DomainId = @DomainId)
                                            AND PV.IE_Variable.ConceptId = @ExportConcept
                                            AND PV.IE_Variable.IEId = @ExportId
                                        ORDER BY PV.IE_Variable.ColumnNumber;";
            // Stays null until a row passes the rights check, so null is returned when the query
            // gives no rows or no authorized variable; otherwise the exportConcept passed in is
            // returned, modified in place.
            ExportConcept tempExportConcept = null;

            using (var cmdGetExportVariables = connect.CreateSqlCommand(exportVariablesSql))
            {
                // The command carries the current domain, the common Lanlavik domain, the export
                // Id and the concept's integer value that the query filters on.
                cmdGetExportVariables.Parameters.Clear();
                cmdGetExportVariables.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdGetExportVariables.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmdGetExportVariables.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportId", exportId));
                cmdGetExportVariables.Parameters.Add(SqlQueryService.CreateIntParameter("@ExportConcept", (int)exportConcept.Concept));
                using (var drGetExportVariables = cmdGetExportVariables.ExecuteReader())
                {
                    // Each row is checked on its raw Code, not its alias, and a refused variable
                    // is skipped without affecting the others.
                    while (drGetExportVariables.Read())
                    {
                        // Permet de faire le cas par cas sur le droit de chacune des variables de l'export.
                        if (AuthorizeExportVariable(SqlQueryService.GetStringFromDataReader(drGetExportVariables, "VariableCode"), functionManager))
                        {
                            // The same instance is assigned on each authorized row; its existing
                            // ExportVariables entries are kept and new ones appended.
                            tempExportConcept = exportConcept;
                            if (tempExportConcept.ExportVariables == null)
                            {
                                tempExportConcept.ExportVariables = new List<ExportVariable>();
                            }
                            var tempExportVariable = new ExportVariable
                            {
                                AliasCode = SqlQueryService.GetStringFromDataReader(drGetExportVariables, "VariablePVCode")
                            };
                            // The alias is trimmed only when it has text, so null or empty stays
                            // as read.
                            if (!string.IsNullOrEmpty(tempExportVariable.AliasCode))
                            {
                                tempExportVariable.AliasCode = tempExportVariable.AliasCode.Trim();
                            }

                            // Same column-name rule as for import variables: trimmed translation
                            // first, then trimmed raw name, else the raw value.
                            var tempColumnName = SqlQueryService.GetStringFromDataReader(drGetExportVariables, "ColumnNameTrad");
                            if (string.IsNullOrEmpty(tempColumnName))
                            {
                                if (!string.IsNullOrEmpty(SqlQueryService.GetStringFromDataReader(drGetExportVariables, "ColumnName")))
                                {
                                    tempExportVariable.ColumnName = SqlQueryService.GetStringFromDataReader(drGetExportVariables, "ColumnName").Trim();
                                }
                                else
                                {
                                    tempExportVariable.ColumnName = SqlQueryService.GetStringFromDataReader(drGetExportVariables, "ColumnName");
                                }
                            }
                            else
                            {
                                tempExportVariable.ColumnName = tempColumnName.Trim();
                            }
                            // Unlike the import path, ColumnNumber is read here as a non-nullable
                            // int.
                            tempExportVariable.ColumnNumber = SqlQueryService.GetIntFromDataReader(drGetExportVariables, "ColumnNumber");
                            tempExportVariable.TypeKind = EnumHelperPV.EnumValueOf<VariableTypeKind>(SqlQueryService.GetIntFromDataReader(drGetExportVariables, "VariableTypeKindId").ToString(CultureInfo.InvariantCulture));
                            tempExportVariable.MaxLength = SqlQueryService.GetNullableIntFromDataReader(drGetExportVariables, "MaxLength");

                            // Variables are added in the query's row order, that is by column
                            // number.
                            tempExportConcept.ExportVariables.Add(tempExportVariable);
                        }
                    }
                }
            }

            // Null here means no exportable variable for this concept and export.
            return tempExportConcept;
        }

        /// <summary>
        /// Teste la possibilité de sauver uniquement les deno quand il n'y a pas de plots correspondants.
        /// </summary>
        /// <param name="importParameters"></param>
        /// <param name="defaultFilterSettings"></param>
        /// <param name="connect"></param>
        private void SetIsSaveOnlyTrace(ImportParameters importParameters, DefaultFilterSettings defaultFilterSettings, Connect connect)
        {
            // Each check query returns 1 as a scalar when at least one matching row exists for the
            // farm table, harvest year and domain, else 0.
            const string checkExistingIslets = @"IF EXISTS(
                                                SELECT id
                                                FROM PV.Islet
                                                WHERE PV.Islet.FarmId IN (SELECT id FROM @farmIds)
                                                    AND PV.Islet.HarvestYearId = @HarvestYearId
                                                    AND PV.Islet.DomainId = @DomainId                                                    
                                                )
                                        SELECT 1
                                        ELSE SELECT 0";

            // Plots whose PVPlotKindId equals the value passed in @PVPlotKindId are left out, so
            // only plots of other kinds count.
            const string checkExistingPlotForIslet = @"IF EXISTS(
                                                SELECT id
                                                FROM PV.Plot
                                                WHERE PV.Plot.FarmId IN (SELECT id FROM @farmIds)
                                                    AND PV.Plot.HarvestYearId = @HarvestYearId
                                                    AND PV.Plot.DomainId = @DomainId
                                                    AND PV.Plot.PVPlotKindId <> @PVPlotKindId
                                                )
                                        SELECT 1
                                        ELSE SELECT 0";

            // A cadastral plot counts when the harvest year's YearId falls between its start and
            // end years, or after a start with no end, or before an end with no start, or when
            // both bounds are null. Example: start 2018, no end, year 2020 matches through the
            // second case.
            const string checkExistingCadastralPlots = @"IF EXISTS(
                                                        SELECT PV.CadastralPlot.Id
                                                        FROM PV.CadastralPlot
                                                            LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
                                                            LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
                                                        WHERE PV.CadastralPlot.FarmId IN (SELECT id FROM @farmIds)
                                                            AND PV.CadastralPlot.DomainId = @DomainId
                                                            AND (
                                                                    ((SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) 
                                                                        BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId)
                                                                    OR 
                                                                    ((SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId 
                                                                        AND EndingHarvestYear.YearId IS NULL)
                                                                    OR 
                                                                    ((SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId 
                                                                        AND StartingHarvestYear.YearId IS NULL)
                                                                    OR
                                                                    (PV.CadastralPlot.StartingHarvestYearId IS NULL 
                                                                        AND PV.CadastralPlot.EndingHarvestYearId IS NULL)
                                                                )                                                            
                                                        )
                                                SELECT 1
                                                ELSE SELECT 0";

            // With no concepts to import nothing is queried and every flag keeps its value.
            if (!EnumerableHelper.IsNullOrEmpty(importParameters.ImportConcepts))
            {
                foreach (var tempImportConcept in importParameters.ImportConcepts)
                {
                    // Without a farm filter no check runs, so IsSaveOnlyTrace keeps whatever value
                    // it had.
                    if (!EnumerableHelper.IsNullOrEmpty(defaultFilterSettings.FarmIds))
                    {
                        // Islet concept: the flag is true when the filtered farms already have
                        // islets for the harvest year.
                        if (tempImportConcept.Concept == Concept.Islet)
                        {
                            using (var cmdCheckExistingObjects = connect.CreateSqlCommand(checkExistingIslets))
                            {
                                cmdCheckExistingObjects.Parameters.Clear();
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); //@DomainId
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", defaultFilterSettings.FarmIds));
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                                // The scalar from IF EXISTS is cast to int; 1 sets the flag and 0
                                // clears it.
                                tempImportConcept.IsSaveOnlyTrace = (int)cmdCheckExistingObjects.ExecuteScalar() != 0;
                            }
                        }
                        // Plot concept: the check uses the same filters and adds the plot-kind
                        // exclusion.
                        if (tempImportConcept.Concept == Concept.Plot && defaultFilterSettings!=null && !EnumerableHelper.IsNullOrEmpty(defaultFilterSettings.FarmIds))
                        {
                            using (var cmdCheckExistingObjects = connect.CreateSqlCommand(checkExistingPlotForIslet))
                            {
                                cmdCheckExistingObjects.Parameters.Clear();
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); //@DomainId
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", defaultFilterSettings.FarmIds));
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                                // The islet plot kind is passed so that islet-kind plots are not
                                // counted.
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Islet));
                                tempImportConcept.IsSaveOnlyTrace = (int)cmdCheckExistingObjects.ExecuteScalar() != 0;
                            }
                        }
                        // Cadastral-plot concept: the check uses the year-range rule of its query
                        // instead of a HarvestYearId column.
                        if (tempImportConcept.Concept == Concept.CadastralPlot)
                        {
                            using (var cmdCheckExistingObjects = connect.CreateSqlCommand(checkExistingCadastralPlots))
                            {
                                cmdCheckExistingObjects.Parameters.Clear();
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); //@DomainId
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", defaultFilterSettings.FarmIds));
                                cmdCheckExistingObjects.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", defaultFilterSettings.HarvestYearId));
                                // Concepts other than these three get no query and keep their
                                // flag.
                                tempImportConcept.IsSaveOnlyTrace = (int)cmdCheckExistingObjects.ExecuteScalar() != 0;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Cherche et créée les concept lié a la clé du concept passé en paramètre
        /// </summary>
        private void CreateLinkedConcept(List<Concept> conceptsForFindingKeys, ImportConcept tempImportConcept, Connect connect)
        {
            // Returns one row per key variable of the concept's non-referential keys, with the
            // key's variable count; rows are ordered by that count descending, then default keys
            // first, so larger keys are tried before smaller ones.
            const string sqlKeyParts = @"   SELECT IEConceptKeyId AS IEConceptKeyId, VariableId AS VariableId, K.IsDefaultKey, T_NB AS NbVariableInKey
                                                FROM PV.IEConceptKey AS K
                                                INNER JOIN PV.IEConceptKey_Variable AS KV ON K.Id = KV.IEConceptKeyId
                                                INNER JOIN
                                                    (   SELECT ConceptId, IsDefaultKey, K1.ID, COUNT(1) AS T_NB 
                                                        FROM PV.IEConceptKey AS K1
                                                        INNER JOIN PV.IEConceptKey_Variable AS KV1 ON K1.Id = KV1.IEConceptKeyId
                                                        WHERE K1.ConceptId = @ConceptId
                                                        AND K1.DomainId = @DomainId
                                                        AND KV1.DomainId = @DomainId
                                                        GROUP BY ConceptId, K1.ID, IsDefaultKey
                                                    ) AS T_Temp ON K.ConceptId=T_TEMP.ConceptId AND K.ID=T_TEMP.ID
                                                WHERE K.IsReferential = 0
                                                AND K.DomainId = @DomainId
                                                ORDER BY T_TEMP.T_NB DESC, K.IsDefaultKey DESC;";

            // Nothing to match when no concept is queued.
            if (EnumerableHelper.IsNullOrEmpty(conceptsForFindingKeys))
            {
                return;
            }

            // Dictionnaire des clés détecté dans chaque concepts.
            Dictionary<Guid, List<Guid>> keyVariable = null;
            // Holds the variable Ids of the key group being read, then of the key finally chosen.
            List<Guid> ListIdVariables = null;
            // KeyId recherché. Si l'on a déjà reconstitué un clé pour ce concept, on passe.
            var findIt = true;
            // Id of the key being tested; after the search it names the key whose variables were
            // all found.
            var tempKeyId = Guid.Empty;

            foreach (var tempConcept in conceptsForFindingKeys)
            {

                // Per-concept state is reset so groups from the previous concept cannot leak in.
                keyVariable = null;
                Guid oldIEConceptKeyId = Guid.Empty;
                Guid newIEConceptKeyId;
                ListIdVariables = null;
                using (var cmdGetKeyParts = connect.CreateSqlCommand(sqlKeyParts))
                {
                    cmdGetKeyParts.Parameters.Clear();
                    cmdGetKeyParts.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    cmdGetKeyParts.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(tempConcept), CultureInfo.InvariantCulture)));
                    using (var drGetKeyParts = cmdGetKeyParts.ExecuteReader())
                    {
                        
                        while (drGetKeyParts.Read())
                        {
                            // Consecutive rows with the same key Id form one group; on a change
                            // the previous group is stored and a new list started. Example: rows
                            // K1/v1, K1/v2, K2/v3 give {K1: [v1, v2]} with [v3] still pending.
                            newIEConceptKeyId = SqlQueryService.GetGuidFromDataReader(drGetKeyParts, "IEConceptKeyId");
                            if (newIEConceptKeyId != oldIEConceptKeyId)
                            {
                                if (keyVariable == null)
                                {
                                    keyVariable = new Dictionary<Guid, List<Guid>>();
                                }

                                // oldIEConceptKeyId is Guid.Empty only before the first row, so no
                                // empty group is stored.
                                if(oldIEConceptKeyId != Guid.Empty)
                                {
                                    keyVariable.Add(oldIEConceptKeyId, ListIdVariables);
                                }
                                ListIdVariables = new List<Guid>();
                                oldIEConceptKeyId = newIEConceptKeyId;
                            }
                            ListIdVariables.Add(SqlQueryService.GetGuidFromDataReader(drGetKeyParts, "VariableId"));
                        }
                    }

                    var partVariables = new List<ImportVariable>();
                    if (keyVariable != null)
                    {
                        // The last group is stored after the reader ends, because the loop only
                        // stores a group when the key Id changes.
                        keyVariable.Add(oldIEConceptKeyId, ListIdVariables);

                        // Keys are tried in the dictionary's enumeration order, and the first key
                        // whose variables are all found is kept.
                        foreach (var key in keyVariable)
                        {
                            // On prend la première clé, si une des variables de la clé n'est pas trouvée, on prend la suivante
                            findIt = true;
                            tempKeyId = key.Key;


                            foreach (var partOfKeyVariableId in key.Value)
                            {
                                // A key part matches an import variable by its own Id or by its
                                // main variable Id; ImportVariables must not be null here.
                                var variable = tempImportConcept.ImportVariables.FirstOrDefault(variable => variable.VariablePVId == partOfKeyVariableId || variable.MainVariablePVId == partOfKeyVariableId);

                                // When the part is not a plain import variable, the
                                // association-label variables registered for this same concept are
                                // searched.
                                if(variable == null && tempImportConcept.AssociationLabelVariables != null)
                                {
                                    if (tempImportConcept.AssociationLabelVariables.ContainsKey(tempConcept))
                                    {
                                        variable = tempImportConcept.AssociationLabelVariables[tempConcept].FirstOrDefault(variable => variable.VariablePVId == partOfKeyVariableId || variable.MainVariablePVId == partOfKeyVariableId);
                                    }
                                }
                                // One missing part rejects the whole key: the parts already
                                // matched are dropped and the next key is tried.
                                if (variable == null)
                                {
                                    findIt = false;
                                    partVariables = new List<ImportVariable>();
                                    break;
                                }
                                else
                                {
                                    partVariables.Add(variable);
                                }
                            }
                            // Stop at the first complete key; tempKeyId and partVariables keep its
                            // values.
                            if (findIt)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A concept without any stored key gets no key variables.
                        findIt = false;
                    }

                    if (findIt)
                    {
                        // On a trouvé une clé pour le concept !
                        ListIdVariables = keyVariable.First(keyId => keyId.Key == tempKeyId).Value;
                        // ConceptAndKeyVariables must contain an entry for this concept, otherwise
                        // the indexer throws KeyNotFoundException.
                        var variableKeys = tempImportConcept.ConceptAndKeyVariables[tempConcept];
                        // When the concept already has key variables, only the chosen key's
                        // missing Ids are added, each looked up in ImportVariables by VariablePVId
                        // alone. Example: key [v1, v2] and existing [A with Id v1] adds the
                        // variable with Id v2.
                        if (!EnumerableHelper.IsNullOrEmpty(variableKeys))
                        {
                            var ok = false;
                            // Si la liste est déjà rempli c'est qu'on a commencé par les variables associés ou qu'il y'a des surcharges dans les clés
                            foreach (var keyId in ListIdVariables)
                            {
                                ok = false;

                                //on ajoute la variable que si elle répond au clé
                                foreach (var variableKey in variableKeys)
                                {
                                    // An existing entry covers a key Id through its own Id, or
                                    // through its main variable Id when that is set.
                                    if (keyId == variableKey.VariablePVId || (!GuidHelper.IsNullOrEmpty(variableKey.MainVariablePVId) && keyId == variableKey.MainVariablePVId))
                                    {
                                        ok = true;
                                        break;
                                    }
                                }
                                if(!ok)
                                {
                                    // First throws InvalidOperationException when no import
                                    // variable has exactly this Id; association-label variables
                                    // are not searched here.
                                    tempImportConcept.ConceptAndKeyVariables[tempConcept].Add(tempImportConcept.ImportVariables.First(variable => variable.VariablePVId == keyId));
                                }
                               
                            }
                        }
                        else
                        {
                            // With an empty list, all matched parts are added in the key's order,
                            // including those found among association-label variables.
                            tempImportConcept.ConceptAndKeyVariables[tempConcept].AddRange(partVariables);
                        }
                    }
                }
            }
        }
        
    }
}
