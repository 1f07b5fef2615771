/*
 * Checks import rules that hold before any database is reached. These cover the argument checks of
 * the recognition queries, the early return on an empty plot list and the name check of an import.
 * They also cover how a foreign key violation of an unsubscription element is filed in a business
 * result, and the text of private query builders called by reflection. Further tests drive plot
 * recognition against map objects and the sowing-date correction of a plot. Reflection finds
 * private members by name, so renaming one makes GetMethod or GetField return null and the test
 * fail with a null reference.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Import;
using Xunit;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Rules of the import's recognitions and checks that hold before any database is reached.
/// </summary>
public class ImportRecognitionTests
{
    [Fact]
    public void Plot_recognition_of_an_empty_list_returns_it_at_once_and_a_missing_list_or_key_list_is_refused()
    {
        var plots = new List<PlotRecognition>();

        // An empty list returns before any query, handing back the same instance and a successful
        // result.
        var returned = new RecognitionDalService().PlotsRecognitionOrtho(plots, new List<string> { "VAR_PLOT_NAME" }, out BusinessResult br);

        Assert.Same(plots, returned);
        Assert.True(br.IsSuccess);
        // The same empty list with a null key list throws, so the key list is checked before the
        // empty-list return.
        Assert.Throws<ArgumentNullException>(() => new RecognitionDalService().PlotsRecognitionOrtho(plots, null, out _));
        Assert.Throws<ArgumentNullException>(() => RecognitionDalService.PreviousUndersownPlotsRecognitionOrtho(null, new List<string>()));
        Assert.Throws<ArgumentNullException>(() => RecognitionDalService.FarmLaborsRecognitionOrtho(new List<FarmLaborRecognition>(), null));
    }

    [Fact]
    public void Import_name_unicity_refuses_an_import_without_a_name_before_querying()
    {
        // A default ImportParameters has no name, and the check throws on it, so no query runs.
        Assert.Throws<ArgumentNullException>(() => BORuleService.CheckImportNameUnicity(new ImportParameters(), null));
    }

    [Fact]
    public void Unsubscription_element_foreign_keys_land_on_the_farm_or_harvest_year_of_the_element_or_else_on_the_result()
    {
        var handler = new SqlDataExceptionHandlerIEUnsubscriptionElement();
        var element = new IEUnsubscriptionElement();
        // Two violations named after the element's two foreign key constraints.
        var farm = new SqlBusinessViolation { ConstraintName = DatabaseConstraint.IEUnsubscriptionElement.FK_IEUnsubscriptionElement_Farm_FarmId };
        var year = new SqlBusinessViolation { ConstraintName = DatabaseConstraint.IEUnsubscriptionElement.FK_IEUnsubscriptionElement_HarvestYear_HarvestYearId };

        var withEntity = new BusinessResult();
        // One result collects both violations, one for each property.
        handler.ForeignKeyAnalysis(farm, element, withEntity);
        handler.ForeignKeyAnalysis(year, element, withEntity);
        var withoutEntity = new BusinessResult();
        // Without an element, the violation is filed on the result itself, not on an entity.
        handler.ForeignKeyAnalysis(farm, null, withoutEntity);
        var other = new BusinessResult();
        // A constraint name the handler does not know leaves the result untouched.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Other" }, element, other);

        // Violations are keyed first by entity, then by property name.
        Assert.Single(withEntity.EntitiesRef[element].PropertiesRef["FarmId"].Violations);
        Assert.Single(withEntity.EntitiesRef[element].PropertiesRef["HarvestYearId"].Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutEntity.Violations).ErrorKind);
        // IsSuccess stays true, so an unknown constraint is not reported by this handler.
        Assert.True(other.IsSuccess);
    }

    [Fact]
    public void Seed_supply_query_on_code_and_botanical_species_joins_the_harvest_table_its_species_filter_reads()
    {
        // The builder is private and static; its arguments are the domain id, the supply and the
        // key list.
        var build = typeof(RecognitionDalService).GetMethod("ComputeQuerySupplyWithKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // A seed supply with both a code and a botanical species, matching the two keys passed
        // below.
        var seed = new SupplyRecognition { SupplyCategory = (int)Lanlavik.PV.Common.Supply.SupplyCategories.Seed, Code = "GNIS-42", BotanicalSpeciesId = 7 };

        string query = (string)build.Invoke(null, new object[] { Guid.Empty, seed, new List<string> { "VAR_SUPPLY_CODE", "VAR_BOTANICALSPECIES_ID" } });

        Assert.Contains("AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId", query);
        // The species condition names PV.Harvest, which is only in scope through this INNER JOIN.
        Assert.Contains("INNER JOIN PV.Harvest ", query);
    }

    [Fact]
    public void Fertilizer_query_on_the_recognition_id_keeps_both_id_matches_inside_the_domain_filter()
    {
        var build = typeof(RecognitionDalService).GetMethod("ComputeFertilizerRecognitionQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var fertilizer = new FertilizerRecognition { FertilizerRecognitionId = Guid.NewGuid() };

        // The arguments are a key list holding only the recognition id key, the domain id, the
        // fertilizer and false.
        string query = (string)build.Invoke(null, new object[] { new List<string> { KeyListEDI.VAR_FERTILIZER_RECOGNITIONID }, Guid.Empty, fertilizer, false });

        // No OR may stand outside parentheses, or it would bypass "DomainId = @DomainId".
        int depth = 0;
        // Tracks parenthesis depth character by character; an " OR " found at depth zero fails the
        // test and prints the query. For example, "A AND (B OR C)" passes, since its OR is at
        // depth 1, while "A AND B OR C" fails, since there C alone would match rows of any domain.
        for (int i = 0; i < query.Length; i++)
        {
            depth += query[i] == '(' ? 1 : query[i] == ')' ? -1 : 0;
            Assert.False(depth == 0 && string.CompareOrdinal(query, i, " OR ", 0, 4) == 0, query);
        }
        // The domain condition is written straight after WHERE.
        Assert.Contains("WHERE PV.FertilizerDataSet.DomainId = @DomainId", query);
    }

    [Fact]
    public void Plots_given_a_map_object_column_are_recognised_as_the_business_object_of_the_map_object_of_their_label()
    {
        Guid plotId = Guid.NewGuid();
        // This label differs only in letter case from the first map object's label.
        var found = new PlotRecognition { AssociationLabel = "North field" };
        var missing = new PlotRecognition { AssociationLabel = "South field" };
        var mapObjects = new List<MapObjectRecognition>
        {
            new MapObjectRecognition { AssociationLabel = "north FIELD", BusinessId = plotId },
            new MapObjectRecognition { AssociationLabel = "South field" },
        };

        // After the key list come the domain id, two false flags and null.
        var plots = new RecognitionService().RecognizePlots(new List<PlotRecognition> { found, missing }, mapObjects,
            new List<string> { "VAR_MAPOBJECT" }, Guid.Empty, false, false, null, out BusinessResult br);

        Assert.True(br.IsSuccess);
        Assert.Equal(2, plots.Count);
        // Labels match regardless of case, and the plot takes the BusinessId of the matched map
        // object.
        Assert.Equal(plotId, found.PlotId);
        Assert.Equal(RecognitionState.Validated, found.State);
        // The second map object matches by label but has no BusinessId, so the plot gets no id and
        // stays PartialValidated, yet it is still returned.
        Assert.Null(missing.PlotId);
        Assert.Equal(RecognitionState.PartialValidated, missing.State);
    }

    [Fact]
    public void A_field_crop_plot_sown_after_its_harvest_without_an_estimated_sowing_date_moves_its_sowing_back_a_year()
    {
        var harvestYearId = Guid.NewGuid();
        // Kind id 1, with a sowing date two months after the harvesting date in the same year and
        // no estimated sowing date.
        var plot = new Lanlavik.PV.Common.Parcels.Plot.Plot
        {
            PlotCrop = new Lanlavik.PV.Common.Parcels.Plot.PlotCrop { PVPlotKindId = 1, SowingDate = new DateTime(2024, 10, 1), HarvestingDate = new DateTime(2024, 7, 31) },
        };
        plot.PlotDescription.HarvestYearId = harvestYearId;
        var service = new ImportService();
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // UpdateDatePlot looks up the harvest year number in this private dictionary, so it is
        // filled first; here the plot's year id maps to 2024.
        typeof(ImportService).GetField("_dicHarvestYear", flags).SetValue(service, new Dictionary<Guid, int> { { harvestYearId, 2024 } });

        // The same plot is passed as both arguments.
        typeof(ImportService).GetMethod("UpdateDatePlot", flags).Invoke(service, new object[] { plot, plot });

        // The sowing date moves back exactly one year, keeping month and day, so it now lies
        // before the harvesting date; EstimatedSowingDate stays null.
        Assert.Equal(new DateTime(2023, 10, 1), plot.PlotCrop.SowingDate);
        Assert.Null(plot.PlotCrop.EstimatedSowingDate);
    }
}
