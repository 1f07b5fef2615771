/*
 * Declares PERMethanation operations. Load takes a PERMethanationFilter and returns a plain List,
 * add and update handle one entity at a time, and delete takes a list of Guids. Every member
 * reports status through a returned BusinessResult.
 */
using System.Collections.Generic;
using System;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Fertilizing.Methanation;

namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>Contract of InputPERMethanationService: its public methods.</summary>
    public interface IInputPERMethanationService
    {
        BusinessResult<List<PERMethanation>> LoadPERMethanations(PERMethanationFilter filter);

        BusinessResult AddPERMethanation(PERMethanation pERMethanation);

        BusinessResult UpdatePERMethanation(PERMethanation pERMethanation);

        BusinessResult DeletePERMethanations(List<Guid> pERMethanationIds);
    }
}
