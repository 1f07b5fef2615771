/*
 * Carries one plot's input to Computer, namely its id and the ZNT kinds to cut out, and receives
 * the result in Zt: the remaining area, or -1 when it cannot be computed.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto.ZtComputing
{
    public class PlotZt
    {
        public PlotZt()
        {
            ZntKindIds = new List<System.Guid>();
        }

        /// <summary>
        /// Requests exactly the two given kinds.
        /// </summary>
        public PlotZt(System.Guid plotId, System.Guid aquaZntKindId, System.Guid residentZntKindId) :
            this()
        {
            PlotId = plotId;
            ZntKindIds.Add(aquaZntKindId);
            ZntKindIds.Add(residentZntKindId);
        }

        public System.Guid PlotId
        {
            get;
            set;
        }

        public List<System.Guid> ZntKindIds
        {
            get;
            private set;
        }

        public double Zt
        {
            get;
            set;
        }
    }
}
