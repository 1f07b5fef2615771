/*
 * Plain data holder for one excluded spreading area. It holds identifiers linking it to a farm,
 * kind, spreading unit and map object, plus its calculated causes and a MapEditer flag.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Map.Spreading.SpeCalculated;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExcludedSPAreaUi
	{
		public Guid Id
		{
			get;
			set;
		}

		public Guid FarmId
		{
			get;
			set;
		}

		public Guid SPEKindId
		{
			get;
			set;
		}

		public Guid SpreadingUnitId
		{
			get;
			set;
		}

		public Guid ObjectBusinessKindId
		{
			get;
			set;
		}

		public Guid MapObjectId
		{
			get;
			set;
		}

		public List<SpeCalculatedCause> Causes
		{
			get;
			set;
		}

		public bool MapEditer
		{
			get;
			set;
		}
	}
}
