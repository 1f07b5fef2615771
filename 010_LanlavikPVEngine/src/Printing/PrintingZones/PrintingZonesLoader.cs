/*
 * Loads the printing zones selected by the farm, sheet and zone filters and turns each one into a
 * page of the printed map. GetPrintingZonePages drives the flow: GetDataFromDatabase queries the
 * zones through a PrintingZoneQueryBuilder and parses each geometry into a Parallelogram, and
 * LoadPrintingZones keeps or drops their page numbers depending on the map kind. ApplySorting then
 * orders them, and MakePrintingZoneView centres, rotates and scales one view per zone. The Connect
 * and BusinessResult given to the constructor are used by the database session.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.Map;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.PrintingZones
{
    internal class PrintingZonesLoader
    {
        public PrintingZonesLoader(Connect connect, BusinessResult br)
        {
            this.Connect = connect;
            this.Br = br;
        }

        public Lanlavik.Progiciel.Data.Connect Connect { get; }

        public Lanlavik.Data.BusinessResult Br { get; }

        /// <summary>
        /// Returns one ClientMap per zone in sorted order, each with the same ActiveSheetId, its
        /// own view and the zone's page number, which is null unless the map kind is ZoneOnly.
        /// </summary>
        public List<ClientMap> GetPrintingZonePages(DefaultFilterSettings defaultFilter, MapParameters parameters, Size imagePaperSize)
        {
            List<PrintingZoneForReport> printingZones = LoadPrintingZones(defaultFilter, parameters);

            printingZones = ApplySorting(printingZones, parameters.ViewSettings);

            return printingZones.Select(printingZone =>
            {
                return new ClientMap()
                {
                    ActiveSheetId = parameters.ActiveSheetId,

                    View = MakePrintingZoneView(printingZone.Parallelogram, parameters.ViewSettings, imagePaperSize),

                    PageNumber = printingZone.PageNumber


                };
            }).ToList();
        }

        private static Lanlavik.PV.Engine.Printing.Map.View MakePrintingZoneView(Parallelogram p
                                          , MapViewSettings mapSettings, Size imagePaperSize)
        {
            // The view is placed at the midpoint of PointA and PointC and turned about Z by the
            // zone's angle, with no X tilt.
            Lanlavik.PV.Engine.Printing.Map.View view = new Lanlavik.PV.Engine.Printing.Map.View
            {
                Pos = SegmentAlgorithms.Center(p.PointA, p.PointC),
                AngleX = 0,
                AngleZ = p.Angle
            };
            // ZoneScale uses the fixed scale from the settings; any other kind fits the scale to
            // each zone's size.
            if (mapSettings.ScaleKind == ScaleKind.ZoneScale)
            {
                view.Scale = mapSettings.Scale;
            }
            else
            {

                // Each side length is divided by the paper size from Unit.PixToMm at 96 times
                // 0.001, and the larger ratio is kept so the side needing more reduction sets the
                // scale: a zone of 100 by 70 on paper giving 0.2 by 0.28 yields max(500, 250) =
                // 500.
                view.Scale = Math.Max(
                      p.LengthA / (Unit.PixToMm(imagePaperSize.Width, 96) * 0.001)
                    , p.LengthB / (Unit.PixToMm(imagePaperSize.Height, 96) * 0.001));
            }
            return view;
        }
        private List<PrintingZoneForReport> LoadPrintingZones(DefaultFilterSettings defaultFilter, MapParameters parameters)
        {
            List<PrintingZoneForReport> printingZones = GetDataFromDatabase(defaultFilter, parameters.ViewSettings);
            // Only ZoneOnly maps keep the stored page numbers; other kinds copy every zone with
            // PageNumber null, so ApplySorting orders all of them by the PrintingZoneIds list.
            if (parameters.MapKind == MapKind.ZoneOnly)
            {
                return printingZones;
            }
            return printingZones.Select(z => new PrintingZoneForReport(
                Id: z.Id, Parallelogram: z.Parallelogram, PageNumber: null)).ToList();
        }

        /// <summary>
        /// Cette méthode applique le filtre de tri sur la liste de zones d'impression reçue en paramètre,
        /// pour retourner la liste triée.
        /// </summary>
        /// <param name="zones">Liste des zones d'impressions à trier.</param>
        /// <param name="mapSettings">Les parametres de la vue d'impression.</param>
        /// <returns>La liste des zones d'impression dans le nouveau ordre.</returns>
        protected virtual List<PrintingZoneForReport> ApplySorting(List<PrintingZoneForReport> zones, MapViewSettings mapSettings)
        {
            if (zones is null)
            {
                return new List<PrintingZoneForReport>();
            }

            // The HashSet drops repeated ids, which keeps ToDictionary below from throwing on
            // duplicate keys.
            HashSet<Guid> idsSorted = new HashSet<Guid>();

            foreach (var id in mapSettings.PrintingZoneIds ?? new List<Guid>())
            {
                idsSorted.Add(id);
            }

            // ordre existant des zones avec pageNumber mais qui sont déjà triées par numéro de page
            var withPage = zones
                .Where(z => z.PageNumber.HasValue)
                .OrderBy(z => z.PageNumber)
                .ToList();

            // placer les zones sans pages à la fin du resultat
            var idsSortedToDictionary = idsSorted
                .Select((id, index) => (id, index))
                .ToDictionary(x => x.id, x => x.index);

            // Zones without a page follow their index in the id dictionary; unlisted zones get
            // int.MaxValue and come last in their incoming order, since OrderBy is stable.
            // Example: zones A, C(page 2), B, D(page 1), E with the dictionary giving B index 0
            // and A index 1 end as D, C, B, A, E.
            var noPageSorted = zones
                .Where(z => !z.PageNumber.HasValue)
                .OrderBy(z => idsSortedToDictionary.GetValueOrDefault(z.Id, int.MaxValue))
                .ToList();

            return withPage.Concat(noPageSorted).ToList();
        }

        /// <summary>
        /// Runs the built query in a DataAccessSession on Connect and Br, maps every row, and
        /// completes the session only while Br reports success; the list is returned either way.
        /// </summary>
        protected virtual List<PrintingZoneForReport> GetDataFromDatabase(DefaultFilterSettings defaultFilter, MapViewSettings mapSettings)
        {
            using (DataAccessSession<Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler> session = new DataAccessSession<Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler>(this.Connect, Br))
            {
                PrintingZoneQueryBuilder queryBuilder = CreatePrintingZoneQueryBuilder(defaultFilter, mapSettings);

                using (DataAccessCommand cmd = session.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(cmd.Parameters);

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        var printingZones = new List<PrintingZoneForReport>();
                        while (dataReader.Read())
                        {
                            // mapper la zone
                            PrintingZoneForReport printingZone = MapToPrintingZone(dataReader);
                            printingZones.Add(printingZone);
                        }

                        if (this.Br.IsSuccess)
                        {
                            session.Complete();
                        }

                        return printingZones;
                    }
                }
            }
        }

        private static PrintingZoneForReport MapToPrintingZone(DataAccessReaderResult dataReader)
        {
            // The bytes and SrsId are parsed by GeometryBase.FromWKB; the cast throws
            // InvalidCastException when the stored geometry is not a Parallelogram, and PageNumber
            // may be null.
            byte[] wkb = (byte[])dataReader["BellatroWKB"];
            string srsId = dataReader.GetStringValue("SrsId");
            Guid descriptionId = dataReader.GetGuidValue("Id");
            int? pageNumber = dataReader.GetNullableValue<int>("PageNumber");
            Parallelogram parallelogram = (Parallelogram)GeometryBase.FromWKB(wkb, srsId);

            return new PrintingZoneForReport(descriptionId, parallelogram, pageNumber);
        }

        private static PrintingZoneQueryBuilder CreatePrintingZoneQueryBuilder(DefaultFilterSettings defaultFilter, MapViewSettings mapSettings)
        {
            PrintingZoneQueryBuilder queryBuilder = new PrintingZoneQueryBuilder();
            queryBuilder.Fields.Add("PV.PrintingZone.Id",
                                          "PV.MapObject.BellatroWKB",
                                          "PV_System.SpatialReferenceSystem.SrsId",
                                          "PV.PrintingZone.PageNumber");


            // Zone Id is the only sorting field given; ApplySorting's stable ordering keeps the
            // arrival order among ties.
            queryBuilder.SortingFields.Add("PV.PrintingZone.Id");

            // Farm group and farm filters are set only when the default filter has them, while
            // sheet and zone ids are always passed on, even when null.
            if (defaultFilter.HaveFarmGroups)
            {
                queryBuilder.FarmGroupIds = defaultFilter.FarmGroupIds;
            }
            if (defaultFilter.HaveFarms)
            {
                queryBuilder.FarmIds = defaultFilter.FarmIds;
            }

            queryBuilder.SheetIds = mapSettings.PrintingZoneSheetIds;
            queryBuilder.Ids = mapSettings.PrintingZoneIds;
            queryBuilder.Build();
            return queryBuilder;
        }
    }
}
