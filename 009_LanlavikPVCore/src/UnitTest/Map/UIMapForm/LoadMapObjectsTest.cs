/*
 * Times how the map streaming service loads and streams the map objects of one sheet.
 * TestInitialize picks a sheet id from the fixed table according to the current user id. It then
 * queries PV.MapObject directly to collect the ids of that sheet's objects into _idMapObjects.
 * LoadMapObjects places those ids in a plot filter's map filter and calls IMapStreamingService
 * with the filter and the sheet id. It deserializes objects from the returned stream until
 * Deserialize yields null and traces two timings. An exception in either step becomes Assert.Fail,
 * with a message that says whether initialization or loading failed.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace Lanlavik.PV.Core.UnitTest.Map.UIMapForm
{
    /// <summary>
    /// Classe de test du chargement des objets graphiques.
    /// </summary>
    [TestClass]
    public class LoadMapObjectsTest : UnitTestPVBase
    {
        #region Variables membres

        /// <summary>
        /// Identifiants des objets cartographiques à charger
        /// </summary>
        List<Guid> _idMapObjects;

        /// <summary>
        /// Identifiant de la fiche associée
        /// </summary>
        Guid _sheetId;

        /// <summary>
        /// Tous les identifiants des fiches de test par domaine
        /// </summary>
        readonly Guid[] _idSheetDomain = new Guid[]
        {
new Guid("AEAE88C1-BF26-4DE8-B288-57920B13F07C"),
new Guid("618C17AF-3575-49C1-A091-506DF9336CC9"),
new Guid("B31109D1-BFBE-451E-AC0B-0B4FF1B7C334"),
new Guid("9ED7A794-A7BF-4836-9CFB-C61B8A788493"),
new Guid("5392571A-E555-44D2-BA2E-D88331F5C520"),
new Guid("AD34EDD7-DD09-4A92-92FE-9265A3C662CA"),
new Guid("8C70FF32-8726-45A8-A1A5-710059369ADD"),
new Guid("973E48F7-0760-4F35-A48C-CE8E6F88911F"),
new Guid("8464D96B-0761-4A4B-907C-6D0E9E016D9B"),
new Guid("31AFC5D1-3521-4ED0-A93C-D53544D24E8D"),
new Guid("01657B3C-6BEE-4762-8D38-84460A55A2C6"),
new Guid("A60BEC36-7104-422A-8E9B-C68947B3BFB2"),
new Guid("F3D75EC3-D6DE-493E-9E2D-6A201244A294"),
new Guid("667EDA46-DAB1-46A6-B200-4126AB86BCCB"),
new Guid("1C932F6F-1FBE-4463-80EC-8432A1C6DC29"),
new Guid("AADDCE85-4337-42CB-8E0A-3565502965CF"),
new Guid("9095D009-F16F-47F1-982C-D802B13901FE"),
new Guid("50DD14A5-679D-4E37-83B5-3AD7B714481C"),
new Guid("772FD0F6-07B9-4F80-A5DC-53CF28F39AC2"),
new Guid("E3ADC3D4-A28C-4A5A-8503-CAF0BD8079B0"),
new Guid("D233467F-AB68-4FBD-AB23-D505E4D07C86"),
new Guid("9EA997EA-5ECC-4F78-82CC-7DC147DD5687"),
new Guid("897C48A4-4CE4-4480-8A00-21D9F2DDFD76"),
new Guid("0A02FCE9-4B68-4A81-B20E-D3F451DD7D00"),
new Guid("B0AFC978-D3F7-43DC-8207-CFCC2A70F560"),
new Guid("2B73DA2D-57DF-49B0-B7FE-6FEA41E65A66"),
new Guid("03F4E767-5242-4218-B896-2F173D8A4B2F"),
new Guid("AD01A346-3C5B-4EEB-9A5A-8BCBD382F03A"),
new Guid("D2751710-CE95-41FB-B12A-0D6BDAE2744A"),
new Guid("D0A1D55D-9B67-423F-885A-1DBC37C45B2C"),
new Guid("FEE35766-4BA8-49E9-8698-C3A7FF158DF6"),
new Guid("AFF77D66-6775-49C8-A9A1-A39A46139128"),
new Guid("31B6E562-7D39-4AEA-9C5F-6B59F0CECFC1"),
new Guid("E5CF2B9A-C63A-4943-BC0A-5B15376D3771"),
new Guid("AE5A8507-9D1C-419D-B8DC-35BCAF7D3402"),
new Guid("6763F1EC-0591-4098-B75F-8D73B607FA3B"),
new Guid("40345F47-6163-4A12-8A83-008BB48619BB"),
new Guid("EA189AA2-AFE9-4132-92B1-F342971AC4F9"),
new Guid("35A3C028-0828-449E-835D-9611B24C8516"),
new Guid("C20C7BA0-7C8D-4838-95AE-276C0B9CBB66"),
new Guid("07580749-D247-4535-82A0-D23549D9FCBF"),
new Guid("AC3AE379-5F04-4E3C-AA12-B37D9184C8C0"),
new Guid("89B24DE3-4F8A-4DD9-B7FB-6B6770BC28A6"),
new Guid("5FC117DC-0178-4459-A929-9D11397A127B"),
new Guid("70F1ABEC-621E-48E8-A11D-EECAC37A3739"),
new Guid("D0564F5E-C427-4637-82AC-C8B0B37E8372"),
new Guid("73AD4178-4332-4389-A3D9-4BE105D656BE"),
new Guid("9DA7978E-9642-42F8-B1DE-E47C59934987"),
new Guid("AA8905B2-015B-4875-A69D-3D115D0FB7CF"),
new Guid("108DCC98-DE3A-4A39-A346-C7FACA7D1619"),
new Guid("4C3FC9E9-CE09-4EED-8CE8-BE3EE20E0A3D"),
new Guid("F9FF5329-9553-4C24-8321-3C6D13577743"),
new Guid("815D487A-C95C-479B-A29F-2270561D84EA"),
new Guid("B1D28B32-63AD-4FB9-A7B8-FD4E122CC133"),
new Guid("C9723F7F-7978-4759-B4D9-F6D2C3EF7CDA"),
new Guid("3920DB9A-62B0-4B11-BA07-143669A42AFA"),
new Guid("63418F4D-8823-4733-BDCD-49A0C7B7ADF4"),
new Guid("B000B89E-B2D0-4A2B-821B-2BA6E2B3FF09"),
new Guid("215AB736-2EEB-463A-8969-4547A5E527AC"),
new Guid("8B00F9C8-9336-41BE-91E9-CC6405BB018F"),
new Guid("2229F21D-F557-4DB8-8877-7CED15AA6B3F"),
new Guid("2E1E3190-0047-4F77-9722-DFB7BD2F9F6E"),
new Guid("25FDDABE-962B-490F-B05F-B0F5C2750BEA"),
new Guid("430C7786-42CB-4B62-9A5C-4E40C816D816"),
new Guid("C2A3541F-D2C9-401D-8EBF-7BDDAA8FAD46"),
new Guid("065F6E74-3249-4FCB-8588-C6BEAAA616D0"),
new Guid("FB07DCEA-5110-4FDE-80E8-816D012AEE4D"),
new Guid("E7088131-D9D8-4555-BEA6-040627E92880"),
new Guid("0D6ED4CD-37B4-4223-99FF-25950CE19A3C"),
new Guid("26343E7F-2158-497B-96C9-311B452DE8B6"),
new Guid("6F8111D7-E31A-43EE-83C3-50D797488D92"),
new Guid("23FB622D-DA30-4159-B7D6-F7E488A4FAF1"),
new Guid("79DADB23-58D9-43C7-9556-364FA33E20BC"),
new Guid("01025FE8-2ECC-43B2-9DE3-77DFB0E17686"),
new Guid("3D555187-A54D-4E80-A2EE-4633C92E4080"),
new Guid("6C51CCC6-6493-4ABF-BE36-02F685A0030A"),
new Guid("7AF73507-DACB-4EE9-B60B-72543E75285E"),
new Guid("F5F9DA3D-792B-4DE1-BE73-1B99FC931FA9"),
new Guid("FC348735-4F26-4A21-9972-E232A29F8BC0"),
new Guid("661C629B-F8A2-49A6-BC4B-E224DC06528B"),
new Guid("E36C2278-8B41-4021-BEEB-12E528A156A6"),
new Guid("FAD16C62-E177-4E49-9923-E8D0AA6E6F7B"),
new Guid("FA0FF4F7-1AAE-4F56-AB18-65628108AAB0"),
new Guid("A46EB58F-597C-4441-AA95-4EC2A987CDF4"),
new Guid("35F9B7CE-2357-4216-977E-44C3CBF36F87"),
new Guid("17C7326A-573D-4C03-89DA-11F4FF9DD28D"),
new Guid("CCDCB31C-A394-4722-8C37-37A6984A19AB"),
new Guid("4F4F1FD1-A3F6-4752-B253-19FFA3D5B8F6"),
new Guid("D4F37DDF-AE70-4A4A-8F13-1E1E898C1BA0"),
new Guid("B57B5D01-A7D1-4700-AC94-5BECA6658ADA"),
new Guid("AB341A2A-E60E-4FC7-9FD2-137A177998F3"),
new Guid("268FE19B-D7E5-4E4B-BBE0-014C1A328F05"),
new Guid("A327421E-0BDE-456E-8EF1-95BE4236EBDE"),
new Guid("A518AF41-AC1E-4A5D-8929-331890B8AE7E"),
new Guid("FAC41E92-5B08-466E-A3B7-CCA8326DD9D7"),
new Guid("671E16A3-B0EC-4B48-BCEF-3E450A453FF4"),
new Guid("7EC85A4C-35CB-4522-A248-7F6D77C2BD69"),
new Guid("8599DC2F-560C-493C-A54D-4B5A2959FB4D"),
new Guid("E811275D-845A-4678-A8B4-C062E416302E"),
new Guid("CAB89032-03C3-4399-9B2F-6A5E77D6AFCC")
        };

        /// <summary>
        /// Nombre d'objets à charger
        /// </summary>
        int _nbMapObjects;

        /// <summary>
        /// Résultat du chargement des objets cartographiques
        /// </summary>
        ResponseDataMap _result;

        /// <summary>
        /// Compteur des objets cartographiques désérialisés
        /// </summary>
        int _cptMapObject;
        #endregion

        #region Accesseurs

        /// <summary>
        /// Nombre de parcelles à charger.
        /// </summary>
        public int NbMapObjects
        {
            get
            {
                return _nbMapObjects;
            }
            set
            {
                // Assigning the value already held returns without writing; the setter has no
                // other effect.
                if (_nbMapObjects == value) {
        return;
      }
                _nbMapObjects = value;
            }
        }
        #endregion Accesseurs        
        #region Constructeur
        /// <summary>
        /// constructeur
        /// </summary>
        public LoadMapObjectsTest()
        {
            // The counter starts at 1 and Serializer_MapObjectNotification adds one per call, so
            // after 3 notifications it holds 4.
            _cptMapObject = 1;
        }
        #endregion Constructeur

        #region Initialisation & Paramétrage
        /// <summary>
        /// Initialisation avant le test
        /// </summary>
        public override void TestInitialize()
        {
            // The trace line carries the time and the managed thread id, so each initialization
            // can be matched to its thread.
            UILoadTestHelper.WriteTraceInClientCode(DateTime.Now + " : init test ,thread " + Thread.CurrentThread.ManagedThreadId);

            // The base initialization runs first, before think time is switched on and before
            // CurrentUserId is read for the sheet choice.
            base.TestInitialize();

            // tester avec des thinkTimes
            UILoadTestHelper.UseThinkTime = true;
             
            int indexAgent = base.CurrentUserId;
            int indexUser = base.CurrentUserId;

            // Agent and user index both come from CurrentUserId, so the slot is (id - 1) * 33 + id
            // - 1, that is 34 * (id - 1). For example id 1 gives slot 0, id 2 gives 34 and id 3
            // gives 68. The slot wraps around the 100 sheet ids, so higher ids reuse sheets; an
            // id of 0 or less throws IndexOutOfRangeException before the query runs.
            _sheetId = _idSheetDomain[((indexAgent - 1) * 33 + indexUser - 1) % _idSheetDomain.Length];

            // Récupération des idMapObject
            try
            {
                // The connection, the command and the reader each sit in a using block, so all
                // three are disposed whether the query ends normally or throws.
                using ( Connect connectMapObject = new Connect() )
                {
                    connectMapObject.Open();

                    // The query selects only the Id column, which the loop below reads by ordinal
                    // 0.
                    string sqlQuery =
                     @"SELECT PV.MapObject.Id " +
                     @"FROM PV.MapObject " +
                     @"WHERE PV.MapObject.SheetId = @SheetId";

                    using ( SqlCommand cmdMapObject = connectMapObject.CreateSqlCommand( sqlQuery ) )
                    {
                        // The parameter is typed as uniqueidentifier with size 32, and its value
                        // is the sheet id chosen above.
                        cmdMapObject.Parameters.Add( "@SheetId", SqlDbType.UniqueIdentifier, 32).Value = _sheetId;

                        // Execution
                        using ( SqlDataReader readerMapObject = cmdMapObject.ExecuteReader() )
                        {
                            // The list is only created or reset when rows exist. With no rows,
                            // _idMapObjects keeps its earlier state, which is null on a new
                            // instance.
                            if ( readerMapObject.HasRows )
                            {
                                // A list left from an earlier run is cleared and reused rather
                                // than replaced, so it only ever holds the ids of the latest sheet
                                // queried.
                                if ( _idMapObjects == null )
                                    _idMapObjects = new List<Guid>();
                                else
                                    _idMapObjects.Clear();

                                while ( readerMapObject.Read() )
                                {
                                    // Each row adds one Guid, in the order the reader returns
                                    // them.
                                    _idMapObjects.Add( readerMapObject.GetGuid( 0 ) );
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                // Assert.Fail throws, so a failed query ends the test here, with a message that
                // blames initialization, before LoadMapObjects runs.
                Assert.Fail( string.Format( "Erreur !\nL'erreur ne provient pas du test mais de son initialisation : {0}", e.Message ) );
            }
        }

        #endregion Initialisation & Paramétrage

        #region Tests Unitaires

        /// <summary>
        /// Test du chargement des objets cartographiques avec le stream.
        /// </summary>
        [TestMethod]
        public void LoadMapObjects()
        {
            BusinessResult result = new BusinessResult();

            // One serializer instance reads every object from the single response stream, one
            // Deserialize call per object.
            PVMapObjectSerializer retriever = new PVMapObjectSerializer();
            List<PVMapObject> listMapObjects = new List<PVMapObject>();

            // The variable is typed as FilterBase, and the loader only uses members reachable
            // through that type: DefaultFilterSettings and MapFilter.
            FilterBase filtrePlot = null;

            // Création d'un chronomètre
            Stopwatch stopwatch = new Stopwatch();
            // The outer watch spans the service call and the deserialization, while this inner one
            // spans only the deserialization. If the outer one reads 900 ms and the inner 300 ms,
            // about 600 ms went into the call itself.
            Stopwatch stopwatchDeserialization = new Stopwatch();

            try
            {
                // Filtrage sur les parcelles à charger graphiquement
                filtrePlot = new Lanlavik.PV.Common.Parcels.Plot.PlotFilter();
                filtrePlot.DefaultFilterSettings = new DefaultFilterSettings();
                // The list reference from TestInitialize goes straight into the map filter, and it
                // is null when the sheet had no map objects.
                filtrePlot.MapFilter.MapObjectIds = _idMapObjects;

                // The outer watch starts only after the filter is built, so filter setup is not
                // timed.
                stopwatch.Start();

                // The response is kept in the _result field, and its Stream is read by the loop
                // below.
                _result = ServiceProviderHelper<IMapStreamingService>.Instance.LoadMapObjects( new RequestDataMapParameters() { Filter = filtrePlot, SheetId = _sheetId } );

                stopwatchDeserialization.Start();

                PVMapObject mapObject;

                // The loop ends on the first null returned by Deserialize. Each non-null object is
                // kept in listMapObjects.
                while ((mapObject = retriever.Deserialize(_result.Stream)) != null)
                {
                    listMapObjects.Add(mapObject);
                }
              
                // The two watches stop one after the other, only once the whole stream has been
                // read.
                stopwatchDeserialization.Stop();
                stopwatch.Stop();
                //Test Charge
                UILoadTestHelper.WriteTraceInClientCode("Temps de desérialisation " + stopwatchDeserialization.ElapsedMilliseconds.ToString() + " en ms.");
                // The "service" time is the outer watch, so it includes the deserialization time
                // traced just before.
                UILoadTestHelper.WriteTraceInClientCode("Temps du service " + stopwatch.ElapsedMilliseconds.ToString() + " en ms.");
            }
            catch ( Exception e )
            {
                // Assert.Fail throws an assertion exception that marks the test as failed with the
                // exception message; the timing traces above are then skipped.
                Assert.Fail( string.Format( "Le chargement des parcelles a échoué : {0}", e.Message ) );

                return;
            }
        }
        #endregion Tests Unitaires

        #region Méthodes privées

        /// <summary>
        /// Invoked when the serializer deserialize a MapObject.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Serializer_MapObjectNotification(object sender, EventArgs e)
        {
            // Each notification adds one to the count that the constructor started at 1.
            _cptMapObject++;
        }
        #endregion Méthodes privées
    }
}
