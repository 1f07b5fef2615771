/*
 * Supplies the map iteration of a report. It loads map printing data from its Parameters and
 * ImagePaperSize properties and marks the data as complete, without any cycle of ids.
 */
using System;
using System.Drawing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class MapIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        public static string StaticName
        {
            get { return "Carte"; }
        }       

        public MapParameters Parameters { get; set; }

        public Size ImagePaperSize { get; set; }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Other iterations get true with no data and, unlike the other requests here, are not
            // passed to NeedOtherIteration.
            if (e.Iteration.Name != Name)
            {
                return true;
            }

            // Each call creates a new map DAL service and gives it this request's connection and a
            // fresh BusinessResult.
            MapDataAccessDalService dal = new MapDataAccessDalService();
            dal.Connect = Connect;
            dal.Br = new Data.BusinessResult();

            e.DataSource = dal.LoadMapPrintingData(Parameters, ImagePaperSize);
            e.IsDataCompleted = true;

            return true;
        }
        

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // No parent record drives this iteration, so no id is given for the data context.
            idForDataContext = null;
        }

    }
}
