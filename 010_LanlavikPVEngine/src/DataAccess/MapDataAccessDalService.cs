/*
 * Reads map-printing data from the database and turns it into report rows. LoadMapPrintingData
 * drives the work: it takes the main sheet's default filter, looks up the harvest year, farm names
 * and company header logo through private queries, builds the page list in GetPages, and
 * serializes each page to XML in its own stream. Each query method opens a fresh DataAccessSession
 * over the shared Connect and Br, and calls Complete only when Br.IsSuccess is true, so both
 * properties must be set before any call. GetSheetId, GetDocumentKind and GetTechnicianName are
 * standalone lookups built the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.Map;
using Lanlavik.PV.Engine.Printing.PrintingZones;

namespace Lanlavik.PV.Engine.DataAccess
{
    public class MapDataAccessDalService
    {
        /// <summary>
        /// Connection given to every DataAccessSession and to PrintingZonesLoader; it has to be
        /// assigned before any query method runs.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Shared business result passed to every session and to PrintingZonesLoader; its
        /// IsSuccess, checked after each query, decides whether the session is completed.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Returns the Id of the sheet whose business kind has the given kind, or Guid.Empty when
        /// no sheet matches.
        /// </summary>
        public Guid GetSheetId(SheetBusinessKindKind sheetKind)
        {
            var result = Guid.Empty;
            const string queryString = @"
SELECT PV.Sheet.Id
FROM PV.Sheet
    INNER JOIN PV.SheetBusinessKind ON (
        PV.SheetBusinessKind.Id = PV.Sheet.SheetBusinessKindId 
        AND PV.SheetBusinessKind.DomainId = PV.Sheet.DomainId)
WHERE
    PV.Sheet.DomainId = @DomainId 
    AND PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId";

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    // The lookup uses the Lanlavik domain rather than the current domain, which
                    // the single-domain queries further down use.
                    command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@SheetBusinessKindKindId", (int)sheetKind);

                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read; the query has no ORDER BY, so if several
                        // sheets match, which Id comes back is not fixed.
                        if (reader.Read())
                        {
                            result = reader.GetGuidValue("Id");
                        }
                    }

                    // Complete is skipped when Br reports a failure, but the method still returns
                    // whatever value was read, or Guid.Empty.
                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        public DocumentKinds GetDocumentKind(Guid documentId)
        {
            // Unknown is returned when the document is not found in either domain.
            var result = DocumentKinds.Unknown;
            const string queryString = @"
SELECT PV.Document.DocumentKindId
FROM PV.Document
WHERE
    PV.Document.DomainId IN (@LanlavikDomainId, @DomainId)
    AND PV.Document.Id = @DocumentId
";

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    // Both domain ids are bound, so a document stored in either the current domain
                    // or the Lanlavik domain is found.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@DocumentId", documentId);

                    using (var reader = command.ExecuteReader())
                    {
                        // If the same Id exists in both domains, only the first row is used, and
                        // without ORDER BY its domain is not fixed.
                        if (reader.Read())
                        {
                            result = (DocumentKinds)reader.GetValue<int>("DocumentKindId");
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        public string GetTechnicianName(Guid thirdId)
        {
            var result = string.Empty;
            // An empty id returns the empty string at once, and no session or query is opened.
            if (thirdId == Guid.Empty)
            {
                return result;
            }

            const string queryString = @"
SELECT PV.Third.Name, PV.Third.FirstName
FROM PV.Third
WHERE
    PV.Third.DomainId = @DomainId 
    AND PV.Third.Id = @ThirdId
";

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@ThirdId", thirdId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var name = reader.GetValue("Name", string.Empty);
                            var firstName = reader.GetValue("FirstName", string.Empty);

                            // Name comes before FirstName, separated by one space: Name "A" and
                            // FirstName "B" give "A B". If both are null, the string.Empty
                            // defaults give a single space rather than an empty string.
                            result = string.Format(CultureInfo.InvariantCulture, "{0} {1}", name, firstName);
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return result;
        }

        private int GetHarvestYear(Guid harvestYearId)
        {
            // -1 marks "no matching harvest year row". LoadMapPrintingData uses 0 instead when the
            // parameters carry no harvest year, so a report can receive either value.
            var result = -1;
            const string queryString = @"
SELECT PV.HarvestYear.YearId
FROM PV.HarvestYear
WHERE 
    PV.HarvestYear.DomainId = @DomainId 
    AND PV.HarvestYear.Id = @Id
";

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", harvestYearId);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = reader.GetValue<int>("YearId");
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        private List<string> GetFarmNames(DefaultFilterSettings filter)
        {
            var result = new List<string>();

            // The query is a variable rather than a const because the optional filter clauses
            // below are appended to it.
            var queryString = @"
SELECT PV.Third.Name
FROM PV.Farm
   INNER JOIN PV.Third ON PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id
WHERE PV.Farm.DomainId = @DomainId
";
            var parameters = new List<Microsoft.Data.SqlClient.SqlParameter>();

            // A null FarmIds list means no farm restriction. A non-null but empty list becomes an
            // empty table parameter, and the IN then matches no farm at all.
            if (filter.FarmIds != null)
            {
                queryString += "\n AND PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
            }
            // When both filters are present they are combined with AND, so a farm must satisfy
            // both lists.
            if (filter.FarmGroupIds != null)
            {
                queryString += "\n AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
            }

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Table parameters are built before the session exists and are attached here,
                    // after @DomainId, which the base query always needs.
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each matching farm adds one entry, so two farms with the same third
                            // name produce duplicates; a null name becomes the empty string.
                            result.Add(reader.GetValue<string>("Name", string.Empty));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        private List<KeyValuePair<string, byte[]>> GetCompanyHeaderLogo(DefaultFilterSettings filter)
        {
            var result = new List<KeyValuePair<string, byte[]>>();

            // Each farm's group company supplies the logo name and image; isnull falls back to the
            // domain's company with CompanyKindId 2 when the group has none. DISTINCT collapses
            // farms that resolve to the same pair, so many farms under one company yield one row.
            var queryString = @"
SELECT DISTINCT
   isnull(FarmCompany.HeaderPageLogoName, FarmParentCompany.HeaderPageLogoName) AS Name,
   isnull(FarmCompany.HeaderPageLogo, FarmParentCompany.HeaderPageLogo) AS Logo
FROM PV.Farm 
   INNER JOIN PV.FarmGroup ON (PV.Farm.DomainId = PV.FarmGroup.DomainId AND  PV.FarmGroup.Id = PV.Farm.FarmGroupId) 
      LEFT OUTER JOIN PV.Company FarmCompany ON (FarmCompany.CompanyId = PV.FarmGroup.CompanyId AND FarmCompany.DomainId = PV.FarmGroup.DomainId)
      LEFT OUTER JOIN PV.Company FarmParentCompany ON (FarmParentCompany.DomainId = PV.FarmGroup.DomainId AND FarmParentCompany.CompanyKindId = 2)
WHERE
   PV.Farm.DomainId = @DomainId 
";
            var parameters = new List<Microsoft.Data.SqlClient.SqlParameter>();

            if (filter.FarmIds != null)
            {
                queryString += "\n AND PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
            }
            if (filter.FarmGroupIds != null)
            {
                queryString += "\n AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
            }

            using (var dataAccessSession = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(queryString))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The name and the image bytes are read through SqlQueryService
                            // helpers and kept together as one key/value pair per distinct
                            // company.
                            var companyName = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            var companyLogo = SqlQueryService.GetSqlBytesFromDataReader(reader, "Logo");
                            result.Add(new KeyValuePair<string, byte[]>(companyName, companyLogo));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the single page for the print-screen grip, a plain ClientView on the active
        /// sheet.
        /// </summary>
        private static ClientMap GetPrintScreenPage(MapViewSettings mapSettings, Guid activeSheetId)
        {
            var page = new ClientMap
            {
                ActiveSheetId = activeSheetId
            };

            var view = new ClientView();
            // Scale is copied only for an absolute scale kind; otherwise the view keeps the value
            // it was constructed with.
            if (mapSettings.ScaleKind == ScaleKind.Absolute)
            {
                view.Scale = mapSettings.Scale;
            }

            page.View = view;

            return page;
        }

        /// <summary>
        /// Load the Map printing data from parameters.
        /// </summary>
        /// <param name="parameters">The parameters</param>
        /// <param name="imagePaperSize">The image size.</param>
        /// <returns>A DataReaderWrapper.</returns>
        public DataReaderWrapper LoadMapPrintingData(MapParameters parameters, Size imagePaperSize)
        {
            // The map kind selects the main sheet kind, and that sheet's default filter drives
            // every lookup below. First throws InvalidOperationException when no sheet in
            // parameters.Sheets has that kind.
            var mainSheetKind = MapHelper.GetSheetBusinessKindKind(parameters.MapKind);
            var defaultFilterSettings = parameters.Sheets.First(item => item.Kind == mainSheetKind).Filter.DefaultFilterSettings;
            // Without a harvest year, 0 goes into the CARTE_CAMPAGNE column and no query runs.
            var harvestYear = parameters.HasHarvestYear ? GetHarvestYear(defaultFilterSettings.HarvestYearId) : 0;

            var farmNames = GetFarmNames(defaultFilterSettings);
            // A farm name is printed only when exactly one farm matches: one match gives that
            // name, while zero or two matches give an empty string.
            var farmName = farmNames.Count == 1 ? farmNames[0] : string.Empty;

            var companyHeaderLogo = GetCompanyHeaderLogo(defaultFilterSettings);
            // The same one-row rule applies to the company: three farms sharing a company give one
            // DISTINCT row and fill both fields, but two different companies leave the name empty
            // and the logo null.
            var companyName = companyHeaderLogo.Count == 1 ? companyHeaderLogo[0].Key : string.Empty;
            var companyLogo = companyHeaderLogo.Count == 1 ? companyHeaderLogo[0].Value : null;

            var pages = GetPages(parameters, imagePaperSize);

            var resultData = new List<object[]>();

            // Computed once over all pages, so every row carries the same flag, true as soon as
            // any page has a page number.
            bool hasPageNumber = pages.Any(p => p.PageNumber.HasValue);

            foreach (var page in pages)
            {
                // Each page gets its own stream, which is placed in the row for the CARTE_IMAGE
                // column.
                var stream = new MemoryStream();
                ClientMapXmlSerializer.Write(stream, page);

                // Element order must match the column list passed to DataReaderWrapper below: farm
                // name, harvest year, logo, company name, scale, image, pagination flag, page
                // number. The farm, year and company values are the same on every row.
                resultData.Add(new[]
                {
                    (object)farmName,
                    harvestYear,
                    companyLogo,
                    companyName,
                    10000.0,
                    stream,
                    hasPageNumber,
                    page.PageNumber,
                });
            }

            return new DataReaderWrapper(
                resultData,
                new List<DataReaderColumn>
                {
                    new DataReaderColumn("CARTE_EXPLOIT_NOM", typeof(string)),
                    new DataReaderColumn("CARTE_CAMPAGNE", typeof(int)),
                    new DataReaderColumn("CARTE_LOGO_ENTETE_DE_PAGE_SOCIETE", typeof(byte[])),
                    new DataReaderColumn("CARTE_NOM_ENTETE_DE_PAGE_SOCIETE", typeof(string)),
                    new DataReaderColumn("CARTE_ECHELLE", typeof(double)),
                    new DataReaderColumn("CARTE_IMAGE", typeof(Stream)),
                    new DataReaderColumn("CARTE_ZONE_IMPRESSION_PAGINATION_CUSTOM", typeof(bool)),
                    new DataReaderColumn("CARTE_ZONE_IMPRESSION_NUMERO_PAGE", typeof(int?)),
                });
        }

        /// <summary>
        /// Chooses how pages are produced from the grip kind and then applies the paper size to
        /// every page.
        /// </summary>
        private List<ClientMap> GetPages(MapParameters parameters, Size imagePaperSize)
        {
            List<ClientMap> result;
            switch (parameters.ViewSettings.MapGripKind)
            {
                case MapGripKind.PrintScreen:
                    // Print screen produces exactly one page, and the single page built here is
                    // turned into the result list.
                    result = GetPrintScreenPage(parameters.ViewSettings, parameters.ActiveSheetId).Yield().ToList();
                    break;
                case MapGripKind.AllMarkers:
                    // All-markers also produces exactly one page, zoomed on the active sheet.
                    result = GetAllObjectsPage(parameters, parameters.ActiveSheetId).Yield().ToList();
                    break;
                case MapGripKind.PrintingZone:

                    // Printing zones are resolved again from the main sheet's default filter, the
                    // same way LoadMapPrintingData does it.
                    var mainSheetKind = MapHelper.GetSheetBusinessKindKind(parameters.MapKind);
                    var defaultFilterSettings = parameters.Sheets.First(item => item.Kind == mainSheetKind).Filter
                        .DefaultFilterSettings;

                    // The loader receives the same Connect and Br, so its queries share the
                    // connection and the success state used here.
                    var loader = new PrintingZonesLoader(Connect, Br);

                    result = loader.GetPrintingZonePages(defaultFilterSettings, parameters, imagePaperSize);

                    break;
                default:
                    // Any grip kind other than these three fails with NotSupportedException before
                    // any page is sized.
                    throw new NotSupportedException();
            }

            // DeviceSize is assigned after the switch, so every branch, including the zone
            // loader's pages, ends up with the caller's paper size.
            foreach (var page in result)
            {
                page.DeviceSize = imagePaperSize;
            }

            return result;
        }

        /// <summary>
        /// Builds the one page for the all-markers grip, using a ZoomOn view instead of a plain
        /// ClientView.
        /// </summary>
        private static ClientMap GetAllObjectsPage(MapParameters parameters, Guid activeSheetId)
        {
            var page = new ClientMap();
            page.ActiveSheetId = activeSheetId;

            // The ZoomOn view gets an empty MapObjectIds list and the active sheet as its SheetId,
            // and it is assigned to page.View before the scale is set.
            var zoomOn = new ZoomOn();
            zoomOn.MapObjectIds = new List<Guid>();
            zoomOn.SheetId = page.ActiveSheetId;
            page.View = zoomOn;

            // As on the print-screen page, a scale is set only when the scale kind is absolute.
            if (parameters.ViewSettings.ScaleKind == ScaleKind.Absolute)
            {
                zoomOn.Scale = parameters.ViewSettings.Scale;
            }

            return page;
        }
    }
}
