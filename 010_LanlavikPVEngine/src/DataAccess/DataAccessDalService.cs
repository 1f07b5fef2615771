using IW.Data.MWC;
using System;

using PV.Common.Entities.PreCultureKind;
using PV.Common.Entities.XML;
using PV.Common.Rules;
using PV.Common.Rules.UserAreaRight;
using PV.Common.Services;
using PV.Core.Rules;
using PV.Core.Rules.Integration;
using PV.Engine.Contracts;
using PV.Engine.Entities.Filters;
using PV.Engine.Entities.Resources;
using PV.Engine.Entities.Resources.EnrEelRequests;
using PV.Engine.Entities.Resources.Integrations.NaturaSyst;
using PV.Engine.Entities.Resources.Integrations.NaturaSyst.InputData;
using PV.Engine.Entities.Resources.Stocks;
using PV.Engine.Entities.TableEntries;
using PV.Engine.Entities.TableEntries.Dictionnaries;
using PV.Engine.Entities.TableEntries.Dictionnaries.DecisionTreeElements;
using PV.Engine.Entities.TableEntries.Dictionnaries.Products;
using PV.Engine.Entities.TableEntries.Dictionnaries.TrackingCards;
using PV.Engine.Entities.TableEntries.Dictionnaries.Users;
using PV.Engine.Entities.TableEntries.PlanningCultures;
using PV.Engine.Entities.TableEntries.PlanningCultures.ActualYears.ActualEelRequests;
using PV.Engine.Entities.TableEntries.PlanningCultures.ActualYears.ActualEelRequests.ActualFunctionCards;
using PV.Engine.Entities.TableEntries.Plots;
using PV.Engine.Entities.TableEntries.Prices;
using PV.Engine.Entities.TableEntries.Supplies;
using PV.Engine.Entities.TableEntries.TillagePracticeArea;
using PV.Common.Entities.RighToUse;
using PV.Engine.Contracts.ServiceContracts;
using IW.GOLDEngine;
using System.Net.Http.Headers;
using PV.Common.Entities.TableEntries.Stocks.ActualStockMovements;
using static PV.Core.Rules.SupplyEntryRule;
using System.Security.Principal;
using PV.Common.Entities.Cultures;
using PV.Common.Entities.Stocks;
using PV.Common.Entities.ActualEvents;
using PV.Common.Entities.ActualEvents.Seeding;
using PV.Common.Entities.ActualEvents.Amendment;
using PV.Common.Entities.ActualEvents.Planting;
using PV.Common.Entities.PluriAnnual;
using PV.Common.Entities.Dictionnaries.DecisionTreeElements;
using PV.Common.Rules.DecisionTree;
using PV.Engine.Entities.TableEntries.Dictionnaries.DecisionTreeElements.DecisionTreeElements;
using PV.Common.Entities.WeatherData;
using PV.Engine.Entities.TableEntries.Dictionnaries.DecisionTreeElements.DecisionTreeElements.DataSearch;
using IW.ServiceModel;
using PV.Common.Entities.Soils.Analyses;
using IW.GOLDEngine.Bean;
using PV.Common.Entities.PreCultureKind.UserEntries;
using PV.Common.Entities.Plots;
using PV.Engine.Entities.TableEntries.Mapping;
using PV.Engine.Entities.TableEntries.Dictionnaries.Conversion;
using PV.Engine.Entities.TableEntries.Cultures;
using PV.Common.Entities.Dictionnaries.Observation;
using PV.Common.Entities.TableEntries.CalculOptionKind;
using PV.Common.Entities.TableEntries.CalculOptionKind.Rules;
using PV.Common.Entities;
using PV.Common.Entities.TableEntries;
using PV.Common.Entities.Dictionnaries.MapLayer;
using PV.Common.Entities.TableEntries.Service;
using PV.Engine.Entities.TableEntries.TeamCrop;
using Lanlavik.PV.Engine.DataAccess.DataAccess.Integration;
using Lanlavik.PV.Engine.DataAccess.Core.Tables.TransactionalTables;
using PV.Common.Entities.Restitution.Reporting;
using PV.Engine.Entities.TableEntries.Observations;
using Lanlavik.PV.Engine.DataAccess.Core.Tables.ReferentialTables;
using PV.Engine.Entities.TableEntries.Dictionnaries.Employes;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {

        /// <summary>
        /// Name of the field that holds the supply batch number list. It is exposed as a static
        /// property, so callers can read it without a DataAccessDalService instance.
        /// </summary>
        static public string BatchNumberListField
        {
            // The getter returns a fixed literal, so every read gives the same string. Renaming it
            // means every place that stores or looks up this field name must change with it, or
            // lookups under the old name will no longer match.
            get { return "PARC_APPRO_LISTE_NUMEROS_LOT"; }
        }
        /// <summary>
        /// Name of the batch number list item on a supply entry. It is kept apart from
        /// BatchNumberListField, and the two strings differ only by the PARC_APPRO_ prefix, so
        /// changing one does not change the other. Each must match the name its own reader expects.
        /// </summary>
        static public string BatchNumberListItemSupplyEntry
        {
            // Same rule as the field name above: this literal is the only definition here, so any
            // renaming has to happen in this one place.
            get { return "LISTE_NUMEROS_LOT"; }
        }

        /// <summary>
        /// sous-requete pour les le champ "Type de couvert"
        /// </summary>
        private const string _coverKindIdsSubQuery = " STUFF((\r\n" +
                                                     "            SELECT ',' + CAST(CK.Code AS varchar(10))\r\n" +
                                                     "            FROM PV.CuadernoPlot_CoverKind CP_CK\r\n" +
                                                     "\t\t    JOIN PV_System.CoverKind CK ON CK.Id = CP_CK.CoverKindId\r\n" +
                                                     "            WHERE CP_CK.PlotId = PV.Plot.Id\r\n" +
                                                     "            FOR XML PATH(''), TYPE).value('.', 'varchar(40)'), 1, 1, '') ";

    }
}
