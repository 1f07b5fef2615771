/*
 * Thin service for PERMethanation entities. Each of the four methods forwards to the matching
 * static PERMethanationDalService method, passing null as the second argument, and returns its
 * BusinessResult unchanged with no checks or conversion of its own.
 */
using System.Collections.Generic;
using System;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Fertilizing.Methanation;

namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>
    /// Implements PERMethanation entity services.
    /// </summary>
    public class InputPERMethanationService : ServiceBase, IInputPERMethanationService
    {
        #region implementations
        #region LoadPERMethanations

        /// <summary>
        /// The filter is passed straight through; any filtering rules live in the DAL method.
        /// </summary>
        public BusinessResult<List<PERMethanation>> LoadPERMethanations(PERMethanationFilter filter)
        {
            return PERMethanationDalService.LoadPERMethanations(filter, null);
        }
        #endregion
        #region AddPERMethanation
        public BusinessResult AddPERMethanation(PERMethanation pERMethanation)
        {
            return PERMethanationDalService.AddPERMethanation(pERMethanation, null);
        }
        #endregion
        #region UpdatePERMethanation
        public BusinessResult UpdatePERMethanation(PERMethanation pERMethanation)
        {
            return PERMethanationDalService.UpdatePERMethanation(pERMethanation, null);
        }
        #endregion
        #region DeletePERMethanations
        public BusinessResult DeletePERMethanations(List<Guid> pERMethanationIds)
        {
            return PERMethanationDalService.DeletePERMethanations(pERMethanationIds, null);
        }
        #endregion
        #endregion
    }
}
