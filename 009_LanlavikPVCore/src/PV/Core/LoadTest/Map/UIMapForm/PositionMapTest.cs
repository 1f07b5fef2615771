/*
 * Load test for map positioning. TestInitialize queries the database directly for the ids of a
 * fixed sheet's map objects inside preset bounds and checks that exactly _nbMapObject were found.
 * PositionMap then sends those ids to the map service to get their bounding. The two methods share
 * _idMapObjects, so PositionMap relies on TestInitialize having filled it. A failure in setup or
 * in the service call is reported through Assert.Fail.
 */
namespace PV.Core.LoadTest.Map.UIMapForm
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.TestUtils;
    using Lanlavik.PV.Common.UITestUtils;
    using Lanlavik.PV.Core.UITestUtils;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;
    using Microsoft.Data.SqlClient;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;

    /// <summary>
    /// Test de charge du positionnement de la carte.
    /// </summary>
    [TestClass]
    public class PositionMapTest : UnitTestPVBase
    {
        #region Fields

        /// <summary>
        /// Expected object count. It picks the query bounds in the switch and is compared with the
        /// number of rows read, so the bounds and this value must change together.
        /// </summary>
        private int _nbMapObject = 1000;
        private string _query = string.Empty;
        /// <summary>
        /// Sheet whose objects are used; the same id is also written as a literal in each query.
        /// </summary>
        private Guid _sheetId = new Guid( "A48E82A7-66BE-4E16-B66E-35CE03A7FC07" );
        /// <summary>
        /// Ids read in TestInitialize and sent to the service. The list is created on the first run
        /// that finds rows and cleared on later runs that find rows.
        /// </summary>
        private List<Guid> _idMapObjects;

        #endregion

        #region Methods

        /// <summary>
        /// Methode d'initialisation lancé avant le début de chaque test.
        /// </summary>
        public override void TestInitialize()
        {
            UILoadTestHelper.WriteTraceInUnitTestCode( this, DateTime.Now.ToString() + " : init test ,thread " + Thread.CurrentThread.ManagedThreadId.ToString() );

            base.TestInitialize();

            UILoadTestHelper.UseThinkTime = false;

            // Think time ends up on, because nothing runs between this line and the one that turns
            // it off.
            UILoadTestHelper.UseThinkTime = true;

            // Each query keeps only objects whose whole extent lies strictly inside the box, since
            // every comparison is strict. With _nbMapObject = 1000 that means Xmin > 372000, Xmax
            // < 380000, Ymin > 630000 and Ymax < 6300050.
            switch ( this._nbMapObject )
            {
                case 10:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 380000 AND pv.MapObject.Xmin >379650 AND PV.MapObject.Ymax < 6300000 AND pv.MapObject.Ymin > 6200000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 100:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 380000 AND pv.MapObject.Xmin >379000 AND PV.MapObject.Ymax < 6300050 AND pv.MapObject.Ymin > 630000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 1000:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 380000 AND pv.MapObject.Xmin >372000 AND PV.MapObject.Ymax < 6300050 AND pv.MapObject.Ymin > 630000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 10000:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 390000 AND pv.MapObject.Xmin >366000 AND PV.MapObject.Ymax < 6395000 AND pv.MapObject.Ymin > 6000000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 20000:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 415000 AND pv.MapObject.Xmin >366000 AND PV.MapObject.Ymax < 6398000 AND pv.MapObject.Ymin > 6000000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 25000:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 442500 AND pv.MapObject.Xmin >366000 AND PV.MapObject.Ymax < 6398000 AND pv.MapObject.Ymin > 6000000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                case 30000:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 442500 AND pv.MapObject.Xmin >366000 AND PV.MapObject.Ymax < 6417000 AND pv.MapObject.Ymin > 6000000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;

                default:

                    _query = @"select * from pv.MapObject where(( PV.MapObject.Xmax < 380000 AND pv.MapObject.Xmin >372000 AND PV.MapObject.Ymax < 6300050 AND pv.MapObject.Ymin > 630000) AND PV.MapObject.SheetId='A48E82A7-66BE-4E16-B66E-35CE03A7FC07');";
                    break;
            }

            // The using block disposes the connection, and the finally block also closes the
            // reader and the connection explicitly, even when the query throws.
            using ( Connect connect = new Connect() )
            {
                SqlDataReader sqlReader = null;
                try
                {
                    connect.Open();

                    using ( var command = connect.CreateSqlCommand( _query ) )
                    {
                        command.Parameters.Add( "@SheetId", SqlDbType.UniqueIdentifier, 32 ).Value = this._sheetId;                        

                        sqlReader = command.ExecuteReader();

                        // The list is created or reset only when rows exist. With no rows on a
                        // first run it stays null, so the count check below throws and the catch
                        // reports that as an initialization error.
                        if ( sqlReader.HasRows )
                        {
                            if ( this._idMapObjects == null )
                            {
                                this._idMapObjects = new List<Guid>();
                            }
                            else
                            {
                                this._idMapObjects.Clear();
                            }
                        }

                        while ( sqlReader.Read() )
                        {
                            // Reads the id from the column whose index is the value of
                            // ColumnsBase.EId, so that value must match the column's position in
                            // the select * result.
                            this._idMapObjects.Add( sqlReader.GetGuid( (int)ColumnsBase.EId ) );
                        }

                        // Assert.Fail throws an exception that the catch below also catches. A
                        // count mismatch is therefore reported through the catch's message, with
                        // this text appended.
                        if ( this._idMapObjects.Count != this._nbMapObject )
                        {
                            Assert.Fail( "Le nombre de mapobject récupéré n'est pas identique à celui attendu." );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    Assert.Fail( "Erreur !\n" + "L'erreur ne provient pas du test mais de son initialisation : " + ex.Message );
                }
                finally
                {
                    // The reader is still null if Open or ExecuteReader threw.
                    if ( sqlReader != null ) sqlReader.Close();

                    connect.Close();
                }

            }
        }

        /// <summary>
        /// Load the page with the parcels
        /// </summary>
        [TestMethod]
        public void PositionMap()
        {
            // test to avoid errors
            try
            {
                // result of the service call

                BusinessResult result;

                // call the method

                ServiceProviderHelper<Lanlavik.PV.Core.Map.IMapService>.Instance.GetBoundingFromMapObjectIds( this._idMapObjects, out result );
            }
            catch ( Exception ex )
            {
                // Only an exception fails the test. The BusinessResult returned through out is not
                // inspected, so errors reported there leave the test passing.
                Assert.Fail( "Impossible de positionner la carte : " + ex.Message );
            }
        }

        #endregion
    }
}
