/*
 * Lists, for one farm and harvest year, each diversity crop grouping in which an eligible plot
 * repeats the grouping of its previous plot, with the summed surface of those plots. Load runs the
 * query in a DataAccessSession built on Connect and BR, copies every row into an in-memory
 * DataTable, completes the session only while BR reports success, and returns a reader over the
 * copy. Its joins and filters are the same as HasMonoculturesQuery in
 * PACAnnualAndPluriannualCriteriaDAL, which only tests whether this list is non-empty.
 */
using System;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    public sealed class PACAnnualCriteriaMonocultureDAL
    {
        #region Properties

        #region BusinessResult
        private BusinessResult _br;
        /// <summary>
        /// Created lazily so BR is never null on read; a caller can assign its own to inspect the
        /// outcome after Load.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null) { _br = new BusinessResult(); }
                return _br;
            }
            set { _br = value; }
        }
        #endregion

        #region Connect
        public ConnectBase Connect { get; set; }
        #endregion

        #endregion

        #region Queries

        /// <summary>
        /// The inner joins to the previous plot, its PAC record and its crop drop plots without
        /// that history. Rows come out with the largest total surface first, and ties are ordered
        /// by grouping name.
        /// </summary>
        const string Query = @"SELECT DGC.Name AS NOM_REGROUP_CULTURE, SUM(P.Surface) AS SURFACE_TOT
FROM PV.Plot P
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
INNER JOIN PV.PACCrop PC ON PP.PACCropId = PC.Id AND PC.DomainId = @LanlavikDomainId
INNER JOIN PV_System.AgriculturalSurfaceCategory AgriSC ON PC.AgriculturalSurfaceCategoryId = AgriSC.Id AND AgriSC.DomainId = @LanlavikDomainId
INNER JOIN PV.DiversityGroupingCrop DGC ON PC.DiversityGroupingCropId = DGC.Id AND PC.DomainId = DGC.DomainId
INNER JOIN PV.Plot P_Prev ON P.PreviousPlotId = P_Prev.Id AND P.DomainId = P_Prev.DomainId
INNER JOIN PV.PlotPAC PP_Prev ON P_Prev.Id = PP_Prev.PlotPACId AND P_Prev.DomainId = PP_Prev.DomainId
INNER JOIN PV.PACCrop PC_Prev ON PP_Prev.PACCropId = PC_Prev.Id AND PC_Prev.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HYId
AND P.PVPlotKindId = 1
AND AgriSC.Code IN ('TA') -- Les cultures PAC des parcelles doivent appartenir aux catégories de surface agricole TA.
AND PC.IsPRT != 1 -- Les cultures PAC des parcelles ne sont pas de type prairie permanente.
AND PC.IsJAC != 1 -- Les cultures PAC des parcelles ne sont pas de type jachère.
AND PC.Code NOT IN ('RIZ', 'SAG') -- Les cultures PAC des parcelles n'ont pas pour code RIZ ou SAG.
AND PC.IsMultiAnnual != 1 -- Les parcelles avec des cultures PAC pluriannuelles sont exclues.
AND PP_Prev.SecondaryPACCropId IS NULL -- La parcelle PAC N-1 ne doit pas avoir de culture secondaire.
AND PC.DiversityGroupingCropId = PC_Prev.DiversityGroupingCropId -- Le groupe de culture PAC des parcelles N et N-1 est le même.
GROUP BY DGC.Name
ORDER BY SURFACE_TOT DESC, NOM_REGROUP_CULTURE ASC;";

        #endregion

        #region Methods

        #region Load
        public IDataReader Load(Guid farmId, Guid hyId)
        {
            // Rows are copied here so the returned reader outlives the command, the database
            // reader and the session, all of which are disposed before return. When nothing
            // matches, the result is an empty reader that still has both columns.
            var dtTmp = new DataTable { Locale = CultureInfo.CurrentCulture };
            dtTmp.Columns.Add("NOM_REGROUP_CULTURE", typeof(string));
            dtTmp.Columns.Add("SURFACE_TOT", typeof(decimal));

            using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.Farm>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(Query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.SetParam("@FarmId", farmId);
                    cmd.SetParam("@HYId", hyId);

                    using (var dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var row = dtTmp.NewRow();
                            row["NOM_REGROUP_CULTURE"] = dataReader.GetStringValue("NOM_REGROUP_CULTURE");
                            row["SURFACE_TOT"] = dataReader.GetValue<decimal>("SURFACE_TOT");
                            dtTmp.Rows.Add(row);
                        }
                    }
                }
                // The table is returned whatever BR reports; only the call to Complete depends on
                // it.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return dtTmp.CreateDataReader();
        }
        #endregion

        #endregion Methods
    }
}
