/*
 * Resolves a phyto product to an existing supply id or supply object. GetRecognizedId extends the
 * base lookup with a chain of SQL queries inside one session. It first counts the phyto supplies
 * that have the supply's code, and that count decides the next step: take the id by code, look it
 * up by name under an accent- and case-insensitive collation, match name and code together, or
 * pick the main product with that code. Each step runs only while no violation is recorded and no
 * earlier step has settled the id. GetRecognizedPhyto matches a phyto against an in-memory
 * collection and falls back to a filtered load.
 */
using System;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Fournit les fonctionnalités que l'on ne retrouve pas dans le dal
    /// </summary>
    public class PhytoHelperService : SupplyHelperService<Common.Supply.Phyto.Phyto>
    {
        /// <summary>
        /// Gives the base helper the phyto-specific rule service.
        /// </summary>
        protected override SupplyRuleService<Common.Supply.Phyto.Phyto> MakeRuleService()
        {
            return new PhytoRuleService();
        }

        /// <summary>
        /// Retourne l'Id d'un produit en fonction de son nom, de son code et de son domaine
        /// </summary>
        public override BusinessResult<System.Guid> GetRecognizedId(Common.Supply.Phyto.Phyto supply, DataKinds dataKind)
        {
            // The base result is the starting point. If it already holds violations, no query runs
            // and it is returned as is; if no query settles the id, br.Value keeps what the base
            // call set.
            var br = base.GetRecognizedId(supply, dataKind);

            if (!br.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerSupply> dac = new DataAccessSession<SqlDataExceptionHandlerSupply>(br))
                {
                    // These flags route control through the steps below. Only-code sends the
                    // lookup to the name query, only-id means the code matched several products or
                    // the count was null, and name-and-code means an id has been found.
                    bool bReturningOnlyCode = false;
                    bool bReturningOnlyId = false;
                    bool bReturningOnlyName = false;
                    bool bReturningNameAndCode = false;
                    string sqlText = string.Empty;

                    //On teste d'abord si on a le code produit
                    if (!StringHelper.IsNullOrEmpty(supply.SupplyDescription.Code))
                    {
                        // Counts phyto supplies with this code in the chosen domain; a supply
                        // without a code skips this and goes straight to the name lookup.
                        sqlText = @"SELECT Count(PV.Supply.Id)
                                    FROM PV.Supply 
                                    INNER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                    WHERE PV.Supply.Code = @SupplyCode
                                    AND PV.Supply.DomainId = @DomainId;";

                        using (var dac2ompte = dac.CreateSqlCommand(sqlText))
                        {
                            try
                            {
                                dac2ompte.Parameters.Clear();
                                dac2ompte.SetParam("@SupplyCode", supply.SupplyDescription.Code);
                                // Reference data is looked up in the Lanlavik domain and every
                                // other data kind in the current domain; each query below repeats
                                // this choice.
                                if (dataKind == DataKinds.Reference)
                                {
                                    dac2ompte.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dac2ompte.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }
                                using (var drCount = dac2ompte.ExecuteScalar())
                                {
                                    // Example: a count of 0 leads to the name lookup and a count
                                    // of 1 to the lookup by code. A count of 2 or more, or a null
                                    // count, leads to the name-and-code lookup.
                                    int? checkCountResult = drCount.CommandResultAsInt;

                                    if (checkCountResult == 0) { bReturningOnlyCode = true; }
                                    else if (checkCountResult == 1)
                                    {
                                        bReturningNameAndCode = true;
                                        bReturningOnlyName = true;
                                    }
                                    else { bReturningOnlyId = true; }
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The SqlException goes to the supply exception handler together
                                // with br, so any violation it records makes the HasViolations
                                // checks skip every later step.
                                new SqlDataExceptionHandlerSupply().Analyze(ex, supply, br);
                            }
                        }
                    }
                    else { bReturningOnlyCode = true; }

                    //Renvoie l'id du produit trouvé
                    if (bReturningNameAndCode && !br.HasViolations())
                    {
                        // Runs only when exactly one product has the code, so the scalar is that
                        // product's id.
                        sqlText = @"SELECT PV.Supply.Id
                                FROM PV.Supply 
                                INNER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                WHERE PV.Supply.Code = @SupplyCode
                                AND PV.Supply.DomainId = @DomainId;";
                        
                        using (var dac2estByName = dac.CreateSqlCommand(sqlText))
                        {
                            try
                            {
                                dac2estByName.Parameters.Clear();
                                dac2estByName.SetParam("@SupplyCode", supply.SupplyDescription.Code);
                                if (dataKind == DataKinds.Reference)
                                {
                                    dac2estByName.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dac2estByName.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }

                                using (var drIds = dac2estByName.ExecuteScalar())
                                {
                                    br.Value = drIds.CommandResultAsGuid.Value;
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandlerSupply().Analyze(ex, supply, br);
                            }
                        }
                    }

                    //Checker les id trouvés avec le nom produit si on est dans le cas où le code a renvoyé 0 dans le
                    //premier select
                    if (!br.HasViolations() && !bReturningNameAndCode && bReturningOnlyCode)
                    {
                        // Reached when the supply has no code or its code matched nothing. The
                        // collation compares names without regard to accents or letter case, so
                        // names differing only in those respects match.
                        sqlText = @"SELECT PV.Supply.Id
                                FROM PV.Supply 
                                INNER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                WHERE PV.Supply.Name COLLATE Latin1_General_CI_AI = @SupplyName COLLATE Latin1_General_CI_AI
                                AND PV.Supply.DomainId = @DomainId;";

                        using (var dac2coundBYTag = dac.CreateSqlCommand(sqlText))
                        {
                            try
                            {
                                dac2coundBYTag.Parameters.Clear();
                                dac2coundBYTag.SetParam("@SupplyName", supply.SupplyDescription.Name);
                                if (dataKind == DataKinds.Reference)
                                {
                                    dac2coundBYTag.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dac2coundBYTag.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }
                                using (var drIds = dac2coundBYTag.ExecuteScalar())
                                {
                                    // A null scalar means no product has that name. br.Value is
                                    // then left unchanged, and no later step runs because those
                                    // steps need bReturningOnlyId.
                                    if (drIds.CommandResult != null)
                                    {
                                        br.Value = drIds.CommandResultAsGuid.Value;
                                        bReturningNameAndCode = true;
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandlerSupply().Analyze(ex, supply, br);
                            }
                        }
                    }

                    //Checker les id trouvés avec le nom produit et le code si on est dans le cas où le code 
                    //n'a pas renvoyé un produit unique
                    if (!br.HasViolations() && !bReturningNameAndCode && bReturningOnlyId)
                    {
                        // Reached when several products share the code or the count was null; it
                        // narrows them by name as well, with the same insensitive collation.
                        sqlText = @"SELECT PV.Supply.Id
                                FROM PV.Supply 
                                INNER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                WHERE PV.Supply.Name COLLATE Latin1_General_CI_AI = @SupplyName COLLATE Latin1_General_CI_AI
                                AND PV.Supply.Code = @SupplyCode
                                AND PV.Supply.DomainId = @DomainId;";

                        using (var dac2checkNameAndCode = dac.CreateSqlCommand(sqlText))
                        {
                            try
                            {
                                dac2checkNameAndCode.Parameters.Clear();
                                dac2checkNameAndCode.SetParam("@SupplyName", supply.SupplyDescription.Name);
                                dac2checkNameAndCode.SetParam("@SupplyCode", supply.SupplyDescription.Code);

                                if (dataKind == DataKinds.Reference)
                                {
                                    dac2checkNameAndCode.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dac2checkNameAndCode.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }
                                using (var drIds = dac2checkNameAndCode.ExecuteScalar())
                                {
                                    // Setting bReturningNameAndCode here makes the main-product
                                    // step below skip.
                                    if (drIds.CommandResult != null)
                                    {
                                        br.Value = drIds.CommandResultAsGuid.Value;
                                        bReturningNameAndCode = true;
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandlerSupply().Analyze(ex, supply, br);
                            }
                        }
                    }

                    // [67015] Trouver l'ident du produit principal correspondant au code
                    if (!br.HasViolations() && !bReturningNameAndCode && bReturningOnlyId)
                    {
                        // Fallback when name and code together found nothing: takes the product
                        // flagged IsMainProduct = 1 among those that share the code.
                        sqlText = @"SELECT PV.Supply.Id
                                FROM PV.Supply 
                                INNER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                                WHERE PV.Supply.IsMainProduct = 1
                                AND PV.Supply.Code = @SupplyCode
                                AND PV.Supply.DomainId = @DomainId;";

                        using (var dac2GetIdProductMere = dac.CreateSqlCommand(sqlText))
                        {
                            try
                            {
                                dac2GetIdProductMere.Parameters.Clear();
                                dac2GetIdProductMere.SetParam("@SupplyCode", supply.SupplyDescription.Code);
                                if (dataKind == DataKinds.Reference)
                                {
                                    dac2GetIdProductMere.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                                }
                                else
                                {
                                    dac2GetIdProductMere.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                }
                                using (var drIds = dac2GetIdProductMere.ExecuteScalar())
                                {
                                    Guid? productReferenceId = drIds.CommandResultAsGuid;

                                    // When no main product exists, br.Value stays as the base call
                                    // set it.
                                    if (productReferenceId != null)
                                    {
                                        br.Value = productReferenceId.Value;
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                new SqlDataExceptionHandlerSupply().Analyze(ex, supply, br);
                            }
                        }
                    }
                    // Every step shares this one session, which is completed only if no step
                    // recorded a violation.
                    if (!br.HasViolations())
                    {
                        dac.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Récupère le produit phytosanitaire selon le meilleur résultat de rprérconnaissance
        /// </summary>
        public static BusinessResult<Common.Supply.Phyto.Phyto> GetRecognizedPhyto(Common.Supply.Phyto.Phyto phytoToRecognized,
            PhytoCollection recognizedPhytos, PhytoFilter phytoFilter)
        {
            // Value stays null when neither the collection nor the filtered load yields a phyto.
            BusinessResult<Common.Supply.Phyto.Phyto> returnResult = new BusinessResult<Common.Supply.Phyto.Phyto>();
            returnResult.Value = null;

            // This DAL instance is used only by the fallback load below.
            PhytoDalService dalService = new PhytoDalService();
            // A null or empty collection skips the in-memory match and goes straight to the
            // filtered load.
            if (recognizedPhytos != null && recognizedPhytos.Count > 0)
            {
                returnResult.Value = recognizedPhytos.Find(item =>
                {
                    // Both the name and ReferentialSupplyId must equal those of phytoToRecognized.
                    // The name test is exact string equality, unlike the insensitive collation
                    // used by the SQL lookups.
                    return (item.SupplyDescription.Name == phytoToRecognized.SupplyDescription.Name
                        && item.SupplyDescription.ReferentialSupplyId == phytoToRecognized.SupplyDescription.ReferentialSupplyId);
                });
            }

            //recherche dans la table de correspondance
            if (returnResult.Value == null)
            {
                // The cast assumes LoadNoSync returns a BusinessResult<PhytoCollection>. Its
                // messages are merged into returnResult whether or not a phyto is then found.
                Lanlavik.Data.BusinessResult<PhytoCollection> tmpBr = (Lanlavik.Data.BusinessResult<PhytoCollection>)dalService.LoadNoSync(phytoFilter);
                PhytoCollection recognizedPhytoCollection = tmpBr.Value;
                returnResult.Merge(tmpBr);

                if (recognizedPhytoCollection != null && recognizedPhytoCollection.Count > 0)
                {
                    // When several phytos load, the first is taken; only phytoFilter decides what
                    // is loaded.
                    returnResult.Value = recognizedPhytoCollection[0];
                }
            }

            return returnResult;
        }
    }
}
