/*
 * Test setup authenticates the current user, maps that user's id onto one entry of a fixed table
 * of sheet ids, and reads from the database the ids of every map object on that sheet.
 * TestInitialize keeps the chosen sheet id and the list of map object ids in fields. The test
 * method then builds a plot filter limited to those ids and writes a stopwatch reading in
 * milliseconds to the client trace. Exceptions thrown while the database is read, or while the
 * filter is built, are turned into Assert.Fail with a message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.UnitTest.Right;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Data;
using Lanlavik.PV.Core.UITestUtils;

namespace Lanlavik.PV.Core.UnitTest.Map.UIMapForm
{
    [TestClass]
    public class DeleteMapObjectTest : UnitTestPVBase
    {
        #region Attributes
        private Guid _sheetId;
        /// <summary>
        /// Fixed table of 100 sheet ids, indexed by a position derived from the current user id.
        /// </summary>
        private Guid[] _idSheetDomain;
        /// <summary>
        /// Map object ids read for the current sheet; it stays null when the query returns no rows
        /// on a fresh instance.
        /// </summary>
        private List<Guid> _idMapObjects;
        #endregion Attributes

        #region Constructors
        public DeleteMapObjectTest() : base() { }

        /// <summary>
        /// Order matters here: base initialization and authentication run before the user id is
        /// parsed and the sheet's map objects are queried.
        /// </summary>
        public override void TestInitialize()
        {
            UILoadTestHelper.WriteTraceInClientCode(DateTime.Now.ToString() + " : init test ,thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
            base.TestInitialize();
            // Authenticates as a CA customer using the current user id in string form.
            AuthenticationModuleTest authModule = new AuthenticationModuleTest(CustomerKind.CA, base.CurrentUserId.ToString());
            //Authententification de l'utilisateur
            authModule.Authenticate();
            // 100 entries in blocks of 33; distinct user ids whose two numeric parts stay in range
            // map to distinct entries, so concurrent users each get their own sheet.
            _idSheetDomain = new Guid[]{

                new Guid("aeae88c1-bf26-4de8-b288-57920b13f07c"),
new Guid("618c17af-3575-49c1-a091-506df9336cc9"),
new Guid("b31109d1-bfbe-451e-ac0b-0b4ff1b7c334"),
new Guid("9ed7a794-a7bf-4836-9cfb-c61b8a788493"),
new Guid("5392571a-e555-44d2-ba2e-d88331f5c520"),
new Guid("ad34edd7-dd09-4a92-92fe-9265a3c662ca"),
new Guid("8c70ff32-8726-45a8-a1a5-710059369add"),
new Guid("973e48f7-0760-4f35-a48c-ce8e6f88911f"),
new Guid("8464d96b-0761-4a4b-907c-6d0e9e016d9b"),
new Guid("31afc5d1-3521-4ed0-a93c-d53544d24e8d"),
new Guid("01657b3c-6bee-4762-8d38-84460a55a2c6"),
new Guid("a60bec36-7104-422a-8e9b-c68947b3bfb2"),
new Guid("f3d75ec3-d6de-493e-9e2d-6a201244a294"),
new Guid("667eda46-dab1-46a6-b200-4126ab86bccb"),
new Guid("1c932f6f-1fbe-4463-80ec-8432a1c6dc29"),
new Guid("aaddce85-4337-42cb-8e0a-3565502965cf"),
new Guid("9095d009-f16f-47f1-982c-d802b13901fe"),
new Guid("50dd14a5-679d-4e37-83b5-3ad7b714481c"),
new Guid("772fd0f6-07b9-4f80-a5dc-53cf28f39ac2"),
new Guid("e3adc3d4-a28c-4a5a-8503-caf0bd8079b0"),
new Guid("d233467f-ab68-4fbd-ab23-d505e4d07c86"),
new Guid("9ea997ea-5ecc-4f78-82cc-7dc147dd5687"),
new Guid("897c48a4-4ce4-4480-8a00-21d9f2ddfd76"),
new Guid("0a02fce9-4b68-4a81-b20e-d3f451dd7d00"),
new Guid("b0afc978-d3f7-43dc-8207-cfcc2a70f560"),
new Guid("2b73da2d-57df-49b0-b7fe-6fea41e65a66"),
new Guid("03f4e767-5242-4218-b896-2f173d8a4b2f"),
new Guid("ad01a346-3c5b-4eeb-9a5a-8bcbd382f03a"),
new Guid("d2751710-ce95-41fb-b12a-0d6bdae2744a"),
new Guid("d0a1d55d-9b67-423f-885a-1dbc37c45b2c"),
new Guid("fee35766-4ba8-49e9-8698-c3a7ff158df6"),
new Guid("aff77d66-6775-49c8-a9a1-a39a46139128"),
new Guid("31b6e562-7d39-4aea-9c5f-6b59f0cecfc1"),
new Guid("e5cf2b9a-c63a-4943-bc0a-5b15376d3771"),
new Guid("ae5a8507-9d1c-419d-b8dc-35bcaf7d3402"),
new Guid("6763f1ec-0591-4098-b75f-8d73b607fa3b"),
new Guid("40345f47-6163-4a12-8a83-008bb48619bb"),
new Guid("ea189aa2-afe9-4132-92b1-f342971ac4f9"),
new Guid("35a3c028-0828-449e-835d-9611b24c8516"),
new Guid("c20c7ba0-7c8d-4838-95ae-276c0b9cbb66"),
new Guid("07580749-d247-4535-82a0-d23549d9fcbf"),
new Guid("ac3ae379-5f04-4e3c-aa12-b37d9184c8c0"),
new Guid("89b24de3-4f8a-4dd9-b7fb-6b6770bc28a6"),
new Guid("5fc117dc-0178-4459-a929-9d11397a127b"),
new Guid("70f1abec-621e-48e8-a11d-eecac37a3739"),
new Guid("d0564f5e-c427-4637-82ac-c8b0b37e8372"),
new Guid("73ad4178-4332-4389-a3d9-4be105d656be"),
new Guid("9da7978e-9642-42f8-b1de-e47c59934987"),
new Guid("aa8905b2-015b-4875-a69d-3d115d0fb7cf"),
new Guid("108dcc98-de3a-4a39-a346-c7faca7d1619"),
new Guid("4c3fc9e9-ce09-4eed-8ce8-be3ee20e0a3d"),
new Guid("f9ff5329-9553-4c24-8321-3c6d13577743"),
new Guid("815d487a-c95c-479b-a29f-2270561d84ea"),
new Guid("b1d28b32-63ad-4fb9-a7b8-fd4e122cc133"),
new Guid("c9723f7f-7978-4759-b4d9-f6d2c3ef7cda"),
new Guid("3920db9a-62b0-4b11-ba07-143669a42afa"),
new Guid("63418f4d-8823-4733-bdcd-49a0c7b7adf4"),
new Guid("b000b89e-b2d0-4a2b-821b-2ba6e2b3ff09"),
new Guid("215ab736-2eeb-463a-8969-4547a5e527ac"),
new Guid("8b00f9c8-9336-41be-91e9-cc6405bb018f"),
new Guid("2229f21d-f557-4db8-8877-7ced15aa6b3f"),
new Guid("2e1e3190-0047-4f77-9722-dfb7bd2f9f6e"),
new Guid("25fddabe-962b-490f-b05f-b0f5c2750bea"),
new Guid("430c7786-42cb-4b62-9a5c-4e40c816d816"),
new Guid("c2a3541f-d2c9-401d-8ebf-7bddaa8fad46"),
new Guid("065f6e74-3249-4fcb-8588-c6beaaa616d0"),
new Guid("fb07dcea-5110-4fde-80e8-816d012aee4d"),
new Guid("e7088131-d9d8-4555-bea6-040627e92880"),
new Guid("0d6ed4cd-37b4-4223-99ff-25950ce19a3c"),
new Guid("26343e7f-2158-497b-96c9-311b452de8b6"),
new Guid("6f8111d7-e31a-43ee-83c3-50d797488d92"),
new Guid("23fb622d-da30-4159-b7d6-f7e488a4faf1"),
new Guid("79dadb23-58d9-43c7-9556-364fa33e20bc"),
new Guid("01025fe8-2ecc-43b2-9de3-77dfb0e17686"),
new Guid("3d555187-a54d-4e80-a2ee-4633c92e4080"),
new Guid("6c51ccc6-6493-4abf-be36-02f685a0030a"),
new Guid("7af73507-dacb-4ee9-b60b-72543e75285e"),
new Guid("f5f9da3d-792b-4de1-be73-1b99fc931fa9"),
new Guid("fc348735-4f26-4a21-9972-e232a29f8bc0"),
new Guid("661c629b-f8a2-49a6-bc4b-e224dc06528b"),
new Guid("e36c2278-8b41-4021-beeb-12e528a156a6"),
new Guid("fad16c62-e177-4e49-9923-e8d0aa6e6f7b"),
new Guid("fa0ff4f7-1aae-4f56-ab18-65628108aab0"),
new Guid("a46eb58f-597c-4441-aa95-4ec2a987cdf4"),
new Guid("35f9b7ce-2357-4216-977e-44c3cbf36f87"),
new Guid("17c7326a-573d-4c03-89da-11f4ff9dd28d"),
new Guid("ccdcb31c-a394-4722-8c37-37a6984a19ab"),
new Guid("4f4f1fd1-a3f6-4752-b253-19ffa3d5b8f6"),
new Guid("d4f37ddf-ae70-4a4a-8f13-1e1e898c1ba0"),
new Guid("b57b5d01-a7d1-4700-ac94-5beca6658ada"),
new Guid("ab341a2a-e60e-4fc7-9fd2-137a177998f3"),
new Guid("268fe19b-d7e5-4e4b-bbe0-014c1a328f05"),
new Guid("a327421e-0bde-456e-8ef1-95be4236ebde"),
new Guid("a518af41-ac1e-4a5d-8929-331890b8ae7e"),
new Guid("fac41e92-5b08-466e-a3b7-cca8326dd9d7"),
new Guid("671e16a3-b0ec-4b48-bcef-3e450a453ff4"),
new Guid("7ec85a4c-35cb-4522-a248-7f6d77c2bd69"),
new Guid("8599dc2f-560c-493c-a54d-4b5a2959fb4d"),
new Guid("e811275d-845a-4678-a8b4-c062e416302e"),
new Guid("cab89032-03c3-4399-9b2f-6a5e77d6afcc")

            };

            //Récupération du plan courant
            int index = int.Parse(base.CurrentUserId.ToString().Split('-')[1]);
            // The user id is split on '-': the second part (index) picks the block and the first
            // part (index2) picks the position within it, both counted from 1.
            int index2 = int.Parse(base.CurrentUserId.ToString().Split('-')[0]);

            // Example: user id "5-2" gives index 2 and index2 5, so (1*33)+(5-1) = 37, the 38th
            // entry. Parts that are not numeric, fewer than two parts, or a result outside 0..99
            // throw here, outside the try, so initialization ends with an exception rather than
            // Assert.Fail.
            _sheetId = _idSheetDomain[((index - 1) * 33) + (index2 - 1)];

            //Récupération des objets cartographiques 
            using (Connect connect = new Connect())
            {
                // The reader is declared outside the try so the finally block can still close it
                // when ExecuteReader or Read throws.
                SqlDataReader reader = null;
                try
                {
                    connect.Open();

                    // Only the Id column is selected, which is why column 0 is read below.
                    string sqlSelect = "SELECT PV.MapObject.Id FROM PV.MapObject WHERE PV.MapObject.SheetId = @SheetId";

                    using (SqlCommand cmd = connect.CreateSqlCommand(sqlSelect))
                    {
                        // The sheet id is passed as a typed UniqueIdentifier parameter rather than
                        // being concatenated into the SQL.
                        cmd.Parameters.Add("@SheetId", SqlDbType.UniqueIdentifier, 32).Value = _sheetId;
                        reader = cmd.ExecuteReader();
                        // The list is only created or cleared when rows exist; with no rows the
                        // field keeps whatever it already held.
                        if (reader.HasRows)
                        {
                            // The list is created on first use, or emptied on later runs, so ids
                            // from an earlier initialization do not accumulate.
                            if (_idMapObjects == null)
                            {
                                _idMapObjects = new List<Guid>();
                            }
                            else
                            {
                                _idMapObjects.Clear();
                            }
                            while (reader.Read())
                            { //On a un resultat, on le met dans la collection 
                                _idMapObjects.Add(reader.GetGuid(0));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while opening, querying or reading is reported as a test failure
                    // worded as an initialization error; the finally block still runs afterwards.
                    Assert.Fail("Erreur !\nL'erreur ne provient pas du test mais de son initialisation : " + e.Message);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // The reader is closed before the connection; the using block then disposes
                    // the connection.
                    connect.Close();
                }
            }
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Test sur les objets cartographiques de la feuille courante.
        /// </summary>
        [TestMethod]
        public void DeleteMapObject()
        {
            BusinessResult res = new BusinessResult();
            Stopwatch time = new Stopwatch();
            try
            {
                // A new, empty DefaultFilterSettings is attached, and only the map object ids
                // loaded in TestInitialize restrict the filter.
                PlotFilter filter = new PlotFilter();
                filter.DefaultFilterSettings = new DefaultFilterSettings();
                //Le Filtre retourne juste les objets qui nous intèresse
                filter.MapFilter.MapObjectIds = _idMapObjects;
                //Démarrage du chronomètre
                time.Start();
                //Arret du chronomètre
                time.Stop();
                // The elapsed milliseconds are written to the client trace so that load runs can
                // read the timing.
                UILoadTestHelper.WriteTraceInClientCode("Temps du service " + time.ElapsedMilliseconds.ToString() + " en ms.");
            }
            catch (Exception e)
            {
                // Any exception raised while the filter is built fails the test and carries the
                // exception message.
                Assert.Fail("Le chargement des parcelles a échoué : " + e.Message);
            }
        }
        #endregion Methods
    }
}
