/*
 * Resets stored TFI computations in PV.ActionSupportSupplyTfi when the data they depend on has
 * changed. The public Execute overloads dispatch by entity type. Supplies and plots are handled by
 * the nested classes here, while crops, phyto uses and actions go to separate invalidater classes.
 * The supply and plot paths load the incoming values into a temp table and compare them with the
 * rows currently stored. Where values differ, they clear the TFI fields and set the computed state
 * to NotComputed.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Engine.Tfi;

namespace Lanlavik.PV.Core.Tfi.Invalidater
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    using Supply = Lanlavik.PV.Common.Supply.Supply;
    public static class TfiInvalidater
    {
        public static void Execute(IEnumerable<Supply> supplys, ConnectBase connect)
        {
            TfiInvalidaterPhyto.Execute(supplys, connect);
        }

        /// <summary>
        /// A fresh BusinessResult is created on each call and returned, so the caller sees only
        /// this run's outcome.
        /// </summary>
        public static BusinessResult Execute(IEnumerable<Crop> crops, InvalidationContext context, ConnectBase connect)
        {
            var tfiInvalidaterCrop = new TfiInvalidaterCrop { Connect = connect, BR = new BusinessResult(), Crops = crops, Context = context };
            tfiInvalidaterCrop.Execute();

            return tfiInvalidaterCrop.BR;
        }

        /// <summary>
        /// unitConverter is applied to each plot surface before comparing it with the stored
        /// surface.
        /// </summary>
        public static void Execute(IEnumerable<Plot> plots, decimal unitConverter, ConnectBase connect)
        {
            TfiInvalidaterPlot.Execute(plots, unitConverter, connect);
        }

        public static BusinessResult Execute(IEnumerable<PhytoUse> phytoUses, ConnectBase connect)
        {
            var tfiInvalidaterPhyto = new TfiInvalidaterPhytoUse { Connect = connect, BR = new BusinessResult(), PhytoUses = phytoUses };
            tfiInvalidaterPhyto.Execute();

            return tfiInvalidaterPhyto.BR;
        }

        /// <summary>
        /// Unlike the crop and phyto-use overloads, this one returns no result to the caller.
        /// </summary>
        public static void Execute(IEnumerable<Common.Action.Action> actions, ConnectBase connect)
        {
            new TfiInvalidaterAction { BusinessResult = new BusinessResult(), Connect = connect, Actions = actions }.Execute();
        }

        /// <summary>
        /// Invalidates TFI rows whose supply code or lock state changed, within a single
        /// data-access session.
        /// </summary>
        private static class TfiInvalidaterPhyto
        {
            public static void Execute(IEnumerable<Supply> supplys, ConnectBase connect)
            {
                // This br is not returned to the caller; a failure recorded in it only prevents
                // s.Complete from being called.
                var br = new BusinessResult();
                using (var s = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
                {
                    // The temp table lives on the session's connection, so the insert and update
                    // commands below must run on that same session.
                    using (new TempTable(s.Connection, "#Supplys",
                       @"
                       Id uniqueidentifier, 
                       DomainId int,
                       Code nvarchar(200),
                       IsLocked smallint"))
                    {
                        using (var cmd = s.CreateSqlCommand(@"INSERT INTO #Supplys VALUES (@Id, @DomainId, @Code, @IsLocked)"))
                        {
                            foreach (var supply in supplys)
                            {
                                // Supplies without a description are never inserted, so their TFI
                                // rows are never compared or reset.
                                if (supply.SupplyDescription != null)
                                {
                                    // Parameters are cleared and re-added for each row, so one
                                    // command serves every insert.
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter(@"@Id", supply.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter(@"@Code", supply.SupplyDescription.Code, false));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter(@"@IsLocked", (int)supply.SupplyDescription.IsLocked));
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        // On supprime les identifiants TFI en mettant à jour ComputedValue à null
                        const string updateSupplyForTfiQuery =
                                @"UPDATE ASSI 
                                SET ASSI.TfiComputedStateId = @TfiComputedStateId
                                , ComputedValue = null, DigitalSignature = null
                                , SegmentCode = null, ReferentialDose = null, WarningCode = null, UnitCode = null
                                , ASSI.TfiId = NULL
                            FROM PV.ActionSupportSupplyTFI ASSI
                            INNER JOIN #Supplys ON (#Supplys.Id = ASSI.SupplyId AND #Supplys.DomainId = ASSI.DomainId)
                            INNER JOIN PV.Supply S ON (S.Id = #Supplys.Id AND S.DomainId = #Supplys.DomainId)
                            WHERE 
                            ASSI.DomainId = @DomainId 
                            AND (ISNULL(#Supplys.Code,'') COLLATE Latin1_General_CI_AI <> ISNULL(S.Code,'') COLLATE Latin1_General_CI_AI
                                OR (#Supplys.IsLocked = 1 AND S.IsLocked = 0))";
                        // A TFI row is reset when the incoming code differs from the stored one,
                        // or when the incoming supply is locked and the stored one is not. The
                        // code comparison is case- and accent-insensitive and treats null as
                        // empty. For example, stored "Élan" and incoming "elan" cause no reset,
                        // while incoming IsLocked 1 with stored 0 does.
                        using (var cmd = s.CreateSqlCommand(updateSupplyForTfiQuery))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter(@"@TfiComputedStateId", (int)TfiComputedState.NotComputed));
                            cmd.ExecuteNonQuery();
                            // Complete runs only after the update, and only when nothing has been
                            // recorded as a failure.
                            if (br.IsSuccess)
                            {
                                s.Complete();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invalidates TFI rows of supports whose plot crop or surface changed, using the same
        /// temp-table-then-update pattern as the supply path.
        /// </summary>
        private static class TfiInvalidaterPlot
        {
            /// <summary>
            /// Invalider les Parcelles impactées par les modifications
            /// </summary>
            /// <param name="plots"></param>
            /// <param name="unitConverter"></param>
            public static void Execute(IEnumerable<Plot> plots, decimal unitConverter, ConnectBase connect)
            {
                var br = new BusinessResult();
                using (var s = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
                {

                    // Surface uses decimal(18,7), so the converted surface is stored with at most
                    // seven decimals before comparison.
                    using (TempTable tempTable = new TempTable(s.Connection, "#Plots",
                        @"
                            Id uniqueidentifier,
                            SupportId uniqueidentifier,      
                            CropId uniqueidentifier,
                            DomainId int,
                            Surface decimal(18,7)"))
                    {
                        using (var commandPopulateTempTable = s.CreateSqlCommand(@"INSERT INTO #Plots VALUES(@Id, @SupportId, @CropId, @Domainid, @Surface)"))
                        {
                            foreach (var plot in plots)
                            {
                                // Cleared each iteration so the single insert command can be
                                // reused for every plot.
                                commandPopulateTempTable.Parameters.Clear();
                                commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateGuidParameter(@"@Id", plot.Id));
                                commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateGuidParameter(@"@SupportId", plot.PlotDescription.SupportId));
                                // A plot without a crop is written with Guid.Empty as its CropId.
                                if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop?.CropId))
                                {
                                    commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateGuidParameter(
                                        @"@CropId", plot.PlotCrop.CropId.Value));
                                }
                                else
                                {
                                    commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateGuidParameter(
                                        @"@CropId", Guid.Empty));
                                }
                                commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // The converted value is compared directly with P.Surface, so
                                // unitConverter must bring it into the stored unit; for example,
                                // 2.5 with a converter of 10000 becomes 25000.
                                commandPopulateTempTable.Parameters.Add(SqlQueryService.CreateDecimalParameter(
                                    @"@Surface", plot.PlotSurfaces.Surface * unitConverter));
                                commandPopulateTempTable.ExecuteNonQuery();
                            }
                            // On supprime les identifiants TFI en mettant à jour les valeurs sauvegardées (ComputedValue = null) et on met en cache l'état du calcul à "non calculé"
                            const string updateTreatmentsForTfiQuery = @"UPDATE ASSI 
                                SET ASSI.TfiComputedStateId = @TfiComputedStateId
                                , ComputedValue = null, DigitalSignature = null
                                , SegmentCode = null, ReferentialDose = null, WarningCode = null, UnitCode = null
                                , ASSI.TfiId = NULL
                                FROM PV.ActionSupportSupplyTfi ASSI
                                INNER JOIN #Plots ON #Plots.SupportId = ASSI.SupportId AND #Plots.DomainId = ASSI.DomainId
                                INNER JOIN PV.Plot P ON P.Id = #Plots.Id AND P.DomainId = #Plots.DomainId       
                            WHERE 
                            ASSI.DomainId = @DomainId 
                            AND (ISNULL(CAST(#Plots.CropId as nvarchar(36)),'') <> ISNULL(CAST(P.CropId as nvarchar(36)),'')
                                OR #Plots.Surface <> (P.Surface))";
                            // Rows are matched through the plot's SupportId. A reset happens when
                            // the crop ids differ as text, with null as empty, or when the
                            // converted surface is not equal to P.Surface.
                            using (var commandMajPVActionSupportSupplyTFI = s.CreateSqlCommand(updateTreatmentsForTfiQuery))
                            {
                                commandMajPVActionSupportSupplyTFI.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                commandMajPVActionSupportSupplyTFI.Parameters.Add(
                                    SqlQueryService.CreateIntParameter(@"@TfiComputedStateId",
                                        (int)TfiComputedState.NotComputed));
                                commandMajPVActionSupportSupplyTFI.ExecuteNonQuery();
                                // The session is completed only when the update left no failure in
                                // br.
                                if (br.IsSuccess)
                                {
                                    s.Complete();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
