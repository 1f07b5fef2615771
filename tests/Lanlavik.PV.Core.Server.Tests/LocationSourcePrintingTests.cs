/*
 * Checks five services through their answers alone, with no database. Each test builds its input
 * in memory and calls one member. It then asserts on the returned value, the out BusinessResult or
 * the exception thrown. The private query builder is reached through reflection, so renaming it or
 * changing its signature fails the test at run time, not at compile time. The tests share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Source;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Jobs of the location, source, printing and lookup services that run without SQL Server: the location loads that answer
/// an empty request without a query, the source lookup's query as it depends on its filter, file names made safe for the
/// printed documents, the table metadata the document sync checks against, and the loading lists' entities.
/// </summary>
public class LocationSourcePrintingTests
{
    [Fact]
    public void Location_loads_answer_an_empty_id_list_with_an_empty_collection_and_refuse_a_missing_filter()
    {
        var service = new LoadLocationService();

        // Every filter carries an empty IdsToLoad set. The expected empty collection and
        // successful result show that an empty set means "load nothing", not "load everything".
        var cities = service.LoadCities(new CityFilter { LoadingLevel = LoadingLevel.LoadedInCollection, DataKinds = DataKinds.Maps, IdsToLoad = new HashSet<Guid>() }, out BusinessResult citiesResult);
        var regions = service.LoadRegionsLevel1(new RegionLevel1Filter { LoadingLevel = LoadingLevel.InitializedInCollection, IdsToLoad = new HashSet<string>() }, out BusinessResult regionsResult);
        var countries = service.LoadCountries(new CountryFilter { LoadingLevel = LoadingLevel.LoadedInCollection, IdsToLoad = new HashSet<string>() }, out BusinessResult countriesResult);

        Assert.Empty(cities);
        Assert.True(citiesResult.IsSuccess);
        Assert.Empty(regions);
        Assert.True(regionsResult.IsSuccess);
        Assert.Empty(countries);
        Assert.True(countriesResult.IsSuccess);
        // ThrowsAny accepts any ArgumentException subtype, so a null filter may surface as
        // ArgumentNullException. The CountryFilter on the next line has a loading level but no
        // IdsToLoad at all, and it is refused rather than taken as empty.
        Assert.ThrowsAny<ArgumentException>(() => service.LoadCities(null, out _));
        Assert.ThrowsAny<ArgumentException>(() => service.LoadCountries(new CountryFilter { LoadingLevel = LoadingLevel.LoadedInCollection }, out _));
    }

    [Fact]
    public void Source_lookup_query_leaves_out_the_software_trackers_and_filters_by_kind_and_code_only_when_asked()
    {
        // The method is looked up as non-public and static. If it is renamed or becomes an
        // instance method, GetMethod returns null and the Invoke calls below throw
        // NullReferenceException.
        var build = typeof(SourceDAL).GetMethod("BuildLookupQuery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        // The argument array holds one null element, so the builder gets a null filter. The query
        // still excludes the software trackers but adds no kind or code condition.
        string all = (string)build.Invoke(null, new object[] { null });
        string byKindAndCode = (string)build.Invoke(null, new object[] { new LookupSourceFilter { SourceKind = SourceKind.SoftwareTracker, Code = "GPS" } });
        // SourceKind.Unknown and an empty Code both count as not asked, so neither the kind
        // parameter nor the code parameter reaches the query.
        string unknownKind = (string)build.Invoke(null, new object[] { new LookupSourceFilter { SourceKind = SourceKind.Unknown, Code = "" } });

        Assert.Contains("FROM PV_System.Source S", all);
        Assert.Contains("S.SourceKindId <> @SoftwareTracker", all);
        Assert.DoesNotContain("@SourceKindId", all);
        Assert.Contains("AND S.SourceKindId = @SourceKindId", byKindAndCode);
        Assert.Contains("AND S.Code = @Code", byKindAndCode);
        Assert.DoesNotContain("@Code", unknownKind);
        Assert.DoesNotContain("@SourceKindId", unknownKind);
    }

    [Fact]
    public void FormatRule_makes_document_names_fit_for_a_file_and_takes_accents_off()
    {
        // Each of the characters / : * ? becomes one underscore, so "Bilan/2024:ferme*A?B" gives
        // "Bilan_2024_ferme_A_B". Spaces and the dot, as in "Plain name.pdf" below, are kept.
        Assert.Equal("Bilan_2024_ferme_A_B", FormatRule.SanitizeFileName("Bilan/2024:ferme*A?B"));
        Assert.Equal("a_b_c_d", FormatRule.SanitizeFileName("a<b>c|d"));
        Assert.Equal("Plain name.pdf", FormatRule.SanitizeFileName("Plain name.pdf"));
        Assert.Null(FormatRule.SanitizeFileName(null));
        // é, è and ç lose their accents, while the base letters and the spaces stay in place.
        Assert.Equal("Ble creme ca", FormatRule.RemoveDiacritics("Blé crème ça"));
        Assert.Null(FormatRule.RemoveDiacritics(null));
    }

    [Fact]
    public void TableMetaData_names_the_PV_table_and_the_marked_key_or_Id()
    {
        TableMetaData visibility = TableMetaData.Create<DocumentVisibility>();
        TableMetaData document = TableMetaData.Create<Lanlavik.PV.Common.Printing.Document.Document>();

        Assert.Equal("PV.DocumentVisibility", visibility.TableName);
        // DocumentVisibility's key is DocumentTaskPVId, while Document below falls back to Id.
        // Assert.Single also proves each table has exactly one key field.
        Assert.Equal("DocumentTaskPVId", Assert.Single(visibility.PrimaryKeyDefinitions).DataBaseFieldName);
        Assert.Equal("PV.Document", document.TableName);
        Assert.Equal("Id", Assert.Single(document.PrimaryKeyDefinitions).DataBaseFieldName);
        // Create(null) binds to the non-generic overload, and a null type is refused with
        // ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => TableMetaData.Create(null));
    }

    [Fact]
    public void LookupEntityCollection_takes_the_items_of_any_list_and_none_of_a_missing_one()
    {
        // The ArrayList mixes a string and an int, and the collection keeps both in list order.
        var fromList = new LookupEntityCollection(new System.Collections.ArrayList { "a", 1 });
        // A null list gives an empty collection instead of an exception.
        var fromNull = new LookupEntityCollection(null);
        var loading = new LookupLoadingEntity { Filter = new LookupSourceFilter(), Entities = fromList };

        Assert.Equal(new object[] { "a", 1 }, fromList);
        Assert.Empty(fromNull);
        Assert.IsType<LookupSourceFilter>(loading.Filter);
    }
}
