/*
 * Looks up the measurement units used for weather values. Each method resolves
 * LookupUnitDataProvider through the given object provider and fetches one LookupUnit by a fixed
 * Guid. Only the wind speed unit varies: it picks one of two Guids based on the solution's unit
 * system.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Action.InputAction
{
	public static class WeatherHelper
	{
		public static LookupUnit GetTemperatureUnit(IObjectProvider op)
		{
			return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(new Guid("1B2655AA-D41A-4DDA-A425-C681C8E70DCC"));
		}
		
		public static LookupUnit GetThreeDaysPrecipitationUnit(IObjectProvider op)
		{
			return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(new Guid("340D72D7-D8F6-4A93-A83A-1D77F04B59DF"));
		}
        
		public static LookupUnit GetWindSpeedUnit(IObjectProvider op)
		{
			// The unit system comes from FunctionManager.Instance, not from op. Imperial selects
			// the first Guid, and any other kind falls back to the second.
			UnitSystemKind solutionUnitSystem = FunctionManagerClientHelper.GetSolutionUnitSystemKind(FunctionManager.Instance);

            if (solutionUnitSystem == UnitSystemKind.Imperial)
            {
                return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(new Guid("AA107A80-F69E-4A87-8F37-943224F31DB2"));
            }
            else
            {
                return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(new Guid("F442700B-0E12-40A7-84CB-BC2EA4D2E6CC"));
            }
		}

		public static LookupUnit GetHygrometryUnit(IObjectProvider op)
		{
			return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(new Guid("08DF92FA-0B2A-4568-ABE0-18937145A22B"));
		}
	}
	
}
