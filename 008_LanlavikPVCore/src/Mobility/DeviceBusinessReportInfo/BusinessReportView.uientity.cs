/*
 * Adds two members to the report view: a settable FlowDocument slot, and an image read from the
 * application's resources, using the ReportImageId string as the key.
 */
namespace Lanlavik.PV.Core.Mobility.DeviceBusinessReportInfo
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Report;
    using Lanlavik.Windows.Data;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    public partial class BusinessReportView : EntityViewBase<BusinessReport>
    {
        public FlowDocument ReportDocument { get; set; }
   

        /// <summary>
        /// Ties ReportImage to ReportImageId, so a change of the id also stands as a change of the
        /// image.
        /// </summary>
        [DependOn(nameof(ReportImageId))]
        public ImageSource ReportImage
        {
            get
            {
                return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource(ReportImageId);
            }
        }
    }
}
