/*
 * Loads two lookup lists, OFAG crops and norm crops, each limited to the Lanlavik domain and
 * optionally narrowed to a list of ids or to the crops associated with one crop. Both methods
 * follow the same sequence: validate the filter, build the SQL text piece by piece, add the
 * parameters that the chosen pieces reference, then map each row into a lookup item. The condition
 * that appends a SQL fragment is tested again when its parameter is added, so the two checks must
 * change together. A SqlException thrown by the command is recorded in the BusinessResult, and the
 * method then returns null instead of a partial list.
 */
using System.Collections.Generic;
using System.Data.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Service 
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        /// <summary>
        /// Chargement des cultures OFAG correspondant au filtre.
        /// </summary>
        /// <param name="lookupOFAGCropFilter">Filtre de chargement des cultures OFAG</param>
        /// <param name="businessResult">de sortie</param>
        /// <returns>Collection contenant les cultures OFAG concernées</returns>
        public LookupOFAGCropCollection LoadOFAGCrops(LookupOFAGCropFilter lookupOFAGCropFilter, out BusinessResult businessResult)
        {
            // The filter is checked before any connection opens. IdsToLoad is required only for
            // ChargerParIds, because only that level adds the @IdsToLoad clause below.
            ParameterHelper.CheckNullParameter(lookupOFAGCropFilter, "lookupOFAGCropFilter");
            ParameterHelper.CheckNullParameter(lookupOFAGCropFilter.LoadingLevel, "loadingLevel");

            if (lookupOFAGCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
            {
                ParameterHelper.CheckNullParameter(lookupOFAGCropFilter.IdsToLoad, "IdsToLoad");
            }

            // businessResult is an out parameter. It is set here so it exists on every normal
            // return, including the error path, where the handler writes into it.
            businessResult = new BusinessResult();

            string query;
            LookupOFAGCropCollection lookupItemsList = new LookupOFAGCropCollection();

            using (Connect cx = new Connect())
            {
                cx.Open();
                // The LEFT OUTER JOIN keeps crops that have no grouping, and GroupingItemName is
                // then read from a null column. The text ends with a space so that each appended
                // fragment joins into valid SQL.
                query = @"SELECT    
										PV.OFAGCrop.Id,
										PV.OFAGCrop.Code,
										PV.OFAGCrop.Name,
										PV.OFAGCrop.IsSpecial,
										PV_System.OFAGGrouping.Name AS GroupingItemName,
										PV.OFAGCrop.UseCategoryId,
                                        PV.OFAGCrop.IsSpreadingProhibited,
                                        PV.OFAGCrop.EndingYear,
                                        PV.OFAGCrop.IsSAU,
                                        PV.OFAGCrop.IsTO,
                                        PV.OFAGCrop.IsTA,
                                        PV.OFAGCrop.IsSFE,
                                        PV.OFAGCrop.IsSPB
                                    FROM PV.OFAGCrop
                                    LEFT OUTER JOIN PV_System.OFAGGrouping ON PV_System.OFAGGrouping.Id = PV.OFAGCrop.OFAGGroupingId ";

                if (!lookupOFAGCropFilter.CropId.IsNullOrEmpty())
                {
                    // The inner join limits results to crops that have an association row. A crop
                    // with several matching association rows for the same crop and domain comes
                    // back once per row.
                    query += "INNER JOIN PV.PERCropAssociation ON PV.PERCropAssociation.OFAGCropId = PV.OFAGCrop.Id ";
                }
                query += "WHERE PV.OFAGCrop.DomainId = @LanlavikDomainId ";

                // Ajout du filtre sur les Id pour le cas de chargement par reference
                if (lookupOFAGCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
                {
                    // The subquery reads column Id from the table parameter, so the table built
                    // for @IdsToLoad must expose that column. An empty id list matches nothing and
                    // gives an empty collection, not every crop.
                    query += "AND PV.OFAGCrop.Id IN (SELECT Id FROM @IdsToLoad) ";
                }

                if (!lookupOFAGCropFilter.CropId.IsNullOrEmpty())
                {
                    // Both branches of the DataKinds choice must supply the @DomainId parameter.
                    // DomainDatas reads associations from the current domain, and any other value
                    // reads them from the Lanlavik domain, while the crops themselves always come
                    // from the Lanlavik domain.
                    query += " AND PV.PERCropAssociation.CropId = @CropId                        AND PV.PERCropAssociation.DomainId = @DomainId";
                }

                // Rows are sorted by name; rows with equal names come back in no guaranteed order.
                query += " ORDER BY PV.OFAGCrop.Name ;";

                try
                {
                    using (SqlCommand cmd = cx.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        // Each parameter added here matches a placeholder that the query building
                        // above may have added. If a placeholder has no parameter, the command
                        // fails at execution, and the failure reaches the catch as a SqlException.
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // Parametre table des Ids sur un chargement par Ids
                        if (lookupOFAGCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupOFAGCropFilter.IdsToLoad));
                        }

                        if (!lookupOFAGCropFilter.CropId.IsNullOrEmpty())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", lookupOFAGCropFilter.CropId.Value));

                            cmd.Parameters.Add(lookupOFAGCropFilter.DataKinds == DataKinds.DomainDatas
                                    ? SqlQueryService.CreateDomainIdParameter()
                                    : SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        
                        // Items are added in reader order, so the collection keeps the ORDER BY
                        // from the query.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                LookupOFAGCrop lookupItem = new LookupOFAGCrop();

                                lookupItem.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                lookupItem.Code = lookupItem.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                lookupItem.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // IsSpecial and IsSpreadingProhibited are read as small integers,
                                // and any nonzero value becomes true: 2 gives true and 0 gives
                                // false. The flags from IsSAU onward use the boolean reader
                                // instead, so each group's reader must keep matching its column
                                // type.
                                lookupItem.IsSpecial = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSpecial") != 0;
                                lookupItem.IsSpreadingProhibited = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSpreadingProhibited") != 0;
                                lookupItem.GroupingItemName = SqlQueryService.GetStringFromDataReader(reader, "GroupingItemName");
                                lookupItem.UseCategoryId = SqlQueryService.GetNullableIntFromDataReader(reader, "UseCategoryId");
                                lookupItem.EndingYear = SqlQueryService.GetNullableIntFromDataReader(reader, "EndingYear");
                                lookupItem.IsSAU = SqlQueryService.GetBoolFromDataReader(reader, "IsSAU");
                                lookupItem.IsTO = SqlQueryService.GetBoolFromDataReader(reader, "IsTO");
                                lookupItem.IsTA = SqlQueryService.GetBoolFromDataReader(reader, "IsTA");
                                lookupItem.IsSFE = SqlQueryService.GetBoolFromDataReader(reader, "IsSFE");
                                lookupItem.IsSPB = SqlQueryService.GetBoolFromDataReader(reader, "IsSPB");
                                lookupItemsList.Add(lookupItem);
                            }

                        }

                    }

                }
                catch (SqlException sqlException)
                {
                    // Only SqlException is handled. The handler fills businessResult, and the list
                    // becomes null so a caller can tell a failure from an empty result. cx.Open()
                    // runs before this try, so an error while opening is not caught here.
                    new SqlDataExceptionHandlerPlot().Analyze(sqlException, businessResult);
                    lookupItemsList = null;
                }
            }

            // The return is null only after a caught SqlException; otherwise it is a collection,
            // possibly empty.
            return lookupItemsList;
        }

        /// <summary>
        /// Chargement des cultures normatives correspondant au filtre.
        /// </summary>
        /// <param name="lookupNormCropFilter">Filtre de chargement des cultures normatives</param>
        /// <param name="businessResult">de sortie</param>
        /// <returns>Cultures normatives</returns>
        public LookupNormCropCollection LoadNormCrops(LookupNormCropFilter lookupNormCropFilter, out BusinessResult businessResult)
        {
            // Validation matches LoadOFAGCrops: IdsToLoad is required only when the loading level
            // adds the @IdsToLoad clause.
            ParameterHelper.CheckNullParameter(lookupNormCropFilter, "lookupNormCropFilter");
            ParameterHelper.CheckNullParameter(lookupNormCropFilter.LoadingLevel, "loadingLevel");

            if (lookupNormCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
            {
                ParameterHelper.CheckNullParameter(lookupNormCropFilter.IdsToLoad, "IdsToLoad");
            }

            businessResult = new BusinessResult();

            string query;
            LookupNormCropCollection lookupItemsList = new LookupNormCropCollection();

            using (Connect cx = new Connect())
            {
                cx.Open();
                // Unlike the OFAG query, this text ends right after FROM PV.NormCrop with no
                // trailing space, so every fragment appended below starts with its own leading
                // space.
                query = @"SELECT    
										PV.NormCrop.Id,
										PV.NormCrop.Name,
										PV.NormCrop.StandardYield,
										PV.NormCrop.N,
										PV.NormCrop.P,
										PV.NormCrop.K,
                                        PV.NormCrop.Mg,
                                        PV.NormCrop.Code,
                                        PV.NormCrop.NType,
                                        PV.NormCrop.PType,
                                        PV.NormCrop.NormCropKindId,
                                        PV.NormCrop.CorrectionCoeff,
                                        PV.NormCrop.CorrectionMaxYield
                                    FROM PV.NormCrop";

                if (!lookupNormCropFilter.CropId.IsNullOrEmpty())
                {
                    // As with OFAG crops, the inner join keeps only norm crops that have an
                    // association row, and it can return a norm crop once per matching row.
                    query += " INNER JOIN PV.PERCropAssociation ON PV.PERCropAssociation.NormCropId = PV.NormCrop.Id ";
                }
                
                query += " WHERE PV.NormCrop.DomainId = @LanlavikDomainId ";

                // Ajout du filtre sur les Id pour le cas de chargement par reference
                if (lookupNormCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
                {
                    // An empty IdsToLoad table matches no norm crop, so the result is an empty
                    // collection.
                    query += " AND PV.NormCrop.Id IN (SELECT Id FROM @IdsToLoad) ";
                }

                if (!lookupNormCropFilter.CropId.IsNullOrEmpty())
                {
                    // As for OFAG crops, @DomainId follows DataKinds, while the norm crops
                    // themselves stay limited to the Lanlavik domain.
                    query += " AND PV.PERCropAssociation.CropId = @CropId                        AND PV.PERCropAssociation.DomainId = @DomainId ";
                }

                // Sorting is by norm crop name only; equal names have no set order.
                query += " ORDER BY PV.NormCrop.Name ;";

                try
                {
                    using (SqlCommand cmd = cx.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        // The Lanlavik domain parameter is always added because the WHERE clause
                        // always references @LanlavikDomainId, whatever the loading level or
                        // CropId.
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // Parametre table des Ids sur un chargement par Ids
                        if (lookupNormCropFilter.LoadingLevel == LoadingLevel.ChargerParIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupNormCropFilter.IdsToLoad));
                        }

                        if (!lookupNormCropFilter.CropId.IsNullOrEmpty())
                        {
                            // CropId.Value is read only inside this branch, where the same
                            // IsNullOrEmpty check that added @CropId to the query has already
                            // passed.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", lookupNormCropFilter.CropId.Value));

                            cmd.Parameters.Add(lookupNormCropFilter.DataKinds == DataKinds.DomainDatas
                                    ? SqlQueryService.CreateDomainIdParameter()
                                    : SqlQueryService.CreateLanlavikDomainIdParameter());

                        }
                        
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The nutrient values (N, P, K, Mg), the yields and the correction
                                // values use nullable readers, so a null column stays null rather
                                // than turning into zero. Kind is a plain cast of NormCropKindId,
                                // so an id with no matching NormCropKinds member still gives an
                                // enum value without an error.
                                LookupNormCrop lookupItem = new LookupNormCrop
                                {
                                    Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                    StandardYield = SqlQueryService.GetNullableIntFromDataReader(reader, "StandardYield"),
                                    N = SqlQueryService.GetNullableDecimalFromDataReader(reader, "N"),
                                    P = SqlQueryService.GetNullableDecimalFromDataReader(reader, "P"),
                                    K = SqlQueryService.GetNullableDecimalFromDataReader(reader, "K"),
                                    Mg = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Mg"),
                                    Code = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                    NType = SqlQueryService.GetStringFromDataReader(reader, "NType"),
                                    PType = SqlQueryService.GetStringFromDataReader(reader, "PType"),
                                    Kind = (NormCropKinds)SqlQueryService.GetIntFromDataReader(reader, "NormCropKindId"),
                                    CorrectionCoeff = SqlQueryService.GetNullableDecimalFromDataReader(reader, "CorrectionCoeff"),
                                    CorrectionMaxYield = SqlQueryService.GetNullableIntFromDataReader(reader, "CorrectionMaxYield")
                                };
                                lookupItemsList.Add(lookupItem);
                            }
                        }

                    }

                }
                catch (SqlException sqlException)
                {
                    // As in LoadOFAGCrops, the handler records the SqlException in businessResult,
                    // and null replaces any items already read.
                    new SqlDataExceptionHandlerPlot().Analyze(sqlException, businessResult);
                    lookupItemsList = null;
                }
            }

            // The caller gets null only after a caught SqlException; otherwise it gets the
            // collection, which may be empty.
            return lookupItemsList;
        }
    }
}
