/*
 * Clears computed TFI results on action-support-supply rows when a phyto use's ministry target
 * code differs between the referential data and a user domain's copy. Execute checks its inputs
 * and reads the distinct domain ids from the TFI table. It then packs PhytoUses into a
 * table-valued parameter tagged with the current domain id and runs two invalidation batches in
 * one session. That session commits only when BR reports success. The first batch matches uses
 * through the national crop and supply ids; the second handles uses that have no crop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Tfi.Invalidater
{
    /// <summary>
    /// Responsible to invalidate TFI on phytoUse with ministry target code modification
    /// </summary>
    public sealed class TfiInvalidaterPhytoUse
    {
        private const string ASSTDomainIdsQuery = @"SELECT DISTINCT ASST.DomainId AS DomainId
                     FROM PV.ActionSupportSupplyTFI ASST;";

	    /// <summary>
	    /// Collects (crop, supply, domain) triples where a user use on a crop mapped to the
	    /// referential crop carries a different ministry target code, NULL counting as empty. For
	    /// example, referential 'X' against user NULL compares 'X' with '' and is kept. Only rows
	    /// already computed (state above 0) are reset to state 0 with their results cleared. IF
	    /// EXISTS skips the update when no triple is found.
	    /// </summary>
	    private const string InvalidateQuery1 = @"DECLARE @PUT TABLE (CropId UNIQUEIDENTIFIER, PhytoId UNIQUEIDENTIFIER, DomainId INT);
INSERT INTO @PUT (CropId, PhytoId, DomainId)
SELECT DISTINCT User_C.CropId, User_S.Id, User_C.DomainId
FROM @PhytoUseTable Ref_PU
INNER JOIN PV.Crop User_C ON User_C.NationalCropId = Ref_PU.CropCropId
INNER JOIN PV.Supply User_S ON User_S.NationalSupplyId = Ref_PU.PhytoSupplyId
INNER JOIN PV.PhytoUse User_PU ON User_PU.CropCropId = User_C.CropId AND User_PU.PhytoSupplyId = User_S.Id
WHERE ISNULL(User_PU.MinistryTargetCode, '') <> ISNULL(Ref_PU.MinistryTargetCode, '')

IF EXISTS(SELECT 1 FROM @PUT)
BEGIN
	UPDATE ASST
	SET ASST.TfiComputedStateId = 0
	, ASST.ComputedValue = NULL
	, ASST.DigitalSignature = NULL
	, ASST.SegmentCode = NULL
	, ASST.ReferentialDose = NULL
	, ASST.WarningCode = NULL
	, ASST.UnitCode = NULL
	, ASST.TfiId = NULL
	FROM @PUT PUT
	INNER JOIN PV.Plot P ON PUT.CropId = P.CropId AND PUT.DomainId = P.DomainId
	INNER JOIN PV.ActionSupportSupplyTfi ASST ON ASST.SupportId = P.SupportId AND ASST.SupplyId = PUT.PhytoId AND ASST.DomainId = PUT.DomainId AND ASST.TfiComputedStateId > 0
END";

        /// <summary>
        /// Same as the first query, for product uses with no crop on either side; a NULL crop never
        /// matches with equals, so these need their own join: such a use holds for every crop of
        /// its domain, and each of them is marked with the supply.
        /// </summary>
        private const string InvalidateQuery2 = @"DECLARE @PUT TABLE (CropId UNIQUEIDENTIFIER, PhytoId UNIQUEIDENTIFIER, DomainId INT);
INSERT INTO @PUT (CropId, PhytoId, DomainId)
SELECT DISTINCT User_C.CropId, User_S.Id, User_C.DomainId
FROM @PhytoUseTable Ref_PU
INNER JOIN PV.Crop User_C ON Ref_PU.CropCropId IS NULL
INNER JOIN PV.Supply User_S ON User_S.NationalSupplyId = Ref_PU.PhytoSupplyId
INNER JOIN PV.PhytoUse User_PU ON User_PU.PhytoSupplyId = User_S.Id AND User_PU.CropCropId IS NULL AND Ref_PU.CropCropId IS NULL AND User_PU.DomainId = User_C.DomainId
WHERE ISNULL(User_PU.MinistryTargetCode, '') <> ISNULL(Ref_PU.MinistryTargetCode, '')

IF EXISTS(SELECT 1 FROM @PUT)
BEGIN
	UPDATE ASST
	SET ASST.TfiComputedStateId = 0
	, ASST.ComputedValue = NULL
	, ASST.DigitalSignature = NULL
	, ASST.SegmentCode = NULL
	, ASST.ReferentialDose = NULL
	, ASST.WarningCode = NULL
	, ASST.UnitCode = NULL
	, ASST.TfiId = NULL
	FROM @PUT PUT
	INNER JOIN PV.Plot P ON PUT.CropId = P.CropId AND PUT.DomainId = P.DomainId
	INNER JOIN PV.ActionSupportSupplyTfi ASST ON ASST.SupportId = P.SupportId AND ASST.SupplyId = PUT.PhytoId AND ASST.DomainId = PUT.DomainId AND ASST.TfiComputedStateId > 0
END";

        /// <summary>
        /// Gets or sets the connection for transaction sharing
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Gets or sets the business result which collect messages and errors
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets the phytoUses for which a TFI invalidation should be made
        /// </summary>
        public IEnumerable<PhytoUse> PhytoUses { get; set; }

        private static void SetInvalideQueryCommandParameters(IDataParameterCollection parameters, DataTable phytoUseDataTable, List<int> domainIds)
        {
            // The DataTable built in Execute must match the columns of PV.PhytoUseTableType.
            parameters.Add(SqlQueryService.CreateDataTableParameter("@PhytoUseTable", "PV.PhytoUseTableType", phytoUseDataTable));
            parameters.Add(SqlQueryService.CreateIntTableParameter("@DomainIds", domainIds));
            // Both queries receive the same three parameters; @DomainIds and @LanlavikDomainId are
            // passed although the query text does not use them.
            parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
        }

        /// <summary>
        /// Update TFI in database
        /// </summary>
        public void Execute()
        {
            if (BR == null)
            {
                throw new InvalidOperationException("BR should be set !");
            }

            // PhytoUses is enumerated here and again when the data table is built, so it should be
            // a repeatable sequence.
            if (PhytoUses == null || !PhytoUses.Any())
            {
                throw new InvalidOperationException("PhytoUses should be set and not empty !");
            }

            // Runs in its own session before the invalidation, so this read is completed
            // separately from the updates.
            var domainIds = GetDomainIds();

            // The data table stays alive until both batches have run, then is disposed.
            using (var dataTable = PhytoUseTableHelper.CreateDataTableWithRows(PhytoUses, SqlQueryService.GetCurrentDomainId()))
            {
                InvalidateTFI(dataTable, domainIds);
            }
        }

        private void InvalidateTFI(DataTable dataTable, List<int> domainIds)
        {
            // Both batches share this session, so they are completed together or not at all.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(InvalidateQuery1))
                {
                    SetInvalideQueryCommandParameters(command.Parameters, dataTable, domainIds);
                    // The batches have no domain filter and join Crop, Supply and PhytoUse across
                    // every domain, hence the long timeout.
                    command.TimeOut = 600;
                    command.ExecuteNonQuery();
                }
                // The second batch needs its own join because a NULL crop cannot match the first
                // batch's equality join on crop ids.
                using (var command = session.CreateSqlCommand(InvalidateQuery2))
                {
                    // A new command needs its own parameter set; the same data table and domain
                    // list are bound again.
                    SetInvalideQueryCommandParameters(command.Parameters, dataTable, domainIds);
                    command.TimeOut = 600;
                    command.ExecuteNonQuery();
                }

                // Complete is called only if neither batch recorded an error in BR.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private List<int> GetDomainIds()
        {
            List<int> result = new List<int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(ASSTDomainIdsQuery))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The column is read by the alias given in ASSTDomainIdsQuery.
                            result.Add(reader.GetValue<int>("DomainId"));
                        }
                    }
                }
                // BR is the same object InvalidateTFI checks later, so an error recorded here also
                // keeps that session from being completed.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Empty when the TFI table has no rows; the invalidation still runs in that case.
            return result;
        }
    }
}
