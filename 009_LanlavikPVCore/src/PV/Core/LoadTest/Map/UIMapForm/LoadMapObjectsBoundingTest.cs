/*
 * Runs a load test that authenticates, then asks the map streaming service for the map objects of
 * a fixed sheet inside a preset rectangle and reads the returned stream to its end. TestInitialize
 * writes a trace line with the thread id, authenticates and builds the rectangle into _rect.
 * LoadMapObjectsBounding then reads _rect, keeps the service response in _result and turns any
 * exception into a test failure. The size of the rectangle comes from a switch, so changing the
 * load means editing that switch.
 */
namespace PV.Core.LoadTest.Map.UIMapForm
{
    using Lanlavik.IC.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Loading;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.TestUtils;
    using Lanlavik.PV.Common.UITestUtils;
    using Lanlavik.PV.Core.UITestUtils;
    using Lanlavik.ServiceModel;
    using Lanlavik.ServiceModel.Streaming;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Class de charge de chargement des Mapobject.
    /// </summary>
    [TestClass]
    public class LoadMapObjectsBoundingTest : UnitTestPVBase
    {
        #region Fields

        /// <summary>
        /// Counter that starts at 1 in the constructor and rises by one on each call of
        /// Serializer_MapObjectNotification.
        /// </summary>
        int _cptMapObject;

        /// <summary>
        /// The result of the loaded map objects
        /// </summary>
        ResponseDataMap _result;

        /// <summary>
        /// Zone sent to the service, rebuilt in TestInitialize before each test and read by
        /// LoadMapObjectsBounding.
        /// </summary>
        Rectangle2d _rect;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadMapObjectsBoundingTest()
        {
            // Set through the class name, so it is a shared setting that stays on for everything
            // using LoadTestHelper in the process.
            LoadTestHelper.UseTraceMode = true;
            _cptMapObject = 1;
        }

        #endregion

        /// <summary>
        /// Methode d'initialisation lancé avant le début de chaque test.
        /// </summary>
        public override void TestInitialize()
        {
            UILoadTestHelper.WriteTraceInUnitTestCode( this, DateTime.Now.ToString() + " : init test ,thread " + Thread.CurrentThread.ManagedThreadId.ToString() );
            base.TestInitialize();
            UILoadTestHelper.UseThinkTime = false;
            // Authenticates as the current user, passing customer kind 2 as it stands. Think time
            // is off only for this call and is switched back on right after it.
            Lanlavik.PV.Core.UnitTest.Right.AuthenticationModuleTest authenticationTest = new Lanlavik.PV.Core.UnitTest.Right.AuthenticationModuleTest( (Lanlavik.PV.Common.CustomerKind)2, base.CurrentUserId.ToString() );
            authenticationTest.Authenticate();
            UILoadTestHelper.UseThinkTime = true;
            double x1;
            double y1;
            double x2;
            double y2;
            switch ( 1000 )
            {
                case 10:

                    x1 = 379650.00;
                    x2 = 380000.00;
                    y1 = 6200000.00;
                    y2 = 6300000.00;

                    break;

                case 100:

                    x2 = 380000.00;
                    x1 = 379000.00;
                    y2 = 6300005.00;
                    y1 = 630000.00;

                    break;

                case 1000:

                    x2 = 380000.00;
                    x1 = 372000.00;
                    y2 = 6300005.00;
                    y1 = 630000.00;

                    break;

                case 10000:

                    x2 = 390000.00;
                    x1 = 366000.00;
                    y2 = 6395000.00;
                    y1 = 6000000.00;

                    break;

                case 20000:

                    x2 = 415000.00;
                    x1 = 366000.00;
                    y2 = 6398000.00;
                    y1 = 6000000.00;

                    break;
                case 25000:

                    x2 = 442500.00;
                    x1 = 366000.00;
                    y2 = 6398000.00;
                    y1 = 6000000.00;

                    break;

                case 30000:

                    x2 = 442500.00;
                    x1 = 366000.00;
                    y2 = 6417000.00;
                    y1 = 6000000.00;

                    break;

                default:

                    x2 = 380000.00;
                    x1 = 372000.00;
                    y2 = 6300005.00;
                    y1 = 630000.00;

                    break;
            }

            // Turns two corners into an origin plus a size. With the 1000 bounds the origin is
            // (372000, 630000), the width is 380000 − 372000 = 8000 and the height is 6300005 −
            // 630000 = 5670005.
            this._rect = new Rectangle2d( x1, y1, x2 - x1, y2 - y1 );
        }

        #region Methods

        /// <summary>
        /// Load MapObjects
        /// </summary>
        [TestMethod]
        public void LoadMapObjectsBounding()
        {
            // create the test sheetId
            Guid sheetId = new Guid( "A48E82A7-66BE-4E16-B66E-35CE03A7FC07" );

            // Result
            Lanlavik.Data.BusinessResult errors = new Lanlavik.Data.BusinessResult();

            // create the list of loaded map objects
            List<PVMapObject> mapObjects = new List<PVMapObject>();

            // create the map object serializer
            PVMapObjectSerializer serializer = new PVMapObjectSerializer();

            // create the data filter
            FilterBase filter = null;

            // test to avoid errors
            try
            {
                // create the plot filter
                filter = new PlotFilter();

                // set the default filter settings
                filter.DefaultFilterSettings = new DefaultFilterSettings();

                // get the data map response with the task engine
                this._result = ServiceProviderHelper<Lanlavik.PV.Core.Map.IMapStreamingService>.Instance.LoadMapObjects( new RequestDataMapParameters() { Filter = filter, SheetId = sheetId, ZoneToLoad = new ZoneToLoad() { ZoneNeeded = this._rect } } );

                // testing the stream parse
                PVMapObject mapObject = null;
                // Reads one object at a time from the same stream until Deserialize returns null.
                // The response must be a StreamResponse, or the cast throws and the catch fails
                // the test. The objects are only collected; their contents are not checked.
                while ( ( mapObject = serializer.Deserialize( ( (StreamResponse)this._result ).Stream ) ) != null )
                {
                    mapObjects.Add( mapObject );
                }
            }
            catch ( Exception ex )
            {
                // Any exception from the service call, the cast or deserialization ends here as a
                // failed test carrying the exception message.
                Assert.Fail( "Le chargement des parcelles a échoué : " + ex.Message );
            }
        }

        #endregion

        #region Events
        private void Serializer_MapObjectNotification( object sender, EventArgs e )
        {
            // One increment per notification received.
            _cptMapObject++;
        }

        #endregion
    }
}
