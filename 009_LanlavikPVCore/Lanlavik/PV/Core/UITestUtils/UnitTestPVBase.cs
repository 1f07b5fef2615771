using Lanlavik.PV.Common.UITestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.UITestUtils
{
    /// <summary>
    /// Base of the client's tests run by MSTest: each test of a derived class runs between the load test's
    /// TestInitialize and TestCleanup, as the load-test launcher runs them (UILoadTestHelper.ExecuteUnitTest).
    /// </summary>
    [TestClass]
    public abstract class UnitTestPVBase : UnitTestBase
    {
        /// <summary>
        /// Runs the test's initialization before each test method.
        /// </summary>
        [TestInitialize]
        public void InitializeUnitTest()
        {
            TestInitialize();
        }

        /// <summary>
        /// Runs the test's cleanup after each test method.
        /// </summary>
        [TestCleanup]
        public void CleanupUnitTest()
        {
            TestCleanup();
        }
    }
}
